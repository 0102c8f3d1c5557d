/*
 * Height unit stored in one byte: Centimeter is 0, Inch is 1.
 */
namespace CYMENIA.Common.Data.Units
{
    public enum HeightUnit : byte
    {
        Centimeter = 0,
        Inch = 1
    }
}
