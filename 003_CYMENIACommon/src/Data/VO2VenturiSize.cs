/*
 * Venturi sizes from Small (0) to ExtraLarge (3), plus Resting (4).
 */
namespace CYMENIA.Common.Data {
    public enum VO2VenturiSize {
        Small = 0,
        Medium = 1,
        Large = 2,
        ExtraLarge = 3,
        Resting = 4
    }
}
