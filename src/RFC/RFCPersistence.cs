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
        /// The number the text spells in the invariant culture, or <paramref name="defaultValue"/>
        /// when it spells none.
        /// </summary>
        public static double TryParse(string text, double defaultValue)
        {
            double value;
            if (double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value))
                return value;
            return defaultValue;
        }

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

        /// <summary>
        /// True if the file starts with a zip local-file-header signature ("PK\x03\x04"); the legacy
        /// project files were zip archives.
        /// </summary>
        public static bool has_zip_signature(string filename)
        {
            if (!File.Exists(filename))
                return false;
            byte[] header = new byte[4];
            using (FileStream stream = File.OpenRead(filename))
            {
                if (stream.Read(header, 0, 4) != 4)
                    return false;
            }
            return header[0] == 0x50 && header[1] == 0x4B && header[2] == 0x03 && header[3] == 0x04;
        }

        /// <summary>
        /// Extracts the first entry of the zip archive whose extension is <paramref name="extension"/>
        /// (without the dot) into a new temporary folder and returns the extracted file's path; null,
        /// with the reason in <paramref name="error"/>, when there is no such entry or the archive
        /// cannot be read.
        /// </summary>
        public static string unzip_by_extension(string archive, string extension, ref string error)
        {
            try
            {
                using (System.IO.Compression.ZipArchive zip = System.IO.Compression.ZipFile.OpenRead(archive))
                {
                    foreach (System.IO.Compression.ZipArchiveEntry entry in zip.Entries)
                    {
                        if (!string.Equals(Path.GetExtension(entry.Name), "." + extension, System.StringComparison.OrdinalIgnoreCase))
                            continue;
                        string folder = Path.Combine(Path.GetTempPath(), "rfc-unzip-" + System.Guid.NewGuid().ToString("N"));
                        Directory.CreateDirectory(folder);
                        string target = Path.Combine(folder, entry.Name);
                        using (Stream source = entry.Open())
                        using (FileStream destination = File.Create(target))
                            source.CopyTo(destination);
                        return target;
                    }
                }
                error = $"The archive has no .{extension} file.";
                return null;
            }
            catch (System.Exception e) when (e is IOException || e is InvalidDataException || e is System.UnauthorizedAccessException)
            {
                error = e.Message;
                return null;
            }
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
