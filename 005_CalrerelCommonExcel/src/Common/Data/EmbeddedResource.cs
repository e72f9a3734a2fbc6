using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Calrerel.Common.Data
{
    /// <summary>
    /// The bytes of one manifest resource and its full manifest name. Resources are looked up in
    /// every assembly loaded in the application domain, since the caller is not always the
    /// assembly that holds them.
    /// </summary>
    public class EmbeddedResource
    {
        public EmbeddedResource(string name, byte[] byteArray)
        {
            this.Name = name;
            this.ByteArray = byteArray;
        }

        /// <summary>
        /// The full manifest name, e.g. "Calrerel.Electrical.Data.Catalogs.Generic.xlsx".
        /// </summary>
        public string Name { get; private set; }

        public byte[] ByteArray { get; private set; }

        /// <summary>
        /// Returns null when no loaded assembly holds a resource of that exact name.
        /// </summary>
        public static EmbeddedResource GetResourceByName(string name)
        {
            return FindResource(resourceName => resourceName == name);
        }

        /// <summary>
        /// The bytes of the first resource whose manifest name ends with the file name, e.g.
        /// "WirePullResults.xlsx"; null when there is none.
        /// </summary>
        public static byte[] GetReportBytes(string fileName)
        {
            EmbeddedResource resource = FindResource(resourceName => resourceName.EndsWith(fileName, StringComparison.OrdinalIgnoreCase));
            return resource == null ? null : resource.ByteArray;
        }

        private static EmbeddedResource FindResource(Func<string, bool> match)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                string resourceName = assembly.GetManifestResourceNames().FirstOrDefault(match);
                if (resourceName != null)
                {
                    using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        stream.CopyTo(memoryStream);
                        return new EmbeddedResource(resourceName, memoryStream.ToArray());
                    }
                }
            }

            return null;
        }
    }
}
