/*
 * Decodes FE-C data pages carried over a Bluetooth characteristic. FECMessage.Parse strips four
 * header bytes (sync, length, message id, channel) and keeps the payload, whose first byte is the
 * page number. The handler then hands that payload to the parser for its page: general data,
 * trainer data or command status. The enums define page numbers, equipment types, command status
 * codes, and the trainer state and target power values the parsers produce.
 */
using System;

namespace CYMENIA.IO.Devices.DeviceServices.FEC
{
    //https://www.thisisant.com/FileDownload/ANTFileID/2245
    internal static class FECProtocol
    {
        /// <summary>
        /// Page is the payload's first byte, or 0 for an empty payload. Data is the whole payload
        /// including that page byte, which is why the page parsers skip byte 0.
        /// </summary>
        public class FECMessage
        {
            public FECMessage(int page, byte[] data)
            {
                this.Page = page;
                this.Data = data;
            }

            public int Page { get; set; }
            public byte[] Data { get; set; }

            public static FECMessage Parse(byte[] bytes)
            {
                int offset = 0;

                var sync = bytes[offset]; offset += 1;
                var length = bytes[offset]; offset += 1;
                var messageId = bytes[offset]; offset += 1;
                var channel = bytes[offset]; offset += 1;

                // The length byte decides how many bytes are copied. If the length is larger than
                // the bytes that follow, Array.Copy throws.
                var data = new byte[length];
                Array.Copy(bytes, offset, data, 0, data.Length);

                var page = data.Length > 0 ? (int)data[0] : 0;

                return new FECMessage(page, data);
            }
        }


        /// <summary>
        /// Outcome of the last control command the trainer received. The handler matches
        /// LastReceived against the target power command id.
        /// </summary>
        public class FECCommandStatusPacket
        {
            public FECCommandStatusPacket(int lastReceived, FECCommandStatus status, byte[] data)
            {
                this.LastReceived = lastReceived;
                this.Status = status;
                this.Data = data;
            }

            public int LastReceived { get; }

            public FECCommandStatus Status { get; }
            public byte[] Data { get; }


            public static FECCommandStatusPacket Parse(byte[] bytes)
            {
                // Payload layout: byte 0 is the page number, byte 1 the last received command,
                // byte 2 a sequence number and byte 3 the status code.
                int offset = 0;

                offset += 1;

                //Last received
                var lastReceived = (int)bytes[offset]; offset += 1;

                var sequenceId = bytes[offset]; offset += 1;

                FECCommandStatus status = FECCommandStatus.UnInitialized;
                int statusValue = bytes[offset]; offset += 1;
                // Codes 0 to 4 map one-to-one onto the enum. Any other value becomes
                // UnInitialized, which the handler does not count as success.
                switch (statusValue) {
                    case 0x00: status = FECCommandStatus.Success; break;
                    case 0x01: status = FECCommandStatus.Fail; break;
                    case 0x02: status = FECCommandStatus.NotSupported; break;
                    case 0x03: status = FECCommandStatus.Rejected; break;
                    case 0x04: status = FECCommandStatus.Pending; break;
                    default: status = FECCommandStatus.UnInitialized; break;
                }

                //Reserved
                offset = 4;

                // Data is the rest of the payload from byte 4 on, so an 8-byte payload yields 4
                // bytes.
                var data = new byte[bytes.Length-4];
                Array.Copy(bytes, offset, data, 0, data.Length);

                return new FECCommandStatusPacket(lastReceived, status, data);
            }

        }

        /// <summary>
        /// Keeps the equipment type and instantaneous speed from a general data page.
        /// </summary>
        public class FECGeneralPacket
        {
            public FECGeneralPacket(EquipmentType equipmentType, float instantaneousSpeed)
            {
                this.EquipmentType = equipmentType;
                this.InstantaneousSpeed = instantaneousSpeed;
            }

            public float InstantaneousSpeed { get; }
            public EquipmentType EquipmentType { get; }

            public static FECGeneralPacket Parse(byte[] bytes)
            {
                int offset = 0;

                // Byte 0 is the page number. The equipment type follows, converted with None
                // passed as the fallback value.
                offset += 1;

                //Equipment Type
                var equipmentType = Common.Util.EnumUtil.Convert<EquipmentType>(bytes[offset], EquipmentType.None); offset += 1;

                //Technically the Elapsed Time should be incremented by 1 every 0.25
                //seconds because its rollover time is only 64 seconds.
                var ellapsedTime = (int)bytes[offset]; offset += 1;

                //Measured in meters
                var distanceTraveled = (int)bytes[offset]; offset += 1;

                // One value is reserved for the invalid condition, 0xFFFF. The base unit for speed is
                // defined to be 1/1000 m / sec.
                double insSpeed = 0;

                // The two speed bytes combine low byte first: 0x10 and 0x27 make 10000, which
                // becomes 10.0 m/s. The invalid value leaves speed at 0.
                var lb = bytes[offset]; offset += 1;
                var hb = (int)bytes[offset]; offset += 1;
                var insSpeedRaw = lb + (hb << 8);
                if (insSpeedRaw != 65535) {
                    insSpeed = 0.001 * insSpeedRaw;
                }

                //Heart Rate
                int HR = bytes[offset]; offset += 1; //heartrate

                // FE Capabilities And State Bitfield
                var fstate = bytes[offset] & 7; offset += 1; //state
                switch (fstate) {
                    case 0: break; //reserved
                    case 1: break; //asleep
                    case 2: break; //ready
                    case 3: break; //in use
                    case 4: break; //finished
                }

                return new FECGeneralPacket(equipmentType, (float)insSpeed);
            }
            
        }

