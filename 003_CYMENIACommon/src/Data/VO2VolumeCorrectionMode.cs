/*
 * Volume correction mode stored in one byte: STPD is 0, BTPS is 1.
 */
namespace CYMENIA.Common.Data
{
    public enum VO2VolumeCorrectionMode : byte
    {
        STPD = 0,
        BTPS = 1
    }
}
