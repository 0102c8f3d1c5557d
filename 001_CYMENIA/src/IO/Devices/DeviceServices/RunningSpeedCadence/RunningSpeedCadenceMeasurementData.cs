/*
 * Decodes a running speed and cadence packet: a flags byte, an unsigned 16-bit speed and a
 * one-byte cadence. Speed is converted to km/h, and both values pass through clamping setters. Any
 * read error is logged and leaves the zero defaults set by the constructor.
 */
namespace CYMENIA.IO.Devices.DeviceServices.RunningSpeedCadence
{
    using System;
    using CYMENIA.Common.Diagnostics;
    using CYMENIA.Common.Util;
    using CYMENIA.Util;

    public class RunningSpeedCadenceMeasurementData
    {
        private float _speed;
        private float _cadence;

        public RunningSpeedCadenceMeasurementData(byte[] bytes)
        {
            // Defaults are set first, so a short packet, which throws inside InitFromData, still
            // yields an object holding zeros.
            this.Flags = RunningSpeedCadenceMeasurementFlags.None;
            this.Speed = 0.0f;
            this.Cadence = 0.0f;
            this.InitFromData(bytes);
        }

        protected void InitFromData(byte[] bytes)
        {
            try
            {
                int offset = 0;
                this.Flags = (RunningSpeedCadenceMeasurementFlags)(sbyte)bytes[offset];
                ++offset;
                // The raw value is divided by 256 and then multiplied by about 3.6. Example: raw
                // 768 gives 3, then about 10.8 km/h.
                double speed = (double)BitConverter.ToUInt16(bytes, offset) / 256.0 * 3.5999999046325684;
                this.Speed = (float)System.Math.Max(0.0, double.IsNaN(speed) ? 0.0 : speed);
                offset += 2;
                this.Cadence = (float)bytes[offset];
                ++offset;
            }
            catch (Exception ex)
            {
                Log.Warning(ex.Message);
            }
        }

        public RunningSpeedCadenceMeasurementFlags Flags { get; private set; }

        public float Speed
        {
            get
            {
                return this._speed;
            }
            private set
            {
                // Clamped with MathUtil.Clamp between SPEED_MIN and SPEED_MAX, the same 0 to 10000
                // range used for cadence.
                this._speed = CYMENIA.Common.Util.MathUtil.Clamp(SPEED_MIN, value, SPEED_MAX);
            }
        }

        public float Cadence
        {
            get
            {
                return this._cadence;
            }
            private set
            {
                this._cadence = CYMENIA.Common.Util.MathUtil.Clamp(CADENCE_MIN, value, CADENCE_MAX);
            }
        }

        public const float SPEED_MIN = 0;

        public const float SPEED_MAX = 10000;

        public const float CADENCE_MIN = 0;

        public const float CADENCE_MAX = 10000;

        
        public static RunningSpeedCadenceMeasurementData Parse(byte[] bytes)
        {
            return new RunningSpeedCadenceMeasurementData(bytes);
        }

    }
}