        /// <summary>
        /// Trainer-specific page: cadence, instantaneous power, three requirement flags, the
        /// machine state and the target power status.
        /// </summary>
        public class FECTrainerPacket
        {
            public FECTrainerPacket(float instantaneousCadence, float instantaneousPower, 
                bool powerCalibrationRequired, bool resistanceCalibrationRequired, bool userConfigurationRequired,
                FEState feState, TargetPowerLimit targetPowerLimit)
            {
                this.InstantaneousCadence = instantaneousCadence;
                this.InstantaneousPower = instantaneousPower;
                this.PowerCalibrationRequired = powerCalibrationRequired;
                this.ResistanceCalibrationRequired = resistanceCalibrationRequired;
                this.UserConfigurationRequired = userConfigurationRequired;
                this.State = feState;
                this.TargetPowerLimit = targetPowerLimit;
            }

            
            public float InstantaneousCadence { get; }
            public float InstantaneousPower { get; }
            public bool PowerCalibrationRequired { get; }
            public bool ResistanceCalibrationRequired { get; }
            public bool UserConfigurationRequired { get; }

            public FEState State { get; }
            public TargetPowerLimit TargetPowerLimit { get; }

            public static FECTrainerPacket Parse(byte[] bytes)
            {
                int offset = 0;

                //Equipment Type
                offset += 1;
                
                //Technically the Elapsed Time should be incremented by 1 every 0.25
                //seconds because its rollover time is only 64 seconds.
                offset += 1;

                // A cadence byte of 255 is turned into 0, so reported cadence ranges from 0 to
                // 254.
                var cadence = (int)bytes[offset]; offset += 1;
                if (cadence == 255)
                    cadence = 0;

                var accPowerLsb = BitConverter.ToUInt16(bytes, offset); offset += 2;

                var instPowerLsb = (int)bytes[offset]; offset += 1;

                var instPowerMsb = (int)bytes[offset]; offset += 1;
                // Instantaneous power is 12 bits: the whole LSB byte plus the low nibble of the
                // next byte. LSB 0x2C with MSB 0x31 gives 0x12C, which is 300 W. The all-ones
                // value 0xFFF becomes 0.
                var ipower = instPowerLsb + ((instPowerMsb & 0x0F) << 8);
                if (ipower == 0xfff) {
                    ipower = 0;
                }

                // The high nibble of the same byte holds the requirement bits. In the 0x31 example
                // the nibble is 3, which sets both calibration flags.
                var flagStatus = (instPowerMsb >> 4) & 0xF;
                var powerCalibrationRequired = (flagStatus & 0x1) != 0;
                var resistanceCalibrationRequired = (flagStatus & 0x2) != 0;
                var userCalibrationRequired = (flagStatus & 0x4) != 0;

                // Byte 7 is read by absolute index, which is where offset points at this stage
                // anyway. The low three bits of its high nibble give the state, and its low three
                // bits give the target power status.
                var targetStatus = bytes[7] >> 4;
                FEState state = FEState.None;
                int sv = targetStatus & 0x7;
                // State values 5 to 7 match no case and leave None. Likewise, target status values
                // 4 to 7 leave None below.
                switch (sv) {
                    case 0: state = FEState.Reserved; break;
                    case 1: state = FEState.Asleep; break;
                    case 2: state = FEState.Ready; break;
                    case 3: state = FEState.InUse; break;
                    case 4: state = FEState.Finished; break;
                }

                TargetPowerLimit targetPowerLimit = TargetPowerLimit.None;
                int ptv = bytes[7] & 0x7;
                switch (ptv) {
                    case 0: targetPowerLimit = TargetPowerLimit.Operating_at_target_or_no_target_set; break;
                    case 1: targetPowerLimit = TargetPowerLimit.User_speed_too_low; break;
                    case 2: targetPowerLimit = TargetPowerLimit.User_speed_too_high; break;
                    case 3: targetPowerLimit = TargetPowerLimit.Limit_reached; break;
                }

                return new FECTrainerPacket(cadence, ipower, powerCalibrationRequired, resistanceCalibrationRequired, userCalibrationRequired, state, targetPowerLimit);
            }
            
        }

        /// <summary>
        /// Page numbers as they appear in the first payload byte. ControlCommand is also the page
        /// written in the target power command.
        /// </summary>
        public enum Page
        {
            GeneralData = 0x10,
            TrainerData = 0x19,
            ControlCommand = 0x31,
            CommandStatus = 0x47
        }

        /// <summary>
        /// TargetPower shares its value with the control command page. The handler compares it with
        /// LastReceived in command status pages.
        /// </summary>
        public enum ControlCommand
        {
            TargetPower = 0x31
        }


        /// <summary>
        /// UnInitialized lies outside the codes 0 to 4 and marks a status the parser does not
        /// recognise.
        /// </summary>
        public enum FECCommandStatus
        {
            Success = 0,
            Fail = 1,
            NotSupported = 2,
            Rejected = 3,
            Pending = 4,
            UnInitialized = 0xff
        }


        public enum EquipmentType
        {
            None = 0,
            General = 16,
            Treadmill = 19,
            Elliptical = 20,
            StationaryBike = 21,
            Rower = 22,
            Climber = 23,
            NordicSkier = 24,
            Trainer = 25,
        }

        /// <summary>
        /// None is what the parser leaves for state values it does not map.
        /// </summary>
        public enum FEState
        {
            None,
            Reserved,
            Asleep,
            Ready,
            InUse,
            Finished
        }

        public enum TargetPowerLimit
        {
            None,
            Operating_at_target_or_no_target_set,
            User_speed_too_low,
            User_speed_too_high,
            Limit_reached
        }

    }
}
