/*
 * Decodes a 20-byte gas calibration record into scaled readings. A leading 4-byte word is skipped,
 * then CO2, O2, a validity word and an O2 coefficient are read as 16-bit values, followed by a
 * 32-bit word that packs the calibration type with pressure, and finally temperature and humidity.
 * All fields come in sequence from one BitConverterBuffer, so the order of the reads must match
 * the record layout. TryParse always hands back a new instance, even when it returns false.
 */
using System;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Common.Util;
using CYMENIA.Util.IO;

namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix.V2_0
{
    public class VmGasCalibrationMeasureV2_0
    {
        private const int decimalCount = 2;
        /// <summary>
        /// Fixed-point scale for CO2, O2, temperature and humidity: raw 2150 becomes 21.5 after
        /// rounding to decimalCount places.
        /// </summary>
        private const double rawValueMult = 0.01d;

        /// <summary>
        /// The reads in TryParse take 4 + 2 + 2 + 2 + 2 + 4 + 2 + 2 = 20 bytes; longer arrays pass
        /// the length check and their extra bytes are not read.
        /// </summary>
        private const int byteGoalLength = 20;

        private static TaggedLog LOG = new TaggedLog("VmGasCalibrationMeasureV2_0");

        public VmGasCalibrationType GasCalibrationType { get; set; }

        public double CO2 { get; private set; }

        public double O2 { get; private set; }

        public double O2Coefficient { get; private set; }

        public double Pressure { get; private set; }

        public double Temperature { get; private set; }

        public double Humidity { get; private set; }

        public bool IsDataWithinRange { get; private set; }

        public bool IsValid { get; private set; }

        private void UpdateIsDataWithinRange()
        {
            IsDataWithinRange = true;
        }

        public override string ToString()
        {
            return string.Format("GasCalibration type:{0} t:{1} h:{2} o2:{3} co2:{4} valid: {5}", GasCalibrationType, Temperature, Humidity, O2, CO2, IsValid);
        }

        public static bool TryParse(byte[] bytes, out VmGasCalibrationMeasureV2_0 measurement)
        {
            measurement = new VmGasCalibrationMeasureV2_0();

            if (bytes == null || bytes.Length < byteGoalLength)
            {
                LOG.Warning("unexpected byte length.");
                return false;
            }

            var converter = new BitConverterBuffer(bytes, 0, "VmGasCalibrationMeasureV2_0");

            measurement.IsValid = false;
            // The value is discarded, but the read moves past the first four bytes so that CO2 is
            // taken from byte 4 onward.
            converter.ToUInt32(0, "");

            var rawCO2 = converter.ToUInt16(0, "");
            measurement.CO2 = Math.Round(rawCO2 * rawValueMult, decimalCount);

            var rawO2 = converter.ToUInt16(0, "");
            measurement.O2 = Math.Round(rawO2 * rawValueMult, decimalCount);

            // Any nonzero validity word marks the measurement valid; zero leaves IsValid false.
            var rawValid = converter.ToUInt16(0, "");
            measurement.IsValid = rawValid > 0;

            const double O2CoefficientDivisor = 500000d;
            var rawCoefficient = converter.ToUInt16(0, "");
            // Example: raw 50000 / 500000 gives 0.1.
            measurement.O2Coefficient = rawCoefficient / O2CoefficientDivisor;

            var uintFirst = converter.ToUInt32(0, "");

            // The top two bits of the 32-bit word hold the calibration type (0 to 3), converted
            // with VM_CALIBRATION_TYPE_NONE as the fallback.
            const int offset = 30;
            var type = uintFirst >> offset;
            measurement.GasCalibrationType = EnumUtil.Convert<VmGasCalibrationType>((int)type, VmGasCalibrationType.VM_CALIBRATION_TYPE_NONE);

            // Shifting the unsigned word left then right by two clears the type bits, leaving 30
            // bits of pressure in tenths: 0x400003F5 gives type 1 and pressure 101.3.
            measurement.Pressure = Math.Round((uintFirst << 2 >> 2) * 0.1, decimalCount);

            var rawTemp = converter.ToUInt16(0, "");
            measurement.Temperature = Math.Round(rawTemp * rawValueMult, decimalCount);

            var rawHum = converter.ToUInt16(0, "");
            measurement.Humidity = Math.Round(rawHum * rawValueMult, decimalCount);

            measurement.UpdateIsDataWithinRange();

            if (measurement.IsDataWithinRange)
                return true;

            LOG.Warning("values out of expected range.");
            return false;
        }
    }
}
