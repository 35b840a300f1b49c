// Stand-in for the shared BEH sensitive-patient helpers (SPTFunctions): a patient is sensitive when
// the SENSITIVE field (38) of the PATIENT file holds Y, read through the caller's data-access
// connection (IHSCMDAOLib).
using IHSCMDAOLib;

namespace GalvoZa.BEH
{
    public class SPTFunctions
    {
        public bool PatientIsSensitive(ref IServer server, string patient)
        {
            var file = (MFile)server.CreateFileObject();
            file.File = "PATIENT";
            file.IEN = patient;
            file.set_Field("SENSITIVE", "38");
            return file.OpenFile() && file.RecordCount == 1 && file.get_Value("SENSITIVE") == "Y";
        }
    }
}
