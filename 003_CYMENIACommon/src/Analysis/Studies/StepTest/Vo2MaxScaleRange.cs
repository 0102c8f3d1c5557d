/*
 * Classifies a VO2 max reading into a named fitness band for one sex and age, and converts a
 * reading into a 0–100 percentile. The constructor turns the age into one of six decade groups. It
 * then fixes the translated Title and the band's lower and upper bounds (Vo2Range) from per-sex
 * lookup tables. GetVo2Percentile first holds its input inside those bounds, then evaluates a
 * sixth-degree polynomial whose coefficients are picked by the same sex and age group. Any sex
 * value other than Male uses the female tables and coefficients throughout.
 */
using System;
using System.Collections.Generic;
using CYMENIA.Common.Data;
using CYMENIA.Common.Translation;

namespace CYMENIA.Common.Analysis.Studies.StepTest
{

    /// <summary>
    /// One instance describes a single band for one sex and age group. Its Title and Vo2Range are
    /// computed once, in the constructor, and are not refreshed afterwards.
    /// </summary>
    public class Vo2MaxScaleRange
    {
        /// <summary>
        /// Public and writable, but Title and Vo2Range are not recomputed when it changes. Only
        /// later calls to GetTitle and GetTranslatedTitle see a new value.
        /// </summary>
        public Vo2MaxScaleRangeType RangeType;
        /// <summary>
        /// Translated text fixed at construction. ToString uses its length to choose how many tabs
        /// to print.
        /// </summary>
        public readonly string Title;
        /// <summary>
        /// X holds the band's start (lower bound) and Y its end (upper bound), as built by
        /// GetVo2Range. In every table entry X is below Y, which the clamp in GetVo2Percentile
        /// relies on.
        /// </summary>
        public readonly PointValue Vo2Range;

        /// <summary>
        /// Count of AgeRanges members, six at present, which sets the upper limit of the age clamp.
        /// A new member raises that limit, so it also needs an entry in both dictionaries, or the
        /// lookup in GetVo2Range throws.
        /// </summary>
        private static readonly int ageRangeLength = Enum.GetValues(typeof(AgeRanges)).Length;
        /// <summary>
        /// Set once from the age in the constructor. It selects both the band bounds and the
        /// percentile coefficients.
        /// </summary>
        private readonly AgeRanges ageRange;
        /// <summary>
        /// Only AthleteSex.Male selects the male data; every other value selects the female data.
        /// </summary>
        private readonly AthleteSex sex;

        /// <summary>
        /// Any integer age is accepted, since the age is clamped into the six groups instead of
        /// being rejected.
        /// </summary>
        public Vo2MaxScaleRange(Vo2MaxScaleRangeType type, AthleteSex sex, int age)
        {
            RangeType = type;
            this.sex = sex;
            // The age is divided by ten and floored, shifted so that 20–29 maps to 0, then clamped
            // to 0..5. For example, 35 gives 3 − 2 = 1 (Thirties), 15 gives −1 and becomes 0
            // (Twenties), and 85 gives 6 and becomes 5 (Seventies).
            this.ageRange = (AgeRanges)Math.Min(Math.Max((int)Math.Floor((double)age / 10) - 2, 0), ageRangeLength - 1);
            // GetVo2Range reads sex and ageRange, so these two calls must stay after those fields
            // are assigned.
            Title = GetTitle();
            Vo2Range = GetVo2Range();
        }

        /// <summary>
        /// Produces a one-line label of the form "Title:&lt;tabs&gt;start - end".
        /// </summary>
        public override string ToString()
        {
            string tabs = "\t";
            // A title shorter than nine characters gets a second tab so the numbers line up in
            // tab-separated text. For example, a male twenties Good band prints its title, two
            // tabs, then "45.2 - 49.8". Because Title is translated, which case applies depends on
            // the translated length.
            if (Title.Length < 9) { tabs = "\t\t"; }
            // The bounds are rounded to one decimal for display only; Vo2Range keeps full
            // precision.
            return string.Format("{0}:{1}{2} - {3}", Title, tabs, Math.Round(Vo2Range.X, 1), Math.Round(Vo2Range.Y, 1));
        }

