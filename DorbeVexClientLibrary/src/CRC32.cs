using System.Globalization;

namespace DorbeVex.Client.Library
{
    /// <summary>
    /// A running CRC-32 (IEEE 802.3), written as eight upper-case hex digits.
    /// </summary>
    public class CRC32
    {
        private static readonly uint[] Table = CreateTable();
        private uint crc = 0xFFFFFFFF;

        public string CurrentCrc
        {
            get { return (crc ^ 0xFFFFFFFF).ToString("X8", CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Starts over, then adds the first count bytes of the buffer (none when it is null).
        /// </summary>
        public void BeginCrc(byte[] buffer, int count)
        {
            crc = 0xFFFFFFFF;
            if (buffer != null)
                ContinueCrc(buffer, count);
        }

        public void ContinueCrc(byte[] buffer, int count)
        {
            for (int i = 0; i < count; i++)
                crc = Table[(crc ^ buffer[i]) & 0xFF] ^ (crc >> 8);
        }

        private static uint[] CreateTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }
    }

    /// <summary>
    /// The texts that the upload shows and compares.
    /// </summary>
    public static class Messages
    {
        public static string BackupClouds
        {
            get { return "Backup clouds"; }
        }

        public static string BackupFileSame
        {
            get { return "Unchanged"; }
        }

        public static string DeltaStatus
        {
            get { return "Building the delta"; }
        }

        public static string BackupFileUploadFailed
        {
            get { return "Upload failed"; }
        }

        public static string AbortError
        {
            get { return "The upload was aborted."; }
        }

        public static string BackupFileSizeOverLimit
        {
            get { return "The file does not fit in the account's space."; }
        }
    }
}
