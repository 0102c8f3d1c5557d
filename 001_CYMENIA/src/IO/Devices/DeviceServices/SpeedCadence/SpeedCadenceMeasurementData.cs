/*
 * Holds one cycling speed and cadence packet: the cumulative wheel and crank counts with their
 * last event times, decoded from a layout that starts with a flags byte. It also holds Speed and
 * Cadence, which start at 0 and are filled in later by SpeedCadenceUtil. The counters, event times
 * and presence flags have public setters so the handler can copy them from an earlier packet.
 */
namespace CYMENIA.IO.Devices.DeviceServices.SpeedCadence
{
    using System;
    using CYMENIA.Common.Diagnostics;
    using CYMENIA.Common.Util;

    public class SpeedCadenceMeasurementData
    {
        private float _speed;
        private float _cadence;

        /// <summary>
        /// Every field is zeroed before parsing, so an exception inside InitFromData leaves zeros
        /// in whatever was not read yet.
        /// </summary>
        public SpeedCadenceMeasurementData(byte[] bytes)
        {
            this.Flags = SpeedCadenceMeasurementFlags.None;
            this.Speed = 0f;
            this.Cadence = 0f;
            this.CumulativeWheelRevolutions = 0U;
            this.LastWheelEventTime = (ushort)0;
            this.CumulativeCrankRevolutions = (ushort)0;
            this.LastCrankEventTime = (ushort)0;
            this.HasCrankData = false;
            this.HasWheelData = false;
            this.InitFromData(bytes);
        }

        public uint CumulativeWheelRevolutions { get; set; }

        public ushort LastWheelEventTime { get; set; }

        public ushort CumulativeCrankRevolutions { get; set; }

        public ushort LastCrankEventTime { get; set; }

        protected SpeedCadenceMeasurementFlags Flags { get; private set; }

        protected void InitFromData(byte[] bytes)
        {
            try
            {
                this.Flags = (SpeedCadenceMeasurementFlags)bytes[0];
                // Bit 0 of the flags marks wheel data and bit 1 marks crank data.
                bool hasWheelData = ((sbyte)this.Flags & 1) > 0;
                bool hasCrankData = ((sbyte)this.Flags & 2) > 0;
                int offset = 1;
                this.CumulativeWheelRevolutions = hasWheelData ? BitConverter.ToUInt32(bytes, offset) : (uint)0;
                // The pre-increment moves offset to 5 before the read, and the next line moves it
                // on to 7. Crank fields therefore start at byte 7 with wheel data, or at byte 1
                // without it.
                this.LastWheelEventTime = hasWheelData ? BitConverter.ToUInt16(bytes, offset += 4) : (ushort)0;
                offset += hasWheelData ? 2 : 0;
                this.CumulativeCrankRevolutions = hasCrankData ? BitConverter.ToUInt16(bytes, offset) : (ushort)0;
                this.LastCrankEventTime = hasCrankData ? BitConverter.ToUInt16(bytes, offset + 2) : (ushort)0;
                // The presence flags are set only after every read succeeds, so a short packet is
                // logged and reports no wheel and no crank data.
                this.HasWheelData = hasWheelData;
                this.HasCrankData = hasCrankData;
            }
            catch (Exception ex)
            {
                Log.Warning(ex.Message);
            }
        }

        public float Speed
        {
            get
            {
                return this._speed;
            }
            set
            {
                this._speed = CYMENIA.Common.Util.MathUtil.Clamp(SPEED_MIN, value, SPEED_MAX);
            }
        }

        public float Cadence
        {
            get
            {
                return this._cadence;
            }
            set
            {
                this._cadence = CYMENIA.Common.Util.MathUtil.Clamp(CADENCE_MIN, value, CADENCE_MAX);
            }
        }

        public const float SPEED_MIN = 0;

        public const float SPEED_MAX = 10000;

        public const float CADENCE_MIN = 0;

        public const float CADENCE_MAX = 10000;

        public bool HasWheelData { get; set; }

        public bool HasCrankData { get; set; }

        public static SpeedCadenceMeasurementData Parse(byte[] bytes)
        {
            return new SpeedCadenceMeasurementData(bytes);
        }
    }
}
