namespace C1.C1Zip.ZLib
{
    #region IChecksum, Crc32 (internal)

    /// <exclude />
    internal interface IChecksum
    {
        /// <summary>
        /// Updates a running checksum with buf[index..index+len-1] and returns the new value.
        /// </summary>
        long Update(long crc, byte[] buf, int index, int len);
    }

    /// <summary>
    /// CRC-32 (polynomial 0xEDB88320) as zip uses it. Start with 0 and feed each result back in.
    /// </summary>
    internal class Crc32 : IChecksum
    {
        internal static uint[] CrcTable = MakeTable();

        private static uint[] MakeTable()
        {
            uint[] table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    c = ((c & 1) != 0) ? (0xedb88320 ^ (c >> 1)) : (c >> 1);
                }
                table[n] = c;
            }
            return table;
        }

        public long Update(long crc, byte[] buf, int index, int len)
        {
            if (buf == null || index < 0 || len < 0 || index + len > buf.Length)
                throw new System.ArgumentException(C1Localizer.GetString("Bad parameters in call to CRC32.update."));

            uint c = ~(uint)crc;
            for (int i = index; i < index + len; i++)
            {
                c = CrcTable[(c ^ buf[i]) & 0xff] ^ (c >> 8);
            }
            return ~c;
        }
    } // Crc32
    #endregion
}
