/*
 * Validates a clinical document stream against the schematron for its version and returns the SVRL
 * result as text. On the first call, a zipped schematron set embedded in the assembly is written
 * to a resource folder and unzipped, and later calls reuse the unpacked files. Validation then
 * chains three XSLT transforms: expanding the schematron's abstract patterns, compiling it into a
 * validating stylesheet, and applying that stylesheet to the document.
 */
using CDACommon.EmbeddedData;
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;

namespace CDACommon.Validation.Validators
{
    public class SchematronValidator
    {
        /// <summary>
        /// Set in a finally block, so extraction is attempted only once per process even when it
        /// throws; later calls work with whatever files are already on disk.
        /// </summary>
        static bool _initialized;

        private static string _baseSchematronPath { get; set; }


        public string Validate(Stream cdaDocument, string documentVersion)
        {
            ExtractSchematronFiles();

            var basePath = _baseSchematronPath + @"\xsl_2.0\";
            var iso_expand = basePath + @"iso_abstract_expand.xsl";
            // Dots in the version become 'r', so version "2.1" selects "cda2r1.sch" in the xsl_2.0
            // folder.
            var sch = basePath + @"cda" + documentVersion.Replace('.','r') + ".sch";
            if (!File.Exists(sch))
                throw new FileNotFoundException("Could not locate CDA schematron file. Version not supported: " + sch);

            var iso_svrl = basePath + @"iso_svrl_for_xslt2.xsl";

            // Given to every transform so that relative references inside the stylesheets resolve
            // against the xsl_2.0 folder.
            var baseUri = new Uri(basePath);

            using (var schSt = File.OpenRead(sch))
            using (var expandSt = File.OpenRead(iso_expand))
            using (var svrlSt = File.OpenRead(iso_svrl))
            {
                // Each output stream becomes the stylesheet for the next step: the expanded
                // schematron, then the compiled validator. The document stream is read only in the
                // last transform, which produces the SVRL.
                var expandedOutput = XSLTransform.Transform(schSt, expandSt, baseUri);
                var results = XSLTransform.Transform(expandedOutput, svrlSt, baseUri);
                var resultDoc = XSLTransform.Transform(cdaDocument, results, baseUri);
                return new StreamReader(resultDoc).ReadToEnd();
            }
        }


        private static void ExtractSchematronFiles()
        {
            if (_initialized)
                return;

            try
            {
                _baseSchematronPath = ResourceTargetLocator.GetResourceTargetDir();

                const string resourceName = "Resources.schematron.zip";
                var resourceTarget = Assembly.GetExecutingAssembly();

                // Always extract to make sure we have good copies
                ResourceExtractor.ExtractResource(resourceName, _baseSchematronPath, resourceTarget, true);

                // Unzip
                var zippedFile = _baseSchematronPath + resourceName;
                if (!File.Exists(zippedFile))
                    throw new FileNotFoundException("Cannot locate file containing schematron validation definitions: " + zippedFile);

                using (var archive = ZipFile.OpenRead(zippedFile))
                {
                    ExtractWithOverwrite(archive, _baseSchematronPath);

                    var expectedSchDir = _baseSchematronPath + @"\xsl_2.0";
                    if (!Directory.Exists(expectedSchDir))
                        throw new DirectoryNotFoundException("Cannot locate schematron validation definitions folder: " + expectedSchDir);
                }
            }
            finally
            {
                _initialized = true;
            }
        }
        private static void ExtractWithOverwrite(ZipArchive zip, string targetDir)
        {
            foreach (ZipArchiveEntry entry in zip.Entries)
            {
                // Entries with an empty Name are directory entries and have no content to write.
                if (entry.Name == "")
                {
                    continue; // Skip directories
                }
                // Entry names such as "xsl_2.0/cda2r1.sch" become "<target>\xsl_2.0\cda2r1.sch".
                // With overwrite set to true, files from an earlier run are replaced.
                var target = Path.Combine(targetDir, entry.FullName).Replace('/', '\\'); // File entries usually use / as a dir delimiter, so fix that.

                // Make sure target dir exists
                var targetDirName = Path.GetDirectoryName(target);
                if (!Directory.Exists(targetDirName))
                    Directory.CreateDirectory(targetDirName);

                entry.ExtractToFile(target, true);
            }
        }
    }
}
