/*
 * PeldeTix device versions with implicit values from Unknown = 0, so inserting a member renumbers
 * every later one.
 */
namespace CYMENIA.Common.Data
{
    public enum PeldeTixDeviceVersion
    {
        Unknown,
        BetaV2,
        V1_0,
        V1_2,
        V1_3,
        V1_4,
        V1_5,
        V1_6,
        V1_6_1,
        V1_6_2,
        V2_0
    }
}