        /// <summary>
        /// Called once by the constructor to fill Title. A later call reflects the current
        /// RangeType instead of the stored Title.
        /// </summary>
        public string GetTitle()
        {
            return new TranslatedText(GetTranslatedTitle()).ToString();
        }

        public TranslationID GetTranslatedTitle()
        {
            // Each of the six band types maps to its own title ID. Any RangeType value not listed
            // falls to the None title.
            switch (RangeType)
            {
                case Vo2MaxScaleRangeType.VeryPoor:
                    return TranslationID.Report_StepTest_VO2Scale_VeryPoor_Title;
                case Vo2MaxScaleRangeType.Poor:
                    return TranslationID.Report_StepTest_VO2Scale_Poor_Title;
                case Vo2MaxScaleRangeType.Fair:
                    return TranslationID.Report_StepTest_VO2Scale_Fair_Title;
                case Vo2MaxScaleRangeType.Good:
                    return TranslationID.Report_StepTest_VO2Scale_Good_Title;
                case Vo2MaxScaleRangeType.Excellent:
                    return TranslationID.Report_StepTest_VO2Scale_Excellent_Title;
                case Vo2MaxScaleRangeType.Superior:
                    return TranslationID.Report_StepTest_VO2Scale_Superior_Title;
                default:
                    return TranslationID.Report_StepTest_VO2Scale_None_Title;
            }
        }

        /// <summary>
        /// Holds the start and end bounds of the six bands for one sex and age group. In every
        /// table entry each band's End equals the Start of the next higher band. The bands are
        /// therefore contiguous and descend from Superior to VeryPoor. A shared boundary, such as
        /// 49.8 for male twenties, lies inside both Excellent (49.8–54.75) and Good (45.2–49.8).
        /// </summary>
        private class Vo2RangeValues
        {
            /// <summary>
            /// The highest value in every entry; VeryPoorStart is the lowest.
            /// </summary>
            public double SuperiorEnd;
            public double SuperiorStart;
            public double ExcellentEnd;
            public double ExcellentStart;
            public double GoodEnd;
            public double GoodStart;
            public double FairEnd;
            public double FairStart;
            public double PoorEnd;
            public double PoorStart;
            public double VeryPoorEnd;
            public double VeryPoorStart;
        }

