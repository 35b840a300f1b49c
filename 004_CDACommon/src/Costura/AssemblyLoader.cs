/*
 * Resolves assemblies the runtime cannot find by loading them from deflate-compressed resources
 * embedded in the executing assembly. Attach hooks ResolveAssembly to AppDomain.AssemblyResolve
 * once. Each request is first matched against assemblies already loaded. Otherwise it is looked up
 * by a lowercase, culture-prefixed key in assemblyNames, inflated and loaded, together with
 * symbols from symbolNames when an entry exists. Names that cannot be resolved go into nullCache,
 * so later requests for them return null at once. The static constructor fills the key-to-resource
 * table.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Collections.Generic;
using System.Threading;
using System.Globalization;

namespace Costura
{
    internal static class AssemblyLoader
    {
        /// <summary>
        /// Guards nullCache, since AssemblyResolve can be raised on several threads at once.
        /// </summary>
        static object nullCacheLock = new object();
        static Dictionary<string, bool> nullCache = new Dictionary<string, bool>();
        static Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
        static Dictionary<string, string> symbolNames = new Dictionary<string, string>();
        /// <summary>
        /// A 0/1 flag swapped with Interlocked so that only the first Attach call subscribes the
        /// handler.
        /// </summary>
        static int isAttached;

        static string CultureToString(CultureInfo culture)
        {
            if (culture == null)
            {
                return "";
            }
            return culture.Name;
        }

        static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var currentDomain = AppDomain.CurrentDomain;
            var assemblies = currentDomain.GetAssemblies();

            foreach (var assembly in assemblies)
            {
                var assemblyName = assembly.GetName();
                // Matches on simple name and culture only, ignoring version and public key token,
                // so any loaded version satisfies the request; a null culture compares as an empty
                // name.
                if (String.Equals(assemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) && String.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
                {
                    return assembly;
                }
            }

            return null;
        }

        static void CopyTo(Stream source, Stream destination)
        {
            var buffer = new byte[81920];
            int read;

            // Read returning 0 marks the end of the source stream.
            while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, read);
            }
        }

        static Stream LoadStream(string fullName)
        {
            var currentAssembly = Assembly.GetExecutingAssembly();
            // Resources named ".compressed" are inflated into a MemoryStream and rewound to
            // position 0, so ReadStream can use its Length; other resources come back as the raw
            // manifest stream.
            if (fullName.EndsWith(".compressed"))
            {
                using (var compressedStream = currentAssembly.GetManifestResourceStream(fullName))
                using (var deflateStream = new DeflateStream(compressedStream, CompressionMode.Decompress))
                {
                    var ms = new MemoryStream();
                    CopyTo(deflateStream, ms);
                    ms.Position = 0;
                    return ms;
                }
            }
            return currentAssembly.GetManifestResourceStream(fullName);
        }

        static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            string resourceName;
            // A key with no table entry yields null, which callers treat as not embedded.
            if (resourceNames.TryGetValue(name, out resourceName))
            {
                return LoadStream(resourceName);
            }
            return null;
        }

        static byte[] ReadStream(Stream stream)
        {
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }

        static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            var name = requestedAssemblyName.Name.ToLowerInvariant();
            // A satellite request for "Foo.resources" with culture "de" becomes the key
            // "de.foo.resources"; a neutral "Newtonsoft.Json" becomes "newtonsoft.json", which
            // matches a table entry.
            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                name = requestedAssemblyName.CultureInfo.Name + "." + name;
            }
            byte[] assemblyData;
            using (var stream = LoadStream(assemblyNames, name))
            {
                if (stream == null)
                {
                    return null;
                }
                assemblyData = ReadStream(stream);
            }

            // Symbols are optional; without an entry the assembly is loaded from its bytes alone.
            using (var stream = LoadStream(symbolNames, name))
            {
                if (stream != null)
                {
                    var symbolData = ReadStream(stream);
                    return Assembly.Load(assemblyData, symbolData);
                }
            }
            return Assembly.Load(assemblyData);
        }

        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            lock (nullCacheLock)
            {
                if (nullCache.ContainsKey(e.Name))
                {
                    return null;
                }
            }

            var requestedAssemblyName = new AssemblyName(e.Name);

            var assembly = ReadExistingAssembly(requestedAssemblyName);
            if (assembly != null)
            {
                return assembly;
            }

            assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, requestedAssemblyName);
            if (assembly == null)
            {
                lock (nullCacheLock)
                {
                    // The name is cached as missing before the retargetable load, so if that load
                    // raises AssemblyResolve for the same name, the handler returns null instead
                    // of recursing.
                    nullCache[e.Name] = true;
                }
                // Retargetable names get one Assembly.Load attempt by name; any other miss returns
                // null.
                if ((requestedAssemblyName.Flags & AssemblyNameFlags.Retargetable) != 0)
                {
                    assembly = Assembly.Load(requestedAssemblyName);
                }
            }

            return assembly;
        }

        public static void Attach()
        {
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }

            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }

        static AssemblyLoader()
        {
            // Keys are lowercase simple names, matching how ReadFromEmbeddedResources builds its
            // lookup key; symbolNames is left empty here.
            assemblyNames.Add("costura", "costura.costura.dll.compressed");
            assemblyNames.Add("ikvm.openjdk.charsets", "costura.ikvm.openjdk.charsets.dll.compressed");
            assemblyNames.Add("ikvm.openjdk.core", "costura.ikvm.openjdk.core.dll.compressed");
            assemblyNames.Add("ikvm.openjdk.security", "costura.ikvm.openjdk.security.dll.compressed");
            assemblyNames.Add("ikvm.openjdk.text", "costura.ikvm.openjdk.text.dll.compressed");
            assemblyNames.Add("ikvm.openjdk.util", "costura.ikvm.openjdk.util.dll.compressed");
            assemblyNames.Add("ikvm.openjdk.xml.api", "costura.ikvm.openjdk.xml.api.dll.compressed");
            assemblyNames.Add("ikvm.runtime", "costura.ikvm.runtime.dll.compressed");
            assemblyNames.Add("newtonsoft.json", "costura.newtonsoft.json.dll.compressed");
            assemblyNames.Add("saxon9he", "costura.saxon9he.dll.compressed");
            assemblyNames.Add("saxon9he-api", "costura.saxon9he-api.dll.compressed");
        }

    }
}
