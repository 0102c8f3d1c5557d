/*
 * Mask sizes from Petite (0) to Large (4), plus CalibratorAdapter (5).
 */
namespace CYMENIA.Common.Data {
    public enum VO2MaskSize {
        Petite = 0,
        XSmall = 1,
        Small = 2,
        Medium = 3,
        Large = 4,
        CalibratorAdapter = 5
    }
}
