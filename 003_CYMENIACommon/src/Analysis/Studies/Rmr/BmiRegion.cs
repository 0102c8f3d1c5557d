namespace CYMENIA.Common.Analysis.Studies.Rmr
{
    /// <summary>
    /// One band of the body-mass-index scale, in kg/m². Min is inclusive and Max exclusive, except
    /// for the top band, which the scale closes at its own Max.
    /// </summary>
    public class BmiRegion
    {
        public BmiRegion(BmiRegionTypes regionType, double min, double max)
        {
            this.RegionType = regionType;
            this.Min = min;
            this.Max = max;
        }

        public BmiRegionTypes RegionType { get; }

        public double Min { get; }

        public double Max { get; }
    }
}
