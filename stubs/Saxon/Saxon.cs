// Stand-in for Saxon-HE's .NET API (Saxon.Api), the members CDACommon calls. Each transform is
// handed to Debian's Saxon-HE (package libsaxonhe-java, /usr/share/java/Saxon-HE.jar) run by java.
// A document or stylesheet given as a stream is written to a file in the folder of its base URI,
// so its relative references (imports, includes, document()) resolve there as they do in Saxon.
// Setting SAXON_JAR names another jar.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Saxon.Api
{
    public class Processor
    {
        public DocumentBuilder NewDocumentBuilder() => new DocumentBuilder();
        public XsltCompiler NewXsltCompiler() => new XsltCompiler();
        public Serializer NewSerializer() => new Serializer();
    }

    /// <summary>A document: the file it is in, or its content and base URI.</summary>
    public class XdmNode
    {
        internal Uri Location;
        internal byte[] Content;
        internal Uri BaseUri;

        internal static XdmNode Read(Stream input, Uri baseUri)
        {
            var content = new MemoryStream();
            input.CopyTo(content);
            return new XdmNode { Content = content.ToArray(), BaseUri = baseUri };
        }

        /// <summary>The file to hand to Saxon; one written for a stream is added to written.</summary>
        internal string File(List<string> written)
        {
            if (Location != null)
                return Location.LocalPath;
            var folder = BaseUri != null && BaseUri.IsFile ? Path.GetDirectoryName(BaseUri.LocalPath + "x") : Path.GetTempPath();
            var path = Path.Combine(folder, "saxon-" + Guid.NewGuid().ToString("N") + ".xml");
            System.IO.File.WriteAllBytes(path, Content);
            written.Add(path);
            return path;
        }
    }

    public class DocumentBuilder
    {
        public Uri BaseUri { get; set; }
        public XdmNode Build(Uri uri) => new XdmNode { Location = uri };
        public XdmNode Build(Stream input) => XdmNode.Read(input, BaseUri);
    }

    public class XsltCompiler
    {
        public Uri BaseUri { get; set; }

        /// <summary>Saxon reports a stylesheet's static errors when the transform runs (Run throws them).</summary>
        public IList<Exception> ErrorList { get; } = new List<Exception>();

        public XsltExecutable Compile(Uri uri) => new XsltExecutable(new XdmNode { Location = uri });
        public XsltExecutable Compile(Stream input) => new XsltExecutable(XdmNode.Read(input, BaseUri));
    }

    public class XsltExecutable
    {
        private readonly XdmNode _stylesheet;
        internal XsltExecutable(XdmNode stylesheet) { _stylesheet = stylesheet; }
        public XsltTransformer Load() => new XsltTransformer(_stylesheet);
    }

    public class XsltTransformer
    {
        private readonly XdmNode _stylesheet;
        internal XsltTransformer(XdmNode stylesheet) { _stylesheet = stylesheet; }

        public XdmNode InitialContextNode { get; set; }

        /// <summary>Runs the transform (java -jar Saxon-HE.jar -s:document -xsl:stylesheet) and writes its output to the serializer's stream.</summary>
        public void Run(Serializer destination)
        {
            var written = new List<string>();
            try
            {
                var jar = Environment.GetEnvironmentVariable("SAXON_JAR");
                var start = new ProcessStartInfo("java", $"-jar \"{(string.IsNullOrEmpty(jar) ? "/usr/share/java/Saxon-HE.jar" : jar)}\" \"-s:{InitialContextNode.File(written)}\" \"-xsl:{_stylesheet.File(written)}\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                using (var java = Process.Start(start))
                {
                    var errors = java.StandardError.ReadToEndAsync();
                    java.StandardOutput.BaseStream.CopyTo(destination.Output);
                    java.WaitForExit();
                    if (java.ExitCode != 0)
                        throw new InvalidOperationException("Saxon: " + errors.Result);
                }
            }
            finally
            {
                foreach (var path in written)
                    File.Delete(path);
            }
        }
    }

    public class Serializer
    {
        internal Stream Output;
        public void SetOutputStream(Stream stream) { Output = stream; }
    }
}
