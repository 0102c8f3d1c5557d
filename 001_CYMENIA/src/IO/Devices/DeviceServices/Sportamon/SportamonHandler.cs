/*
 * Reads muscle-oxygen readings from a Sportamon sensor over Bluetooth. SportamonMeasurementData
 * cuts each notification on the notification or NIRS characteristic into fixed 104-byte packets.
 * Every packet must start with a 0xFFFF header and end with a CRC-16 that Crc16Ccitt recomputes
 * over the rest of the packet. Parsing stops at the first packet that fails these checks, and the
 * handler forwards only the TSI and HbDiff of the last good packet as one measurement batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using CYMENIA.Common.Data;
using CYMENIA.IO.Bluetooth;

namespace CYMENIA.IO.Devices.DeviceServices.Sportamon
{
    public class SportamonHandler : BaseBluetoothHandler<SportamonSettings>
    {
        public SportamonHandler(IBluetoothDevice device, IBluetoothService serviceInstance) : base(
                "Sportamon",
                device,
                serviceInstance,
                false,
                BluetoothCharacteristicType.SportsmanNotification,
                BluetoothCharacteristicType.SportsmanWrite
            ) { }

        public override MeasurementType[] MeasurementTypes => new MeasurementType[] { MeasurementType.TSI, MeasurementType.HbDiff };

        public override bool SupportsMultipleMeasurementChannels => true;

        protected override void OnHandleValue(BluetoothCharacteristicType dataType, byte[] data)
        {
            // Packets arriving after disposal, or while the handler is disabled, are dropped.
            if (IsDisposed || !Enabled) return;

            switch(dataType)
            {
                case BluetoothCharacteristicType.SportsmanNotification:
                case BluetoothCharacteristicType.NIRS:
                    // When one notification holds several packets, only the last valid one is
                    // reported and the earlier ones are discarded.
                    var lastPacket = SportamonMeasurementData.Parse(data).LastPacket;
                    if(lastPacket != null)
                    {
                        var batch = CreateMeasurementBatch();

                        // NaN and infinite values are left out. If both values are left out, the
                        // batch is still raised, but it is empty.
                        if (IsValid(lastPacket.Value.TSI))
                        {
                            batch.Add(MeasurementType.TSI, lastPacket.Value.TSI);
                        }
                        if (IsValid(lastPacket.Value.HbDiff))
                        {
                            batch.Add(MeasurementType.HbDiff, lastPacket.Value.HbDiff);
                        }

                        RaiseMeasurementReceived(batch);
                    }
                    break;
            }
        }

        /// <summary>
        /// Zero counts as valid here.
        /// </summary>
        private bool IsValid(float value)
        {
            return !float.IsNaN(value) && !float.IsInfinity(value);
        }
    }

    public class SportamonMeasurementData
    {
        public SportamonMeasurementData() { }

        public static SportamonMeasurementData Parse(byte[] bytes)
        {
            return new SportamonMeasurementData(bytes);
        }

        /// <summary>
        /// Packets are read back to back. An exception from a short, badly headed or CRC-failing
        /// packet ends the loop but keeps the packets already read. Example: 250 bytes yield two
        /// packets (208 bytes), and the remaining 42 bytes throw.
        /// </summary>
        private SportamonMeasurementData(byte[] bytes)
        {
            var packets = new List<SportamonDataPacket>();
            
            int offset = 0;

            while (offset < bytes.Length)
            {
                try
                {
                    var packet = new SportamonDataPacket(bytes, offset);
                    packets.Add(packet);
                    offset += SportamonDataPacket.PACKET_SIZE;
                }
                catch (Exception)
                {
                    break;
                }
            }

            Packets = packets.ToArray();
        }

        public SportamonDataPacket[] Packets { get; private set; }
        /// <summary>
        /// Returns null when no packet in the payload was valid.
        /// </summary>
        public SportamonDataPacket? LastPacket
        {
            get
            {
                if (Packets.Length < 1) return null;
                return Packets[Packets.Length - 1];
            }
        }
    }

    /// <summary>
    /// Decodes one 104-byte packet starting at the given offset, and throws
    /// ArgumentOutOfRangeException if the length, header or checksum check fails.
    /// </summary>
    public struct SportamonDataPacket
    {
        public float TSI { get; }
        public float HbDiff { get; }
        public float[] OxyDeOxy { get; }

        public SportamonDataPacket(byte[] bytes, int offset = 0)
        {
            // Holds the twelve floats read from the framed block.
            OxyDeOxy = new float[12];
            int startPos = offset;

            // Sportamon packet is PACKET_SIZE bytes
            if (bytes.Length - offset < PACKET_SIZE)
            {
                // The length is checked first so that the header and CRC reads below stay inside
                // the array.
                throw new ArgumentOutOfRangeException("Sportamon invalid packet size");
            }

            // Bytes 0-1: HEADER
            var header = BitConverter.ToUInt16(bytes, offset);
            offset += sizeof(UInt16);

            // Every packet must begin with the bytes FF FF.
            if (header != 0xFFFF)
            {
                throw new ArgumentOutOfRangeException("Sportamon invalid header");
            }

            // Store offset while reading for CRC check
            var regionOffset = offset;


            // CRC over all but the last two bytes
            var crc = Crc16Ccitt.Calculate(bytes, startPos, PACKET_SIZE - 2);

            // Advance offset
            offset += 100;

            // After the 2-byte header and a 100-byte advance, this reads the CRC at packet bytes
            // 102 and 103. The computed CRC covers bytes 0 to 101, including the header.
            var crcReceived = (int)BitConverter.ToUInt16(bytes, offset);

            if (crc != crcReceived)
            {
                throw new ArgumentOutOfRangeException("Sportamon invalid checksum");
            }

            // Reset offset
            offset = regionOffset;

            // Read time
            var time = BitConverter.ToUInt16(bytes, offset);
            offset += sizeof(UInt16);

            // Read TSI
            var tsi = BitConverter.ToUInt16(bytes, offset);
            offset += sizeof(UInt16);
            // TSI is sent in hundredths, so a raw value of 4567 becomes 45.67.
            TSI = tsi * 0.01f;

            var gain = BitConverter.ToUInt16(bytes, offset);
            offset += sizeof(UInt16);
            var tx = BitConverter.ToUInt16(bytes, offset);
            offset += sizeof(UInt16);
            var ty = BitConverter.ToUInt16(bytes, offset);
            offset += sizeof(UInt16);
            var d1 = BitConverter.ToUInt16(bytes, offset);
            offset += sizeof(UInt16);
            var d2 = BitConverter.ToUInt16(bytes, offset);
            offset += sizeof(UInt16);
            var d3 = BitConverter.ToUInt16(bytes, offset);
            offset += sizeof(UInt16);
            var d4 = BitConverter.ToUInt16(bytes, offset);
            offset += sizeof(UInt16);
            var d5 = BitConverter.ToUInt16(bytes, offset);
            offset += sizeof(UInt16);
            var r1 = BitConverter.ToUInt16(bytes, offset);
            offset += sizeof(UInt16);
            var r2 = BitConverter.ToUInt16(bytes, offset);
            offset += sizeof(UInt16);
            var r3 = BitConverter.ToUInt16(bytes, offset);
            offset += sizeof(UInt16);
            var r4 = BitConverter.ToUInt16(bytes, offset);
            offset += sizeof(UInt16);
            var r5 = BitConverter.ToUInt16(bytes, offset);
            offset += sizeof(UInt16);

            int pos = 0;
            float val = 0.0f;

            // Begin Framed Float values (4 framed floats x 12)
            // First 4-byte block is 30, so start from there...
            offset = startPos + 30;

            // The twelve floats occupy packet bytes 30 to 77, at 4 bytes each.
            val = BitConverter.ToSingle(bytes, offset);
            OxyDeOxy[pos++] = val;
            offset += 4;

            val = BitConverter.ToSingle(bytes, offset);
            OxyDeOxy[pos++] = val;
            offset += 4;

            // The third float (bytes 38 to 41) is kept for the HbDiff calculation.
            var delta1 = val = BitConverter.ToSingle(bytes, offset);
            OxyDeOxy[pos++] = val;
            offset += 4;

            // The fourth float (bytes 42 to 45) is kept for the HbDiff calculation.
            var delta3 = val = BitConverter.ToSingle(bytes, offset);
            OxyDeOxy[pos++] = val;
            offset += 4;

            val = BitConverter.ToSingle(bytes, offset);
            OxyDeOxy[pos++] = val;
            offset += 4;

            val = BitConverter.ToSingle(bytes, offset);
            OxyDeOxy[pos++] = val;
            offset += 4;

            val = BitConverter.ToSingle(bytes, offset);
            OxyDeOxy[pos++] = val;
            offset += 4;

            val = BitConverter.ToSingle(bytes, offset);
            OxyDeOxy[pos++] = val;
            offset += 4;

            val = BitConverter.ToSingle(bytes, offset);
            OxyDeOxy[pos++] = val;
            offset += 4;

            val = BitConverter.ToSingle(bytes, offset);
            OxyDeOxy[pos++] = val;
            offset += 4;

            val = BitConverter.ToSingle(bytes, offset);
            OxyDeOxy[pos++] = val;
            offset += 4;

            val = BitConverter.ToSingle(bytes, offset);
            OxyDeOxy[pos++] = val;
            offset += 4;

            // HbDiff is the third float minus the fourth. Example: 1.5 minus 0.25 gives 1.25.
            HbDiff = delta1 - delta3;
        }

        /// <summary>
        /// 104 bytes: a 2-byte header, 100 bytes of data and a 2-byte CRC.
        /// </summary>
        public static int PACKET_SIZE = 104;
    }

    /// <summary>
    /// A table-driven, MSB-first CRC-16 using polynomial 0x1021 (4129) and an initial value of
    /// 0xFFFF, with no final XOR.
    /// </summary>
    public static class Crc16Ccitt
    {
        const ushort poly = 4129;
        const ushort initialValue = 0xffff; 
        static ushort[] table = new ushort[256];

        /// <summary>
        /// Each table entry is the CRC remainder of byte i placed in the high byte, computed one
        /// bit at a time.
        /// </summary>
        static Crc16Ccitt()
        {
            ushort temp, a;
            for (int i = 0; i < table.Length; ++i)
            {
                temp = 0;
                a = (ushort)(i << 8);
                for (int j = 0; j < 8; ++j)
                {
                    if (((temp ^ a) & 0x8000) != 0)
                    {
                        temp = (ushort)((temp << 1) ^ poly);
                    }
                    else
                    {
                        temp <<= 1;
                    }
                    a <<= 1;
                }
                table[i] = temp;
            }
        }

        public static ushort Calculate(byte[] bytes, int offset, int length)
        {
            ushort crc = initialValue;

            for (int i = 0; i < length; ++i)
            {
                // Processes one byte per step: the top byte of the CRC is XORed with the input
                // byte to index the table, and the result is XORed into the CRC shifted left by 8.
                crc = (ushort)((crc << 8) ^ table[(crc >> 8) ^ (0xff & bytes[offset + i])]);
            }

            return crc;
        }
    }
}
