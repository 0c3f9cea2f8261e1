using System.IO;

namespace RFC
{
    /// <summary>
    /// File helpers of the framework's persistence.
    /// </summary>
    public static partial class RFCPersistence
    {
        private const ulong CRC64_ECMA_POLYNOMIAL = 0xC96C5795D7870F42UL;

        private static readonly ulong[] CRC64_TABLE = BuildCrc64Table();

        /// <summary>
        /// The CRC-64 (ECMA-182, reflected, initial value and final XOR all ones) of the file's bytes.
        /// </summary>
        public static ulong GetCRCFromFile(string filename)
        {
            ulong crc = ulong.MaxValue;
            byte[] buffer = new byte[81920];
            using (FileStream stream = File.OpenRead(filename))
            {
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < read; i++)
                        crc = CRC64_TABLE[(crc ^ buffer[i]) & 0xFF] ^ (crc >> 8);
                }
            }
            return crc ^ ulong.MaxValue;
        }

        private static ulong[] BuildCrc64Table()
        {
            var table = new ulong[256];
            for (ulong n = 0; n < 256; n++)
            {
                ulong c = n;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? CRC64_ECMA_POLYNOMIAL ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }
    }
}
