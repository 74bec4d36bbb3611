/*
 * Compresses and decompresses whole byte arrays in memory with GZip.
 */
using System.IO;
using System.IO.Compression;

namespace Brarito.Shared
{
    /// <summary>
    /// GZip, the same as the server uses.
    /// </summary>
    public static class CompressionUtils
    {
        #region Methods

        public static byte[] Zip(byte[] data)
        {
            using (MemoryStream output = new MemoryStream())
            {
                // The GZip stream must be disposed before ToArray, since disposing writes the last
                // compressed block and the footer. Reading output earlier gives truncated data.
                using (GZipStream zip = new GZipStream(output, CompressionMode.Compress))
                    zip.Write(data, 0, data.Length);
                return output.ToArray();
            }
        }

        public static byte[] Unzip(byte[] data)
        {
            // The input is wrapped in a memory stream, and the whole decompressed content is
            // copied out.
            using (GZipStream zip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (MemoryStream output = new MemoryStream())
            {
                zip.CopyTo(output);
                return output.ToArray();
            }
        }

        #endregion Methods
    }
}
