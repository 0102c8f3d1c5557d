using System;
using System.Collections.Generic;

namespace CYMENIA.Common.Analysis.Studies.Rmr
{
    /// <summary>
    /// The body-mass-index scale drawn on the RMR report: the WHO adult bands from underweight to
    /// morbidly obese, laid out between Min and Max, with the athlete's BMI as the indicator.
    /// </summary>
    public class BmiScale
    {
        // WHO adult cut-offs in kg/m²: below 18.5 underweight, 18.5 to 25 healthy, 25 to 30
        // overweight, 30 to 40 obese, 40 and above morbidly obese.
        private const double UnderweightMax = 18.5;
        private const double HealthyWeightMax = 25.0;
        private const double OverweightMax = 30.0;
        private const double ObeseMax = 40.0;

        public BmiScale(double bmi)
        {
            this.Min = 15.0;
            this.Max = 45.0;

            // Regions follow BmiRegionTypes order, lowest band first, and together cover Min to Max
            // without gaps.
            this.Regions = new List<BmiRegion>
            {
                new BmiRegion(BmiRegionTypes.Underweight, this.Min, UnderweightMax),
                new BmiRegion(BmiRegionTypes.HealthyWeight, UnderweightMax, HealthyWeightMax),
                new BmiRegion(BmiRegionTypes.Overweight, HealthyWeightMax, OverweightMax),
                new BmiRegion(BmiRegionTypes.Obese, OverweightMax, ObeseMax),
                new BmiRegion(BmiRegionTypes.MorbidlyObese, ObeseMax, this.Max),
            };

            // A BMI outside the scale is pinned to its nearest end, so the indicator stays on the
            // bar; for example 52 is drawn at 45.
            this.ScaleValue = Math.Min(Math.Max(bmi, this.Min), this.Max);
        }

        public double Min { get; }

        public double Max { get; }

        /// <summary>
        /// Where the indicator sits: the BMI clamped to Min..Max.
        /// </summary>
        public double ScaleValue { get; }

        public List<BmiRegion> Regions { get; }
    }
}
