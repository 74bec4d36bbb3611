// Small working replacement of the app's server: episode media (silent WAV) and placeholder images, generated in memory.
using System.IO.Compression;
using System.Text;

namespace Brarito.Server
{
    public static class Media
    {
        public const int EpisodeSeconds = 30;
        const int SampleRate = 8000;

        /// <summary>RIFF/WAVE, 8 kHz mono 8-bit silence of the given length.</summary>
        public static byte[] Wav(int seconds)
        {
            var dataLength = SampleRate * seconds;
            using var stream = new MemoryStream(44 + dataLength);
            using var w = new BinaryWriter(stream);
            w.Write(Encoding.ASCII.GetBytes("RIFF"));
            w.Write(36 + dataLength);
            w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            w.Write(16);
            w.Write((short)1);          // PCM
            w.Write((short)1);          // mono
            w.Write(SampleRate);
            w.Write(SampleRate);        // byte rate: 1 byte per sample
            w.Write((short)1);          // block align
            w.Write((short)8);          // bits per sample
            w.Write(Encoding.ASCII.GetBytes("data"));
            w.Write(dataLength);
            w.Write(Enumerable.Repeat((byte)0x80, dataLength).ToArray());   // 8-bit silence is the midpoint
            w.Flush();
            return stream.ToArray();
        }

        /// <summary>A blank (transparent) 16x16 RGBA PNG.</summary>
        public static byte[] Png()
        {
            const int size = 16;
            var raw = new byte[size * (1 + size * 4)];   // each row: filter byte 0 + zeroed pixels
            byte[] idat;
            using (var z = new MemoryStream())
            {
                using (var zlib = new ZLibStream(z, CompressionLevel.Optimal, true))
                    zlib.Write(raw);
                idat = z.ToArray();
            }
            using var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            var header = new byte[13];
            BigEndian(header, 0, size);
            BigEndian(header, 4, size);
            header[8] = 8;   // bit depth
            header[9] = 6;   // colour type RGBA
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", idat);
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[4];
            BigEndian(head, 0, data.Length);
            s.Write(head);
            var typed = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            s.Write(typed);
            BigEndian(head, 0, (int)Crc32(typed));
            s.Write(head);
        }

        static void BigEndian(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }

        static uint Crc32(byte[] data)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var b in data)
            {
                crc ^= b;
                for (var k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return ~crc;
        }
    }
}
