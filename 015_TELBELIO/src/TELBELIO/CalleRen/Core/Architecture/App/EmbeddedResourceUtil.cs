using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace TELBELIO.CalleRen.Core.Architecture.App
{
    /// <summary>
    /// Reads a file embedded in the program or in this library, named by its relative path
    /// ("Firmware/x.ufw" is the resource ending in "Firmware.x.ufw").
    /// </summary>
    public static class EmbeddedResourceUtil
    {
        public static byte[] LoadBytesFromResource(string relativePath, bool throwIfMissing)
        {
            var suffix = "." + relativePath.Replace('\\', '.').Replace('/', '.').TrimStart('.');
            foreach (var assembly in new[] { Assembly.GetEntryAssembly(), typeof(EmbeddedResourceUtil).Assembly }.Where(x => x != null).Distinct())
            {
                var name = assembly.GetManifestResourceNames().FirstOrDefault(x => x.EndsWith(suffix, StringComparison.OrdinalIgnoreCase));
                if (name == null)
                {
                    continue;
                }
                using (var stream = assembly.GetManifestResourceStream(name))
                using (var memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    return memory.ToArray();
                }
            }
            if (throwIfMissing)
            {
                throw new FileNotFoundException("Embedded resource not found", relativePath);
            }
            return new byte[0];
        }
    }
}
