namespace CYMENIA.IO.Devices.DeviceServices.DFU
{
    /// <summary>
    /// Running CRC-32 (IEEE 802.3, reflected polynomial 0xEDB88320), the checksum the DFU
    /// bootloader reports for the bytes it has received.
    /// </summary>
    public class CRC32
    {
        private static readonly uint[] Table = CreateTable();

        private uint _crc = 0xFFFFFFFF;

        public void reset()
        {
            _crc = 0xFFFFFFFF;
        }

        public void update(byte[] buffer, int offset, int count)
        {
            var crc = _crc;
            for (var i = offset; i < offset + count; i++)
            {
                crc = Table[(crc ^ buffer[i]) & 0xFF] ^ (crc >> 8);
            }
            _crc = crc;
        }

        /// <summary>
        /// The checksum of everything since the last reset; "123456789" gives 0xCBF43926.
        /// </summary>
        public long getValue()
        {
            return _crc ^ 0xFFFFFFFF;
        }

        private static uint[] CreateTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                var c = n;
                for (var k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                table[n] = c;
            }
            return table;
        }
    }
}
