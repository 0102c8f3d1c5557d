/*
 * Drives an FE-C trainer over Bluetooth. Notifications on the TX characteristic are split into
 * pages by FECProtocol and turned into speed, power and cadence measurements. Target power is set
 * by writing a control command to the RX characteristic, which is only possible once discovering
 * that characteristic has created the write context. Command and reply are linked through one
 * shared TaskCompletionSource: SendControlCommandAsync creates it and waits up to five seconds,
 * and the command status page completes it with success or failure. Target values and ranges are
 * stored as device values rather than in fields.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CYMENIA.Common.Data;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Common.Util;
using CYMENIA.Data;
using CYMENIA.IO.Bluetooth;
using CYMENIA.IO.Devices.DeviceServices.FitnessMachine;
using CYMENIA.Threading;
using CYMENIA.Util;

namespace CYMENIA.IO.Devices.DeviceServices.FEC
{
    public class FECHandler : BaseBluetoothHandler<FitnessMachineSettings>, IFitnessMachineHandler
    {
        public FECHandler(IBluetoothDevice device, IBluetoothService serviceInstance)
            : base("FE-C Trainer", device, serviceInstance, false, new BluetoothCharacteristicType[]
            {
                BluetoothCharacteristicType.FE_C_RX,
                BluetoothCharacteristicType.FE_C_TX
            })
        {
            // These capability flags are fixed at construction. The measurement type lists read
            // them, together with the settings.
            this.HasPowerMeasurement = true;
            this.HasSpeedMeasurement = true;
            this.HasCadenceMeasurement = true;
            this.HasHeartRateMeasurement = false;
            this.HasInclinationMeasurement = false;
            this.CanSetTargetPower = true;
            this.CanSetTargetSpeed = false;
            this.CanSetTargetInclination = false;
            this.HasControl = FTMSControlState.Success;
            // The advertised 0 to 4000 range is the same bound SetTargetPowerAsync checks before
            // sending.
            this.PowerRange = new RangeValue(0, 4000, 1);
        }


        /// <summary>
        /// These bounds clamp incoming measurements only; speed is in km/h. Requested target power
        /// is checked separately.
        /// </summary>
        public const float SPEED_MIN = 0f;
        public const float SPEED_MAX = 200f;
        public const float CADENCE_MIN = 0f;
        public const float CADENCE_MAX = 2000f;
        public const float POWER_MIN = 0f;
        public const float POWER_MAX = 1000f;

        /// <summary>
        /// Pause applied once, before the first control write.
        /// </summary>
        static readonly TimeSpan SEND_DELAY = TimeSpan.FromMilliseconds(200);

        IBluetoothCharacteristic _controlCharacteristic;
        BluetoothSynchronizedReadWriteContext _controlContext;
        /// <summary>
        /// Its token is handed to the write context when the RX characteristic is found.
        /// </summary>
        CancellationTokenSource _contextCancelSource = new CancellationTokenSource();
        /// <summary>
        /// Shared by SendControlCommandAsync, which creates a new one per command, and the command
        /// status page, which completes it. It is null until the first command.
        /// </summary>
        TaskCompletionSource<bool> _setTargetPoerTCS;
        
        /// <summary>
        /// Looked up from the device on each access, so changed settings apply to the next page
        /// received.
        /// </summary>
        FitnessMachineSettings Settings => this.Device.GetSettings<FitnessMachineSettings>();

        bool _serviceReady = false;
        /// <summary>
        /// Latch that keeps the calibration alert to one showing per request. It is set by the
        /// first trainer page asking for calibration or configuration, and cleared by the first
        /// page that does not ask.
        /// </summary>
        bool _calibrationRequired = false;

        #region Properties

        /// <summary>
        /// Lists only the types the trainer supports and the settings ask to record.
        /// AvailableMeasurementTypes below ignores the settings.
        /// </summary>
        public override MeasurementType[] MeasurementTypes
        {
            get
            {
                var measurementTypes = new System.Collections.Generic.List<MeasurementType>();
                if (HasPowerMeasurement && Settings.RecordPower)
                {
                    measurementTypes.Add(MeasurementType.CyclingPower);
                }
                if (HasSpeedMeasurement && Settings.RecordSpeed)
                {
                    measurementTypes.Add(MeasurementType.Speed);
                }
                if (HasCadenceMeasurement && Settings.RecordCadence)
                {
                    measurementTypes.Add(MeasurementType.Cadence);
                }
                return measurementTypes.ToArray();
            }
        }

        public MeasurementType[] AvailableMeasurementTypes
        {
            get
            {
                var measurementTypes = new System.Collections.Generic.List<MeasurementType>();
                if (HasPowerMeasurement)
                {
                    measurementTypes.Add(MeasurementType.CyclingPower);
                }
                if (HasSpeedMeasurement)
                {
                    measurementTypes.Add(MeasurementType.Speed);
                }
                if (HasCadenceMeasurement)
                {
                    measurementTypes.Add(MeasurementType.Cadence);
                }
                return measurementTypes.ToArray();
            }
        }

        public FTMSControlState HasControl { get; private set; }

        /// <summary>
        /// Returns NaN when no value has been stored. It is set only after the trainer confirms a
        /// target power command.
        /// </summary>
        public float TargetPower
        {
            get { return this.Device.GetDeviceValue("TargetPower", float.NaN); }
            private set { this.Device.SetDeviceValue("TargetPower", value); }
        }

        public float TargetSpeed
        {
            get { return this.Device.GetDeviceValue("TargetSpeed", float.NaN); }
            private set { this.Device.SetDeviceValue("TargetSpeed", value); }
        }

        public RangeValue PowerRange
        {
            get { return this.Device.GetDeviceValue("PowerRange", RangeValue.InValid); }
            private set { this.Device.SetDeviceValue("PowerRange", value); }
        }

        public RangeValue SpeedRange
        {
            get { return this.Device.GetDeviceValue("SpeedRange", RangeValue.InValid); }
            private set { this.Device.SetDeviceValue("SpeedRange", value); }
        }

        public RangeValue ResistanceLevelRange
        {
            get { return this.Device.GetDeviceValue("ResistanceLevelRange", RangeValue.InValid); }
            private set { this.Device.SetDeviceValue("ResistanceLevelRange", value); }
        }

        public RangeValue InclinationRange
        {
            get { return this.Device.GetDeviceValue("InclinationRange", RangeValue.InValid); }
            private set { this.Device.SetDeviceValue("InclinationRange", value); }
        }

        public bool HasPowerMeasurement { get; private set; }

        public bool HasSpeedMeasurement { get; private set; }

        public bool HasCadenceMeasurement { get; private set; }

        public bool HasHeartRateMeasurement { get; private set; }

        public bool HasInclinationMeasurement { get; private set; }

        public bool CanSetTargetPower { get; private set; }

        public bool CanSetTargetSpeed { get; private set; }

        public bool CanSetTargetInclination { get; private set; }

        #endregion

        /// <summary>
        /// Returns false without sending when power is outside 0 to 4000 W or an earlier command is
        /// still waiting for its reply. Otherwise it sends the command and stores the new target
        /// only when the trainer reports success.
        /// </summary>
        public async Task<bool> SetTargetPowerAsync(float power)
        {
            if ((power < 0) || (power > 4000)) {
                return false;
            }

            //We just want to give one request at a time
            if ((_setTargetPoerTCS != null) && !(_setTargetPoerTCS.Task.IsCompleted || _setTargetPoerTCS.Task.IsCanceled || _setTargetPoerTCS.Task.IsFaulted)) {
                return false;
            }

            // Power is sent in 0.25 W units as a signed 16-bit value in host byte order. On a
            // little-endian host, 250 W becomes 1000, sent as bytes 0xE8 0x03.
            var ipowerraw = BitConverter.GetBytes((short)(power/0.25));
            // The header bytes follow the order FECMessage.Parse reads them (sync, length, message
            // id, channel). Then come the control command page, five 0xFF bytes and the two power
            // bytes. The checksum is appended later by SendControlCommandAsync.
            var data = new byte[] { (byte)'¤', 0x09, 0x4F, 0x05,
                    (byte)FECProtocol.Page.ControlCommand,
                    0xFF, 0xFF, 0xFF, 0xFF, 0xFF, ipowerraw[0], ipowerraw[1]
            };

            if (await SendControlCommandAsync(data).ConfigureAwait(false))  {
                this.TargetPower = power;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false when no write context exists yet, that is, before the RX characteristic is
        /// discovered. Otherwise it appends the checksum, writes, and waits for a command status
        /// reply or five seconds, whichever comes first.
        /// </summary>
        async Task<bool> SendControlCommandAsync(byte[] data)
        {
            try {
                if (_controlContext == null) {
                    return false;
                }
                
                //We give the trainer some time to get ready for the control command
                //since some trainer seems to need some extra time after discovering the service
                if (!_serviceReady) {
                    // Only the first send pays this delay, because the flag stays set afterwards.
                    Task.Delay(SEND_DELAY).Wait();
                    _serviceReady = true;
                }

                // The checksum is the low byte of the sum of all bytes: bytes summing to 0x2A5
                // give 0xA5.
                var checksum = 0;

                //Calc checksum
                foreach (var d in data) {
                    checksum += d;
                }

                //Build message
                var buffer = new byte[data.Length + 1];
                Array.Copy(data, buffer, data.Length);
                buffer[data.Length] = (byte)(checksum & 0xff);

                var cts = new CancellationTokenSource();
                // A new completion source per command is what the command status page completes.
                // It exists before the write, so a reply arriving right after the write finds it.
                _setTargetPoerTCS = new TaskCompletionSource<bool>();

                var responseTask = _setTargetPoerTCS.Task;
                using(_controlContext.WriteValue(buffer))
                {
                    // A result of 0 is taken as the response task finishing first; any other value
                    // is handled as a timeout.
                    var winner = await ThreadHelper.TimeoutAfter(responseTask, TimeSpan.FromSeconds(5), cancellationToken: cts.Token);
                    if (winner != 0) {
                        Log.Warning("FEC failed send control write timeout");
                        // Completing it with false marks it done, so the next SetTargetPowerAsync
                        // is not blocked by the one-at-a-time check.
                        _setTargetPoerTCS.TrySetResult(false);
                        return false;
                    }

                    // True only when the trainer's command status was Success.
                    return await responseTask;
                }
            }
            catch (Exception e) {
                Log.Error("FEC send command failed: " + e.Message, e);
                // As on timeout, this leaves no pending task that would block later commands.
                _setTargetPoerTCS?.TrySetResult(false);
                return false;
            }
        }
        
        public override async Task<bool> StartRecordingAsync()
        {

            return await base.StartRecordingAsync();
        }

        /// <summary>
        /// The RX characteristic receives control commands, and finding it builds the write context
        /// that SendControlCommandAsync needs. Nothing is kept for TX, whose notifications arrive
        /// through OnHandleValue.
        /// </summary>
        protected override void OnBluetoothCharacteristicDiscovered(IBluetoothCharacteristic characteristic)
        {
            base.OnBluetoothCharacteristicDiscovered(characteristic);

            switch (characteristic.Type) {
                case BluetoothCharacteristicType.FE_C_TX:
                    break;
                
                case BluetoothCharacteristicType.FE_C_RX:
                    _controlCharacteristic = characteristic;

                    //Setup write context
                    _controlContext = new BluetoothSynchronizedReadWriteContext(_controlCharacteristic, _contextCancelSource.Token);
                    break;
            }
        }

        /// <summary>
        /// Only TX notifications are parsed. Each carries one page, and the page number picks the
        /// parser; pages other than the three handled here are ignored.
        /// </summary>
        protected override void OnHandleValue(BluetoothCharacteristicType dataType, byte[] data)
        {
            if (IsDisposed || !Enabled) {
                return;
            }

            if (dataType == BluetoothCharacteristicType.FE_C_TX) {
                var message = FECProtocol.FECMessage.Parse(data);

                switch (message.Page) {
                    case (int)FECProtocol.Page.GeneralData:
                        {
                            var packet = FECProtocol.FECGeneralPacket.Parse(message.Data);

                            //Speed
                            var batch = CreateMeasurementBatch();
                            if (Settings.RecordSpeed) {
                                // Readings of 1 or less are still recorded while the last recorded
                                // value is non-zero. Once a 0 has been recorded, readings of 1 or
                                // less are dropped until one exceeds 1. For example, 5, 0.4, 0,
                                // 0.4, 2 records 5, 0.4, 0 and 2.
                                if ((packet.InstantaneousSpeed > 1 && !MathUtil.IsFloatZero(packet.InstantaneousSpeed)) || !MathUtil.IsFloatZero(_lastSpeed)) {
                                    this._lastSpeed = packet.InstantaneousSpeed;
                                    // Converts m/s to km/h, rounds to 2 decimals, then clamps to 0
                                    // to 200, so 10 m/s becomes 36 km/h.
                                    var kmh = (float)Math.Round(Common.Data.Units.MeasurementUnitConverter.Meter.PerSecondToKilometersPerHour(this._lastSpeed), 2);
                                    batch.Add(MeasurementType.Speed, MathUtil.Clamp(SPEED_MIN, kmh, SPEED_MAX));
                                }
                            }

                            if (!batch.IsEmpty) {
                                RaiseMeasurementReceived(batch);
                            }
                        }
                        break;

                    case (int)FECProtocol.Page.TrainerData:
                        {
                            var packet = FECProtocol.FECTrainerPacket.Parse(message.Data);
                            // User configuration takes priority for the alert text when both kinds
                            // of flag are set.
                            if (packet.PowerCalibrationRequired || packet.ResistanceCalibrationRequired || packet.UserConfigurationRequired) {
                                if (!_calibrationRequired) {
                                    _calibrationRequired = true;
                                    string msg = "Calibration requested. Please use the app provided by the trainer manufacturer to perform calibration if needed.";
                                    if (packet.UserConfigurationRequired)
                                    {
                                        msg = "User Configuration requested. Please use the app provided by the trainer manufacturer to perform user settings configuration. user weight, bike weight, wheel diameter. ";
                                    }

                                    // The alert task is not awaited, so parsing carries on while
                                    // it is shown.
                                    ThreadHelper.Forget(UIHelper.ShowAlertAsync("Trainer " + this.Device.DisplayName,
                                            msg,
                                            "OK", null, null, false));
                                }
                            }
                            else {
                                _calibrationRequired = false;
                            }

                            var batch = CreateMeasurementBatch();
                            if (Settings.RecordPower) {
                                // Same gating as speed, here clamped to 0 to 1000 W.
                                if ((packet.InstantaneousPower > 1 && !MathUtil.IsFloatZero(packet.InstantaneousPower)) || !MathUtil.IsFloatZero(_lastPower)) {
                                    _lastPower = packet.InstantaneousPower;
                                    batch.Add(MeasurementType.CyclingPower, MathUtil.Clamp(POWER_MIN, _lastPower, POWER_MAX));
                                }
                            }

                            if (Settings.RecordCadence) {
                                // Same gating again, here clamped to 0 to 2000.
                                if ((packet.InstantaneousCadence > 1 && !MathUtil.IsFloatZero(packet.InstantaneousCadence)) || !MathUtil.IsFloatZero(_lastCadence)) {
                                    _lastCadence = packet.InstantaneousCadence;
                                    batch.Add(MeasurementType.Cadence, MathUtil.Clamp(CADENCE_MIN, _lastCadence, CADENCE_MAX));
                                }
                            }
                            

                            // A batch left empty, because every reading was gated out or recording
                            // is off, is not raised.
                            if (!batch.IsEmpty) {
                                RaiseMeasurementReceived(batch);
                            }
                        }
                        break;

                    case (int)FECProtocol.Page.CommandStatus:
                        {
                            var packet = FECProtocol.FECCommandStatusPacket.Parse(message.Data);

                            // Only a status for the target power command completes the pending
                            // request. TrySetResult has no effect if the request already ended
                            // through timeout or error.
                            if (_setTargetPoerTCS != null && packet.LastReceived == (int)FECProtocol.ControlCommand.TargetPower) {
                                _setTargetPoerTCS.TrySetResult(packet.Status == FECProtocol.FECCommandStatus.Success);
                            }
                        }
                        break;
                }
            }

        }

        /// <summary>
        /// Last recorded values used by the gating in OnHandleValue. A 0 means nothing has been
        /// recorded yet, or a zero was recorded.
        /// </summary>
        float _lastPower = 0;
        float _lastCadence = 0;
        float _lastSpeed = 0;
    }
}
