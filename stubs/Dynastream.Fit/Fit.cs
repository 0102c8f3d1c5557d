// Stand-in for the Garmin/Dynastream FIT SDK (Dynastream.Fit): messages, date time, developer fields and the encoder that writes FIT files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Dynastream.Fit
{
    public enum ProtocolVersion : byte { V20 = 0x20 }

    public static class MesgNum
    {
        public const ushort Record = 20;
    }

    /// <summary>FIT base type ids (bit 7 marks multi-byte types, low 5 bits are the type number).</summary>
    public static class FitBaseType
    {
        internal const byte Enum = 0x00, UInt8 = 0x02, UInt16 = 0x84, UInt32 = 0x86, String = 0x07, Byte = 0x0D;
        /// <summary>
        /// Only Float32 is public here, while the SDK exposes every base type id, such as UInt8 and
        /// String, as a public constant.
        /// </summary>
        public const byte Float32 = 0x88;

        private static readonly byte[] Sizes = { 1, 1, 1, 2, 2, 4, 4, 1, 4, 8, 1, 2, 4, 1, 8, 8, 8 };
        internal static byte Size(byte type) => Sizes[type & 0x1F];

        /// <summary>Encodes a number as the given base type, little endian, after multiplying by scale.</summary>
        internal static byte[] ToBytes(byte type, object value, double scale)
        {
            double d = Convert.ToDouble(value) * scale;
            long l = (long)Math.Round(d);
            switch (type & 0x1F)
            {
                case 8: return BitConverter.GetBytes((float)d);
                case 9: return BitConverter.GetBytes(d);
                case 3: case 4: case 11: return BitConverter.GetBytes((ushort)l);
                case 5: case 6: case 12: return BitConverter.GetBytes((uint)l);
                case 14: case 15: case 16: return BitConverter.GetBytes(l);
                default: return new[] { (byte)l };
            }
        }
    }

    /// <summary>A FIT time: seconds since 1989-12-31 00:00:00 UTC.</summary>
    public class DateTime
    {
        private static readonly System.DateTime Epoch = new System.DateTime(1989, 12, 31, 0, 0, 0, DateTimeKind.Utc);
        private readonly uint _timeStamp;

        public DateTime(uint timeStamp) { _timeStamp = timeStamp; }

        public DateTime(System.DateTime dateTime)
        {
            _timeStamp = (uint)Math.Max(0, (dateTime.ToUniversalTime() - Epoch).TotalSeconds);
        }

        public uint GetTimeStamp() => _timeStamp;

        public System.DateTime GetDateTime() => Epoch.AddSeconds(_timeStamp);
    }

    internal class Field
    {
        public byte Num, Type;
        public List<byte[]> Elements = new List<byte[]>();
        public byte[] Data => Elements.SelectMany(e => e).ToArray();
    }

    /// <summary>A FIT message: its global number, its fields and its developer fields.</summary>
    public class Mesg
    {
        internal readonly ushort Num;
        internal readonly SortedDictionary<byte, Field> Fields = new SortedDictionary<byte, Field>();
        internal readonly SortedDictionary<int, DeveloperField> DeveloperFields = new SortedDictionary<int, DeveloperField>();

        protected Mesg(ushort num) { Num = num; }

        /// <summary>Sets element index of field num; a null value removes the field.</summary>
        protected void Set(byte num, byte type, object value, double scale = 1, int index = 0)
        {
            if (value == null) { Fields.Remove(num); return; }
            if (!Fields.TryGetValue(num, out var f)) Fields[num] = f = new Field { Num = num, Type = type };
            byte[] bytes = value is string s ? Str(s) : FitBaseType.ToBytes(type, value, scale);
            while (f.Elements.Count <= index)
                f.Elements.Add(type == FitBaseType.String ? new byte[] { 0 } : Enumerable.Repeat((byte)0xFF, FitBaseType.Size(type)).ToArray());
            f.Elements[index] = bytes;
        }

        protected void SetTime(byte num, DateTime value) => Set(num, FitBaseType.UInt32, value?.GetTimeStamp());

        internal byte GetByte(byte num, byte fallback) => Fields.TryGetValue(num, out var f) ? f.Elements[0][0] : fallback;

        private static byte[] Str(string s)
        {
            var b = Encoding.UTF8.GetBytes(s);
            if (b.Length > 254) Array.Resize(ref b, 254);
            return b.Concat(new byte[] { 0 }).ToArray();
        }
    }

    /// <summary>A developer field value, described by a FieldDescriptionMesg of a DeveloperDataIdMesg.</summary>
    public class DeveloperField
    {
        internal readonly byte Num, Type, DeveloperDataIndex;
        internal byte[] Data;

        public DeveloperField(FieldDescriptionMesg description, DeveloperDataIdMesg developer)
        {
            Num = description.GetByte(1, 0);
            Type = description.GetByte(2, FitBaseType.UInt8);
            DeveloperDataIndex = description.GetByte(0, developer.GetByte(3, 0));
        }

        public void SetValue(object value)
        {
            Data = value is string s ? Encoding.UTF8.GetBytes(s + "\0") : FitBaseType.ToBytes(Type, value, 1);
        }
    }

    /// <summary>Writes messages as a FIT file: header, definition and data records, file CRC.</summary>
    public class Encode
    {
        private const ushort ProfileVersion = 2100;
        private readonly ProtocolVersion _version;
        private readonly MemoryStream _data = new MemoryStream();
        private readonly Dictionary<string, byte> _localTypes = new Dictionary<string, byte>();
        private readonly string[] _localDefinition = new string[16];
        private Stream _stream;
        private int _nextLocal;

        public Encode(ProtocolVersion version) { _version = version; }

        /// <summary>
        /// Open only keeps the stream and writes nothing. Close writes the header, all buffered
        /// records and the CRC together, whereas the SDK writes the header on Open and seeks back
        /// to rewrite it on Close, so there the stream must be seekable.
        /// </summary>
        public void Open(Stream stream) { _stream = stream; }

        public void Write(IEnumerable<Mesg> mesgs)
        {
            foreach (var m in mesgs) Write(m);
        }

        /// <summary>
        /// This is private here, so messages go in only through the list overload, while the SDK's
        /// Encode also takes a single Mesg publicly.
        /// </summary>
        private void Write(Mesg mesg)
        {
            var fields = mesg.Fields.Values.ToList();
            var devFields = mesg.DeveloperFields.Values.Where(d => d.Data != null).ToList();
            var def = new List<byte> { 0, 0, (byte)mesg.Num, (byte)(mesg.Num >> 8), (byte)fields.Count };
            foreach (var f in fields) def.AddRange(new[] { f.Num, (byte)Math.Min(255, f.Data.Length), f.Type });
            if (devFields.Count > 0)
            {
                def.Add((byte)devFields.Count);
                foreach (var d in devFields) def.AddRange(new[] { d.Num, (byte)d.Data.Length, d.DeveloperDataIndex });
            }
            string key = Convert.ToBase64String(def.ToArray());
            if (!_localTypes.TryGetValue(key, out byte local))
            {
                // Local message types are handed out in turn over 0 to 15. A definition is written
                // only for a layout not already held in a slot, replacing the oldest one, whereas
                // the SDK uses each message's own LocalNum.
                local = (byte)(_nextLocal++ % 16);
                if (_localDefinition[local] != null) _localTypes.Remove(_localDefinition[local]);
                _localDefinition[local] = key;
                _localTypes[key] = local;
                _data.WriteByte((byte)(0x40 | (devFields.Count > 0 ? 0x20 : 0) | local));
                _data.Write(def.ToArray());
            }
            _data.WriteByte(local);
            foreach (var f in fields) _data.Write(f.Data, 0, Math.Min(255, f.Data.Length));
            foreach (var d in devFields) _data.Write(d.Data);
        }

        public void Close()
        {
            var header = new byte[14];
            header[0] = 14;
            header[1] = (byte)_version;
            BitConverter.GetBytes(ProfileVersion).CopyTo(header, 2);
            BitConverter.GetBytes((uint)_data.Length).CopyTo(header, 4);
            Encoding.ASCII.GetBytes(".FIT").CopyTo(header, 8);
            BitConverter.GetBytes(Crc(0, header, 12)).CopyTo(header, 12);
            var data = _data.ToArray();
            ushort crc = Crc(Crc(0, header, 14), data, data.Length);
            _stream.Write(header);
            _stream.Write(data);
            _stream.Write(BitConverter.GetBytes(crc));
            _stream.Flush();
        }

        private static readonly ushort[] CrcTable =
            { 0x0000, 0xCC01, 0xD801, 0x1400, 0xF001, 0x3C00, 0x2800, 0xE401, 0xA001, 0x6C00, 0x7800, 0xB401, 0x5000, 0x9C01, 0x8801, 0x4400 };

        /// <summary>The FIT CRC-16, a nibble at a time.</summary>
        private static ushort Crc(ushort crc, byte[] bytes, int count)
        {
            for (int i = 0; i < count; i++)
            {
                byte b = bytes[i];
                ushort t = CrcTable[crc & 0xF];
                crc = (ushort)(((crc >> 4) & 0x0FFF) ^ t ^ CrcTable[b & 0xF]);
                t = CrcTable[crc & 0xF];
                crc = (ushort)(((crc >> 4) & 0x0FFF) ^ t ^ CrcTable[(b >> 4) & 0xF]);
            }
            return crc;
        }
    }
}
