/*
 * Weight unit stored in one byte: Kilogram is 0, Pound is 1.
 */
namespace CYMENIA.Common.Data.Units
{
    public enum WeightUnit : byte
    {
        Kilogram = 0,
        Pound = 1
    }
}
