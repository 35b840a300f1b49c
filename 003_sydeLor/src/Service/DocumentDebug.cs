/*
 * Loads debug XML documents from a folder whose path is kept in the current user's registry. The
 * folder path is cached and read again from the registry whenever the cached folder does not
 * exist. Setting the path writes it to the registry and updates the cache. Each document keeps its
 * file name without extension and the full text of the file.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace sydeLor.Service
{
    public static class DocumentDebug
    {
        private const string RegKeyName = "CirDebug"; // under HKEY_CURRENT_USER\Software
        private const string RegValueName = "DocumentLocation"; // path with .xml files

        /// <summary>
        /// Starts as null, and Directory.Exists(null) is false, so the first access always reads
        /// the registry.
        /// </summary>
        private static string _debugDocPath;
        private static string DebugDocPath
        {
            get
            {
                if (!Directory.Exists(_debugDocPath))
                {
                    _debugDocPath = GetDocumentStoragePath();
                }
                return _debugDocPath;
            }
        }

        public static List<DebugDocument> GetDebugDocuments()
        {
            var retVal = new List<DebugDocument>();
            // An unset or missing folder gives an empty list, not an error.
            if (Directory.Exists(DebugDocPath))
            {
                foreach (var filePath in Directory.GetFiles(DebugDocPath, "*.xml"))
                    retVal.Add(new DebugDocument(filePath));
            }
            return retVal;
        }

        public static string GetDocumentStoragePath()
        {
            // Write access is requested because the CirDebug subkey may have to be created below.
            using (var softKey = Registry.CurrentUser.OpenSubKey("Software", RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                var debugKey = softKey.OpenSubKey(RegKeyName, RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (debugKey == null)
                {
                    debugKey = softKey.CreateSubKey(RegKeyName, RegistryKeyPermissionCheck.ReadWriteSubTree);
                }
                var retValue = debugKey.GetValue(RegValueName);
                debugKey.Close();
                // Null when no path has been stored yet.
                return retValue != null ? retValue.ToString() : null;
            }
        }

        public static void SetDocumentStoragePath(string path)
        {
            using (var softKey = Registry.CurrentUser.OpenSubKey("Software", RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                var debugKey = softKey.OpenSubKey(RegKeyName, RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (debugKey == null)
                {
                    debugKey = softKey.CreateSubKey(RegKeyName, RegistryKeyPermissionCheck.ReadWriteSubTree);
                }
                debugKey.SetValue(RegValueName, path);
                debugKey.Close();

                // The cache is updated right away, so the next read does not go back to the
                // registry unless this folder is missing.
                _debugDocPath = path;
            }
        }
    }

    public class DebugDocument
    {
        public DebugDocument() { }

        public DebugDocument(string filePath)
        {
            FileName = Path.GetFileNameWithoutExtension(filePath);
            // The whole file is read when the document is built, so GetDebugDocuments reads every
            // .xml file in the folder at once.
            Content = File.ReadAllText(filePath);
        }

        public string Content { get; set; }
        public string FileName { get; set; }
    }

}
