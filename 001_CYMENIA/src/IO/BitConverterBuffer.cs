using System;
using CYMENIA.Common.Diagnostics;

namespace CYMENIA.Util.IO
{
    /// <summary>
    /// Reads little-endian fields one after another from a Bluetooth payload. Each read starts
    /// offset bytes past the current position and moves the position past the field. A read that
    /// runs past the end gives 0 and logs the buffer name and context, so a short packet leaves
    /// its later fields at zero.
    /// </summary>
    public class BitConverterBuffer
    {
        private readonly byte[] _bytes;
        private readonly string _name;

        public BitConverterBuffer(byte[] bytes, int offset, string name)
        {
            _bytes = bytes ?? new byte[0];
            Position = offset;
            _name = name;
        }

        public int Position { get; private set; }

        public int Length => _bytes.Length;

        public int Remaining => Math.Max(0, _bytes.Length - Position);

        public byte ToByte(int offset = 0, string context = "")
        {
            return Take(offset, 1, context) ? _bytes[Position - 1] : (byte)0;
        }

        public short ToInt16(int offset = 0, string context = "")
        {
            return (short)ToUInt16(offset, context);
        }

        public ushort ToUInt16(int offset = 0, string context = "")
        {
            return Take(offset, 2, context) ? (ushort)(_bytes[Position - 2] | (_bytes[Position - 1] << 8)) : (ushort)0;
        }

        public uint ToUInt32(int offset = 0, string context = "")
        {
            if (!Take(offset, 4, context))
            {
                return 0;
            }
            var i = Position - 4;
            return (uint)(_bytes[i] | (_bytes[i + 1] << 8) | (_bytes[i + 2] << 16) | (_bytes[i + 3] << 24));
        }

        public int ToInt32(int offset = 0, string context = "")
        {
            return (int)ToUInt32(offset, context);
        }

        public float ToSingle(int offset = 0, string context = "")
        {
            return BitConverter.Int32BitsToSingle(ToInt32(offset, context));
        }

        private bool Take(int offset, int size, string context)
        {
            var start = Position + offset;
            if (start < 0 || start + size > _bytes.Length)
            {
                Log.Warning($"{_name}: {context} needs {size} bytes at {start}, payload has {_bytes.Length}.");
                Position = _bytes.Length;
                return false;
            }
            Position = start + size;
            return true;
        }
    }
}
