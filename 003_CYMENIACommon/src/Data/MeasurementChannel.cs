namespace CYMENIA.Common.Data
{
    /// <summary>
    /// Available measurement channels.
    ///
    /// Each channel specifies which measurement datastream should be graphed/integrated
    /// in the context of visualing the calculated measurements, e.g. a step test.
    /// </summary>
    public enum MeasurementChannel
    {
        /// <summary>
        /// Identifies how the data stream to be graphed should be ordered, e.g. power for a cycling protocol.
        /// </summary>
        Default = 0,
        /// <summary>
        /// Second measurement channel.
        /// </summary>
        Second  = 1,
        /// <summary>
        /// Third measurement channel.
        /// </summary>
        Third  = 2,
        /// <summary>
        /// Forth measurement channel.
        /// </summary>
        Forth  = 3,
        /// <summary>
        /// Fifth measurement channel.
        /// </summary>
        Fifth  = 4,
        /// <summary>
        /// Sixth measurement channel.
        /// </summary>
        Sixth  = 5,
        /// <summary>
        /// Seventh measurement channel.
        /// </summary>
        Seventh   = 6,
        /// <summary>
        /// Eighth measurement channel.
        /// </summary>
        Eighth = 7,
    }
}