        /// <summary>
        /// Members are cast from the clamped decade index in the constructor, so their order must
        /// stay Twenties through Seventies at positions 0 to 5.
        /// </summary>
        private enum AgeRanges
        {
            /// <summary>
            /// Because of the clamp, this also covers every age below 30, including zero and
            /// negative ages.
            /// </summary>
            Twenties,
            Thirties,
            Forties,
            Fifties,
            Sixties,
            /// <summary>
            /// Because of the clamp, this also covers every age of 70 and above.
            /// </summary>
            Seventies

        }
        /// <summary>
        /// Has one entry for each AgeRanges member. The indexer in GetVo2Range throws
        /// KeyNotFoundException for any group left out here.
        /// </summary>
        private static readonly Dictionary<AgeRanges, Vo2RangeValues> Vo2RangeMaleValuesDictionary = new Dictionary<AgeRanges, Vo2RangeValues>()
        {
            { AgeRanges.Twenties, new Vo2RangeValues()
                {
                    SuperiorEnd = 60.5,
                    SuperiorStart = 54.75,
                    ExcellentEnd = 54.75,
                    ExcellentStart = 49.8,
                    GoodEnd = 49.8,
                    GoodStart = 45.2,
                    FairEnd = 45.2,
                    FairStart = 41.35,
                    PoorEnd = 41.35,
                    PoorStart = 37.35,
                    VeryPoorEnd = 37.35,
                    VeryPoorStart = 26.5
                }
            },
            { AgeRanges.Thirties, new Vo2RangeValues()
                {
                    SuperiorEnd = 58.3,
                    SuperiorStart = 52.9,
                    ExcellentEnd = 52.9,
                    ExcellentStart = 47.65,
                    GoodEnd = 47.65,
                    GoodStart = 44,
                    FairEnd = 44,
                    FairStart = 40.1,
                    PoorEnd = 40.1,
                    PoorStart = 35.95,
                    VeryPoorEnd = 35.95,
                    VeryPoorStart = 26.5
                }
            },
            { AgeRanges.Forties, new Vo2RangeValues()
                {
                    SuperiorEnd = 56.1,
                    SuperiorStart = 51.05,
                    ExcellentEnd = 51.05,
                    ExcellentStart = 45.65,
                    GoodEnd = 45.65,
                    GoodStart = 41.7,
                    FairEnd = 41.7,
                    FairStart = 38,
                    PoorEnd = 38,
                    PoorStart = 34.3,
                    VeryPoorEnd = 34.3,
                    VeryPoorStart = 25.1
                }
            },
            { AgeRanges.Fifties, new Vo2RangeValues()
                {
                    SuperiorEnd = 54,
                    SuperiorStart = 47.9,
                    ExcellentEnd = 47.9,
                    ExcellentStart = 42.55,
                    GoodEnd = 42.55,
                    GoodStart = 38.55,
                    FairEnd = 38.55,
                    FairStart = 35.15,
                    PoorEnd = 35.15,
                    PoorStart = 31.45,
                    VeryPoorEnd = 31.45,
                    VeryPoorStart = 22.8
                }
            },
            { AgeRanges.Sixties, new Vo2RangeValues()
                {
                    SuperiorEnd = 51.1,
                    SuperiorStart = 44.2,
                    ExcellentEnd = 44.2,
                    ExcellentStart = 38.95,
                    GoodEnd = 38.95,
                    GoodStart = 35.25,
                    FairEnd = 35.25,
                    FairStart = 31.95,
                    PoorEnd = 31.95,
                    PoorStart = 28,
                    VeryPoorEnd = 28,
                    VeryPoorStart = 19.7
                }
            },
            { AgeRanges.Seventies, new Vo2RangeValues()
                {
                    SuperiorEnd = 49.6,
                    SuperiorStart = 41.7,
                    ExcellentEnd = 41.7,
                    ExcellentStart = 35.95,
                    GoodEnd = 35.95,
                    GoodStart = 32,
                    FairEnd = 32,
                    FairStart = 28.9,
                    PoorEnd = 28.9,
                    PoorStart = 25.15,
                    VeryPoorEnd = 25.15,
                    VeryPoorStart = 18.2
                }
            },
        };
        /// <summary>
        /// Same layout and coverage as the male table. It is read whenever sex is anything other
        /// than Male.
        /// </summary>
        private static readonly Dictionary<AgeRanges, Vo2RangeValues> Vo2RangeFemaleValuesDictionary = new Dictionary<AgeRanges, Vo2RangeValues>()
        {
            { AgeRanges.Twenties, new Vo2RangeValues()
                {
                    SuperiorEnd = 54.5,
                    SuperiorStart = 48.2,
                    ExcellentEnd = 48.2,
                    ExcellentStart = 43.15,
                    GoodEnd = 43.15,
                    GoodStart = 39,
                    FairEnd = 39,
                    FairStart = 35.65,
                    PoorEnd = 35.65,
                    PoorStart = 31.6,
                    VeryPoorEnd = 31.6,
                    VeryPoorStart = 23.7
                }
            },
            { AgeRanges.Thirties, new Vo2RangeValues()
                {
                    SuperiorEnd = 52,
                    SuperiorStart = 46.35,
                    ExcellentEnd = 46.35,
                    ExcellentStart = 41.7,
                    GoodEnd = 41.7,
                    GoodStart = 37.3,
                    FairEnd = 37.3,
                    FairStart = 34,
                    PoorEnd = 34,
                    PoorStart = 30.15,
                    VeryPoorEnd = 30.15,
                    VeryPoorStart = 22.9
                }
            },
            { AgeRanges.Forties, new Vo2RangeValues()
                {
                    SuperiorEnd = 51.1,
                    SuperiorStart = 44.2,
                    ExcellentEnd = 44.2,
                    ExcellentStart = 39.1,
                    GoodEnd = 39.1,
                    GoodStart = 35.55,
                    FairEnd = 35.55,
                    FairStart = 32.55,
                    PoorEnd = 32.55,
                    PoorStart = 28.8,
                    VeryPoorEnd = 28.8,
                    VeryPoorStart = 22.2
                }
            },
            { AgeRanges.Fifties, new Vo2RangeValues()
                {
                    SuperiorEnd = 46.1,
                    SuperiorStart = 39.9,
                    ExcellentEnd = 39.9,
                    ExcellentStart = 35.95,
                    GoodEnd = 35.95,
                    GoodStart = 32.45,
                    FairEnd = 32.45,
                    FairStart = 29.65,
                    PoorEnd = 29.65,
                    PoorStart = 26.3,
                    VeryPoorEnd = 26.3,
                    VeryPoorStart = 20.1
                }
            },
            { AgeRanges.Sixties, new Vo2RangeValues()
                {
                    SuperiorEnd = 42.4,
                    SuperiorStart = 36.85,
                    ExcellentEnd = 36.85,
                    ExcellentStart = 32.5,
                    GoodEnd = 32.5,
                    GoodStart = 29.55,
                    FairEnd = 29.55,
                    FairStart = 26.95,
                    PoorEnd = 26.95,
                    PoorStart = 24.25,
                    VeryPoorEnd = 24.25,
                    VeryPoorStart = 19.5
                }
            },
            { AgeRanges.Seventies, new Vo2RangeValues()
                {
                    SuperiorEnd = 42.4,
                    SuperiorStart = 34.85,
                    ExcellentEnd = 34.85,
                    ExcellentStart = 30.2,
                    GoodEnd = 30.2,
                    GoodStart = 28.05,
                    FairEnd = 28.05,
                    FairStart = 25.6,
                    PoorEnd = 25.6,
                    PoorStart = 22.85,
                    VeryPoorEnd = 22.85,
                    VeryPoorStart = 16.8
                }
            },
        };

