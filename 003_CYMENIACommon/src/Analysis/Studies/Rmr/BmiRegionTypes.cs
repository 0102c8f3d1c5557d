/*
 * Orders BMI categories by increasing weight, from Underweight (0) to MorbidlyObese (4).
 */
namespace CYMENIA.Common.Analysis.Studies.Rmr
{
    public enum BmiRegionTypes
    {
        Underweight,
        HealthyWeight,
        Overweight,
        Obese,
        MorbidlyObese
    }
}
