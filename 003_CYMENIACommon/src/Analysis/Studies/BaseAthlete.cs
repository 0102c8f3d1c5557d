/*
 * Abstract base holding an athlete's fixed personal details, with derived properties that
 * normalise height to centimeters, weight to kilograms and birth date to an age.
 */
using System;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Util;

namespace CYMENIA.Common.Analysis.Studies
{
    /// <summary>
    /// Extend this class to define an athlete that can be included in an Analysis Study.
    /// </summary>
    public abstract class BaseAthlete
    {
        public BaseAthlete(string name, DateTimeOffset birthDate, AthleteSex sex, int height, HeightUnit heightUnits, float weight, WeightUnit weightUnits)
        {
            this.Name = name;
            this.BirthDate = birthDate;
            this.Sex = sex;
            this.Height = height;
            this.HeightUnit = heightUnits;
            // Weight and its unit are wrapped into a WeightValue, which supplies the kilogram
            // figure read by WeightKilograms, while height stays a raw number with its unit.
            this.Weight = new WeightValue(weight, weightUnits);
        }

        public string Name { get; }
        public DateTimeOffset BirthDate { get; }
        public AthleteSex Sex { get; } = AthleteSex.Female; //Default value not used
        public int Height { get; }
        public HeightUnit HeightUnit { get; }
        public WeightValue Weight { get; }

        public double HeightCentimeters
        {
            get
            {
                // Only inches are converted; for any other unit the number is returned unchanged,
                // e.g. a stored 178 stays 178.
                if (this.HeightUnit == HeightUnit.Inch)
                {
                    return MeasurementUnitConverter.Inch.ToCentimeters(this.Height);
                }

                return this.Height;
            }
        }

        public double WeightKilograms => this.Weight.AsKilograms;

        public int Age
        {
            get
            {
                // Recomputed from BirthDate on each read, so the value can change between calls.
                return DateTimeUtil.CalculateAge(this.BirthDate);
            }
        }
    }
}
