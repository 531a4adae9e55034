/*
 * Computes a SHA-1 digest of a file or stream and returns it as hexadecimal byte pairs joined by
 * hyphens, as BitConverter.ToString formats them.
 */
using System.IO;
using System.Security.Cryptography;

namespace MLWS
{
    public class Hash
    {
        public static string ComputeFromFile(string fileName)
        {
            // A missing file is not an error: the empty string is returned in place of a digest.
            var value = "";
            if (File.Exists(fileName))
            {
                using (var fileStream = File.OpenRead(fileName))
                {
                    value = ComputeFromStream(fileStream);
                }
            }

            return value;
        }

        public static string ComputeFromStream(Stream fileStream)
        {
            return System.BitConverter.ToString(SHA1.Create().ComputeHash(fileStream));
        }

    }
}
