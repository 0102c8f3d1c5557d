/*
 * Turns cycling speed and cadence notifications into measurements. Speed and cadence come from the
 * change in cumulative counts and event times between two packets, so the previous packet is kept
 * in _lastMeasurement. SpeedCadenceUtil writes the computed values into the new packet, and the
 * handler raises them as a batch filtered by the RecordSpeed and RecordCadence settings. When the
 * service settings set InterpretAsMoxy, the same cadence and speed values are instead checked with
 * MoxyMeasurementHelper and raised as SmO2 and THb. Every CSC packet that passes the disposed and
 * enabled check becomes the next _lastMeasurement.
 */
namespace CYMENIA.IO.Devices.DeviceServices.SpeedCadence
{
    using System;
    using CYMENIA.Common;
    using CYMENIA.Common.Data;
    using CYMENIA.Common.Diagnostics;
    using CYMENIA.IO.Bluetooth;
    using CYMENIA.IO.Devices.DeviceServices.Moxy;
    using CYMENIA.Util;

    public class SpeedCadenceHandler : BaseBluetoothHandler<SpeedCadenceSettings>
    {
        /// <summary>
        /// Previous packet, compared with each new one. It is null only until the first packet
        /// arrives.
        /// </summary>
        private SpeedCadenceMeasurementData _lastMeasurement;

        public SpeedCadenceHandler(IBluetoothDevice device, IBluetoothService serviceInstance)
            : base("Speed and Cadence", device, serviceInstance, false, BluetoothCharacteristicType.CSCMeasurement)
        {
        }

        public override MeasurementType[] MeasurementTypes
        {
            get
            {
                // The advertised types follow the InterpretAsMoxy setting as it stands at each
                // call.
                if (this.ShouldInterpretAsMoxy())
                {
                    return new MeasurementType[]
                    {
                        MeasurementType.SmO2,
                        MeasurementType.THb
                    };
                }

                return new MeasurementType[]
                {
                    MeasurementType.Speed,
                    MeasurementType.Cadence
                };
            }
        }

        public override bool SupportsMultipleMeasurementChannels
        {
            get { return true; }
        }

        protected override void OnHandleValue(BluetoothCharacteristicType dataType, byte[] data)
        {
            if (this.IsDisposed || !this.Enabled)
                return;

            if (dataType == BluetoothCharacteristicType.CSCMeasurement)
            {
                SpeedCadenceMeasurementData measurement = SpeedCadenceMeasurementData.Parse(data);
                // On the first packet the new measurement also becomes the previous one, so it is
                // compared with itself.
                if (this._lastMeasurement == null)
                    this._lastMeasurement = measurement;
                // Read for every packet, so a changed wheel circumference applies from the next
                // notification.
                float wheelCircumference = this.Device.GetSettings<SpeedCadenceSettings>().WheelCircumference;
                // In InterpretAsMoxy mode the configured wheel circumference is replaced by 2.07.
                if (this.ShouldInterpretAsMoxy())
                    wheelCircumference = 2.07f;
                if (SpeedCadenceUtil.CalculateSpeedAndCadenceForMeasurement(this._lastMeasurement, measurement, wheelCircumference))
                {
                    if (this.ShouldInterpretAsMoxy())
                    {
                        // Cadence is passed as the SmO2 argument and speed as the THb argument,
                        // matching the channels they are added to below.
                        float cadence = measurement.Cadence;
                        float speed = measurement.Speed;
                        if (MoxyMeasurementHelper.IsValidMeasurement(cadence, speed))
                        {
                            MeasurementValueBatch timestampedMeasurements = base.CreateMeasurementBatch(new TimeSpan());
                            timestampedMeasurements.Add(MeasurementType.SmO2, cadence);
                            timestampedMeasurements.Add(MeasurementType.THb, speed);
                            this.RaiseMeasurementReceived(timestampedMeasurements);
                        }
                    }
                    else
                    {
                        MeasurementValueBatch timestampedMeasurements = base.CreateMeasurementBatch(new TimeSpan());
                        // Only channels present in this packet and switched on in the settings are
                        // added, so a crank-only sensor never reports speed.
                        var settings = this.Device.GetSettings<SpeedCadenceSettings>();
                        if (measurement.HasWheelData && settings.RecordSpeed)
                            timestampedMeasurements.Add(MeasurementType.Speed, measurement.Speed);
                        if (measurement.HasCrankData && settings.RecordCadence)
                            timestampedMeasurements.Add(MeasurementType.Cadence, measurement.Cadence);
                        this.RaiseMeasurementReceived(timestampedMeasurements);
                    }
                }
                else if (this._lastMeasurement != null && !measurement.HasWheelData && !measurement.HasCrankData)
                {
                    if (this._lastMeasurement.HasWheelData)
                    {
                        measurement.Speed = 0.0f;
                        measurement.CumulativeWheelRevolutions = this._lastMeasurement.CumulativeWheelRevolutions;
                        measurement.LastWheelEventTime = this._lastMeasurement.LastWheelEventTime;
                        measurement.HasWheelData = this._lastMeasurement.HasWheelData;
                    }
                    if (this._lastMeasurement.HasCrankData)
                    {
                        measurement.Cadence = 0.0f;
                        measurement.CumulativeCrankRevolutions = this._lastMeasurement.CumulativeCrankRevolutions;
                        measurement.LastCrankEventTime = this._lastMeasurement.LastCrankEventTime;
                        measurement.HasCrankData = this._lastMeasurement.HasCrankData;
                    }
                }
                this._lastMeasurement = measurement;
            }
        }

        private bool ShouldInterpretAsMoxy()
        {
            return this.GetServiceSettings().InterpretAsMoxy;
        }
    }
}
