using System;

namespace CYMENIA.IO.Devices
{
    /// <summary>
    /// Class containing values that represent an error in a Device.
    /// </summary>
    public class DeviceError
    {
        /// <summary>
        /// Gets or sets the name of the Device to which this Error applies.
        /// </summary>
        public string DeviceName { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="DateTime"/> at which this Error occurred.
        /// </summary>
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="TimeSpan"/> relative to the Test Session from
        /// which this Error was derived, at which time this Error is believed to
        /// have occurred.
        /// </summary>
        public TimeSpan Time { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="int"/> value that describes this Error.
        /// </summary>
        public int ErrorCode { get; set; }

        /// <summary>
        /// Gets or sets the number of consecutive occasions that this Error has
        /// been reported by the given Device.
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceError"/> class.
        /// </summary>
        public DeviceError() : this(0, "", DateTime.UtcNow, TimeSpan.Zero, 1)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceError"/> class with
        /// the given <see cref="ErrorCode"/> value.
        /// </summary>
        /// <param name="errorCode">Error code.</param>
        public DeviceError(int errorCode) : this(errorCode, "", DateTime.UtcNow, TimeSpan.Zero, 1)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceError"/> class.
        /// </summary>
        /// <param name="errorCode">Error code.</param>
        /// <param name="name">Device name.</param>
        /// <param name="timeStamp">Time stamp at which this <see cref="DeviceError"/>
        /// instance was created.</param>
        /// <param name="time">Time of this <see cref="DeviceError"/> instance, relative
        /// to the start of the workout.</param>
        /// <param name="count">Count.</param>
        public DeviceError(int errorCode, string name, DateTime timeStamp, TimeSpan time, int count)
        {
            // Values are stored as given without validation, so a null name or a zero or negative
            // count is kept unchanged.
            DeviceName = name;

            TimeStamp = timeStamp;

            Time = time;

            ErrorCode = errorCode;

            // The shorter constructors pass 1, so a newly reported error counts as one occurrence.
            Count = count;
        }

        /// <summary>
        /// Gets whether or not this error is a calibration error, fatal error or whether
        /// it is of some other nature.
        /// </summary>
        public DeviceErrorLevel ErrorLevel
        {
            get
            {
                // Thresholds are checked in ascending order, so each band is half-open: below 50
                // is Fatal, 50 to 99 is Warning, 100 to 119 is Calibrating. Negative codes,
                // including the default code 0, fall into Fatal.
                if (ErrorCode < 50) return DeviceErrorLevel.Fatal;

                if (ErrorCode < 100) return DeviceErrorLevel.Warning;

                if (ErrorCode < 120) return DeviceErrorLevel.Calibrating;

                // Any code of 120 or above is Diagnositic, with no upper bound. Reordering the
                // checks above would change which band a code lands in.
                return DeviceErrorLevel.Diagnositic;
            }
        }

        /// <summary>
        /// Creates a copy of this <see cref="DeviceError"/> instance.
        /// </summary>
        /// <returns>The copy.</returns>
        public DeviceError CreateCopy()
        {
            // DeviceName is a string, so the copy shares it but cannot alter it; every other field
            // is a value type, so later changes to either instance do not affect the other.
            return new DeviceError(ErrorCode, DeviceName, TimeStamp, Time, Count);
        }
    }
}