        /// <summary>
        /// Returns (start, end) of this instance's band from the table for its sex and age group.
        /// </summary>
        private PointValue GetVo2Range()
        {
            // For example, a male of age 25 selects the Twenties entry, and a RangeType of Good
            // then yields (45.2, 49.8).
            var vo2RangeValues = sex == AthleteSex.Male ? Vo2RangeMaleValuesDictionary[ageRange] : Vo2RangeFemaleValuesDictionary[ageRange];
            switch (RangeType)
            {
                case Vo2MaxScaleRangeType.VeryPoor:
                    return new PointValue(vo2RangeValues.VeryPoorStart, vo2RangeValues.VeryPoorEnd);
                case Vo2MaxScaleRangeType.Excellent:
                    return new PointValue(vo2RangeValues.ExcellentStart, vo2RangeValues.ExcellentEnd);
                case Vo2MaxScaleRangeType.Good:
                    return new PointValue(vo2RangeValues.GoodStart, vo2RangeValues.GoodEnd);
                case Vo2MaxScaleRangeType.Fair:
                    return new PointValue(vo2RangeValues.FairStart, vo2RangeValues.FairEnd);
                case Vo2MaxScaleRangeType.Poor:
                    return new PointValue(vo2RangeValues.PoorStart, vo2RangeValues.PoorEnd);
                // Superior has no case of its own. It and every RangeType not listed above land
                // here and get the Superior bounds.
                default:
                    return new PointValue(vo2RangeValues.SuperiorStart, vo2RangeValues.SuperiorEnd);
            }
        }
        /// <summary>
        /// percentile conversion for male and female.
        /// https://www.ncbi.nlm.nih.gov/pmc/articles/PMC2119216/
        /// </summary>
        /// <param name="vo2Max"></param>
        /// <returns></returns>
        public double GetVo2Percentile(double vo2Max)
        {
            // The input is first held inside this band, so a reading outside it gets the
            // percentile of the nearest bound. For the male twenties Good band (45.2–49.8), an
            // input of 60 becomes 49.8 and 40 becomes 45.2.
            vo2Max = Math.Min(Math.Max(Vo2Range.X, vo2Max), Vo2Range.Y);
            double vo2Max1 = vo2Max;
            // The powers up to the sixth are computed once for the polynomial in the return
            // statement.
            double vo2Max2 = Math.Pow(vo2Max, 2);
            double vo2Max3 = Math.Pow(vo2Max, 3);
            double vo2Max4 = Math.Pow(vo2Max, 4);
            double vo2Max5 = Math.Pow(vo2Max, 5);
            double vo2Max6 = Math.Pow(vo2Max, 6);
            // These are the coefficients of c6*v^6 + c5*v^5 + … + c1*v + c0. The branches below
            // assign all seven on every path, which the definite-assignment check needs.
            double c6, c5, c4, c3, c2, c1, c0;

            // This uses the same Male test as GetVo2Range, so the bounds and the coefficients
            // always come from the same sex.
            if (sex == AthleteSex.Male)
            {
                // Each case copies one group of seven constants, chosen by the age group computed
                // in the constructor.
                switch (ageRange)
                {
                    case AgeRanges.Twenties:
                        c6 = MaleTwentiesC6;
                        c5 = MaleTwentiesC5;
                        c4 = MaleTwentiesC4;
                        c3 = MaleTwentiesC3;
                        c2 = MaleTwentiesC2;
                        c1 = MaleTwentiesC1;
                        c0 = MaleTwentiesC0;
                        break;
                    case AgeRanges.Thirties:
                        c6 = MaleThirtiesC6;
                        c5 = MaleThirtiesC5;
                        c4 = MaleThirtiesC4;
                        c3 = MaleThirtiesC3;
                        c2 = MaleThirtiesC2;
                        c1 = MaleThirtiesC1;
                        c0 = MaleThirtiesC0;
                        break;
                    case AgeRanges.Forties:
                        c6 = MaleFortiesC6;
                        c5 = MaleFortiesC5;
                        c4 = MaleFortiesC4;
                        c3 = MaleFortiesC3;
                        c2 = MaleFortiesC2;
                        c1 = MaleFortiesC1;
                        c0 = MaleFortiesC0;
                        break;
                    case AgeRanges.Fifties:
                        c6 = MaleFiftiesC6;
                        c5 = MaleFiftiesC5;
                        c4 = MaleFiftiesC4;
                        c3 = MaleFiftiesC3;
                        c2 = MaleFiftiesC2;
                        c1 = MaleFiftiesC1;
                        c0 = MaleFiftiesC0;
                        break;
                    case AgeRanges.Sixties:
                        c6 = MaleSixtiesC6;
                        c5 = MaleSixtiesC5;
                        c4 = MaleSixtiesC4;
                        c3 = MaleSixtiesC3;
                        c2 = MaleSixtiesC2;
                        c1 = MaleSixtiesC1;
                        c0 = MaleSixtiesC0;
                        break;
                    // ageRange is clamped to 0..5 in the constructor, so only Seventies reaches
                    // this default.
                    default:
                        c6 = MaleSeventiesC6;
                        c5 = MaleSeventiesC5;
                        c4 = MaleSeventiesC4;
                        c3 = MaleSeventiesC3;
                        c2 = MaleSeventiesC2;
                        c1 = MaleSeventiesC1;
                        c0 = MaleSeventiesC0;
                        break;
                }
            }
            else
            {
                // female
                switch (ageRange)
                {
                    // The female cases mirror the male ones, age group for age group.
                    case AgeRanges.Twenties:
                        c6 = FemaleTwentiesC6;
                        c5 = FemaleTwentiesC5;
                        c4 = FemaleTwentiesC4;
                        c3 = FemaleTwentiesC3;
                        c2 = FemaleTwentiesC2;
                        c1 = FemaleTwentiesC1;
                        c0 = FemaleTwentiesC0;
                        break;
                    case AgeRanges.Thirties:
                        c6 = FemaleThirtiesC6;
                        c5 = FemaleThirtiesC5;
                        c4 = FemaleThirtiesC4;
                        c3 = FemaleThirtiesC3;
                        c2 = FemaleThirtiesC2;
                        c1 = FemaleThirtiesC1;
                        c0 = FemaleThirtiesC0;
                        break;
                    case AgeRanges.Forties:
                        c6 = FemaleFortiesC6;
                        c5 = FemaleFortiesC5;
                        c4 = FemaleFortiesC4;
                        c3 = FemaleFortiesC3;
                        c2 = FemaleFortiesC2;
                        c1 = FemaleFortiesC1;
                        c0 = FemaleFortiesC0;
                        break;
                    case AgeRanges.Fifties:
                        c6 = FemaleFiftiesC6;
                        c5 = FemaleFiftiesC5;
                        c4 = FemaleFiftiesC4;
                        c3 = FemaleFiftiesC3;
                        c2 = FemaleFiftiesC2;
                        c1 = FemaleFiftiesC1;
                        c0 = FemaleFiftiesC0;
                        break;
                    case AgeRanges.Sixties:
                        c6 = FemaleSixtiesC6;
                        c5 = FemaleSixtiesC5;
                        c4 = FemaleSixtiesC4;
                        c3 = FemaleSixtiesC3;
                        c2 = FemaleSixtiesC2;
                        c1 = FemaleSixtiesC1;
                        c0 = FemaleSixtiesC0;
                        break;
                    // As in the male branch, only Seventies reaches this default.
                    default:
                        c6 = FemaleSeventiesC6;
                        c5 = FemaleSeventiesC5;
                        c4 = FemaleSeventiesC4;
                        c3 = FemaleSeventiesC3;
                        c2 = FemaleSeventiesC2;
                        c1 = FemaleSeventiesC1;
                        c0 = FemaleSeventiesC0;
                        break;
                }
            }

            // The polynomial value is clamped to 0..100. Its terms are large and opposite in sign
            // before they cancel. For the male twenties group at 50, c1*v alone is about 1735.3 ×
            // 50 ≈ 86,765 and c0 is about −11,822. The coefficients must therefore keep all their
            // digits.
            return Math.Min(Math.Max(c6 * vo2Max6 + c5 * vo2Max5 + c4 * vo2Max4 + c3 * vo2Max3 + c2 * vo2Max2 + c1 * vo2Max1 + c0, 0), 100);
        }
        //equations here https://www.ncbi.nlm.nih.gov/pmc/articles/PMC2119216/
        private const double MaleTwentiesC6 = -0.000001814851;
        /// <summary>
        /// Each group of seven constants is one polynomial. The suffix gives the power of vo2Max
        /// that each constant multiplies, from C6 down to the constant C0.
        /// </summary>
        private const double MaleTwentiesC5 = 0.000494089684012;
        private const double MaleTwentiesC4 = -0.0551765074565;
        private const double MaleTwentiesC3 = 3.224532187491;
        private const double MaleTwentiesC2 = -103.649778168768;
        private const double MaleTwentiesC1 = 1735.31699158873;
        private const double MaleTwentiesC0 = -11822.190331873;
        private const double MaleThirtiesC6 = -0.000000203207242539;
        private const double MaleThirtiesC5 = 0.0000739712841427;
        private const double MaleThirtiesC4 = -0.0100918742569;
        private const double MaleThirtiesC3 = 0.676045015152;
        private const double MaleThirtiesC2 = -23.684339639815;
        private const double MaleThirtiesC1 = 416.645695950275;
        private const double MaleThirtiesC0 = -2908.18031887945;
        private const double MaleFortiesC6 = -0.000001854476416;
        private const double MaleFortiesC5 = 0.00047917839418;
        private const double MaleFortiesC4 = -0.050627490685;
        private const double MaleFortiesC3 = 2.7882273447354;
        private const double MaleFortiesC2 = -84.085383815911;
        private const double MaleFortiesC1 = 1315.69514662257;
        private const double MaleFortiesC0 = -8354.61621199358;
        private const double MaleFiftiesC6 = -0.000001934605671;
        private const double MaleFiftiesC5 = 0.000470502114577;
        private const double MaleFiftiesC4 = -0.0466411451447;
        private const double MaleFiftiesC3 = 2.40044561172;
        private const double MaleFiftiesC2 = -67.330020673159;
        private const double MaleFiftiesC1 = 975.780976661772;
        private const double MaleFiftiesC0 = -5720.03954081034;
        private const double MaleSixtiesC6 = -0.000000850597784011;
        private const double MaleSixtiesC5 = 0.000212959355816;
        private const double MaleSixtiesC4 = -0.0211800717406;
        private const double MaleSixtiesC3 = 1.065932406556;
        private const double MaleSixtiesC2 = -28.498450153888;
        private const double MaleSixtiesC1 = 386.117641960673;
        private const double MaleSixtiesC0 = -2087.19566640852;
        private const double MaleSeventiesC6 = -0.000003148271061;
        private const double MaleSeventiesC5 = 0.000662780363081;
        private const double MaleSeventiesC4 = -0.056471166765;
        private const double MaleSeventiesC3 = 2.479036341422;
        private const double MaleSeventiesC2 = -58.852783695345;
        private const double MaleSeventiesC1 = 717.974651336705;
        private const double MaleSeventiesC0 = -3530.02814427072;
        /// <summary>
        /// The female groups follow, in the same age order and with the same suffix scheme as the
        /// male ones.
        /// </summary>
        private const double FemaleTwentiesC6 = -0.000000631240874152;
        private const double FemaleTwentiesC5 = 0.000164659006956;
        private const double FemaleTwentiesC4 = -0.017289879181;
        private const double FemaleTwentiesC3 = 0.927888457432;
        private const double FemaleTwentiesC2 = -26.638029052346;
        private const double FemaleTwentiesC1 = 388.852293070446;
        private const double FemaleTwentiesC0 = -2269.04801592118;
        private const double FemaleThirtiesC6 = -0.000003178876486;
        private const double FemaleThirtiesC5 = 0.000732180781774;
        private const double FemaleThirtiesC4 = -0.0690129585862;
        private const double FemaleThirtiesC3 = 3.394482689109;
        private const double FemaleThirtiesC2 = -91.551330656677;
        private const double FemaleThirtiesC1 = 1283.69278140424;
        private const double FemaleThirtiesC0 = -7323.12941529014;
        private const double FemaleFortiesC6 = -0.00000101642;
        private const double FemaleFortiesC5 = 0.000260679567681;
        private const double FemaleFortiesC4 = -0.026562202332;
        private const double FemaleFortiesC3 = 1.373388965813;
        private const double FemaleFortiesC2 = -37.926040586956;
        private const double FemaleFortiesC1 = 533.753031960229;
        private const double FemaleFortiesC0 = -3015.49782849066;
        private const double FemaleFiftiesC6 = -0.00000502021843;
        private const double FemaleFiftiesC5 = 0.00105998554532;
        private const double FemaleFiftiesC4 = -0.0911114093687;
        private const double FemaleFiftiesC3 = 4.062494715972;
        private const double FemaleFiftiesC2 = -98.714493866567;
        private const double FemaleFiftiesC1 = 1240.41864277975;
        private const double FemaleFiftiesC0 = -6314.77272131028;
        private const double FemaleSixtiesC6 = 0.00000502592549624;
        private const double FemaleSixtiesC5 = -0.000866439880019;
        private const double FemaleSixtiesC4 = 0.0623127395162;
        private const double FemaleSixtiesC3 = -2.422937397991;
        private const double FemaleSixtiesC2 = 54.25674920686;
        private const double FemaleSixtiesC1 = -659.67450006291;
        private const double FemaleSixtiesC0 = 3356.05680806834;
        /// <summary>
        /// This last group is used by the default branch of the female switch, which only the
        /// Seventies age group reaches.
        /// </summary>
        private const double FemaleSeventiesC6 = 0.000000582736777944;
        private const double FemaleSeventiesC5 = 0.0000732652586250;
        private const double FemaleSeventiesC4 = -0.0171196315094;
        private const double FemaleSeventiesC3 = 1.028826511543;
        private const double FemaleSeventiesC2 = -27.439152709352;
        private const double FemaleSeventiesC1 = 343.358055399437;
        private const double FemaleSeventiesC0 = -1648.74895162351;
    }
}
