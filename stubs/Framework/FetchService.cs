// Stand-in for the host's document image service (ISI_Fetch_Service, ProgId
// ISI_Fetch_Service.ISI_Fetch): it serves a patient's stored documents from a folder. Setting
// HOST_DOCUMENTS names the folder (default "documents" beside the program); the documents of a
// patient are the .xml and .pdf files of its subfolder named by the patient's number, taken in
// name order: the first is image 1, the next image 2 ... An image's date is its file's time. A
// status is "1^text" when the call worked and "0^text" when it did not.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace ISI_Fetch_Service
{
    [ProgId("ISI_Fetch_Service.ISI_Fetch")]
    public class ISI_Fetch
    {
        /// <summary>Checks the patient; status "1^number".</summary>
        public object GetPatientInfo(string dfn, out object status)
        {
            status = int.TryParse(dfn, out var number) && number > 0 ? "1^" + dfn : "0^Unknown patient " + dfn;
            return status;
        }

        /// <summary>
        /// The patient's images, one "IEN=n^Patient=dfn^ImgType=type^ImgDesc=name^Date=yyyy-MM-dd
        /// HH:mm^Size=bytes^FileExt=.XML" line each (typeIndex is the kind of image asked for).
        /// </summary>
        public object GetPatientImageList(string dfn, string typeIndex, out object status)
        {
            var files = Files(dfn);
            status = "1^" + files.Length + " images";
            return files.Select((f, i) => "IEN=" + (i + 1) + "^Patient=" + dfn + "^ImgType=" + typeIndex.Split('^')[0] + "^ImgDesc=" + Path.GetFileNameWithoutExtension(f)
                + "^Date=" + File.GetLastWriteTime(f).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) + "^Size=" + new FileInfo(f).Length + "^FileExt=" + Path.GetExtension(f).ToUpperInvariant()).ToArray();
        }

        /// <summary>The bytes of one image; status "0^..." when the patient has no such image.</summary>
        public object GetImageStream(string dfn, string imageIen, string fileExt, out object status)
        {
            var files = Files(dfn);
            if (!int.TryParse(imageIen, out var ien) || ien < 1 || ien > files.Length)
            {
                status = "0^No image " + imageIen + " for patient " + dfn;
                return null;
            }
            status = "1^" + Path.GetFileName(files[ien - 1]);
            return File.ReadAllBytes(files[ien - 1]);
        }

        private static string[] Files(string dfn)
        {
            var folder = Environment.GetEnvironmentVariable("HOST_DOCUMENTS");
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "documents");
            folder = Path.Combine(folder, dfn ?? "");
            if (!Directory.Exists(folder))
                return new string[0];
            return Directory.GetFiles(folder).Where(f => new[] { ".xml", ".pdf" }.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToArray();
        }
    }
}
