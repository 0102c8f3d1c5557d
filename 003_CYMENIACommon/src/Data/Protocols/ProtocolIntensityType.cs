/*
 * Whether protocol intensity is expressed as wattage (0) or speed (1).
 */
namespace CYMENIA.Common.Data.Protocols {
    public enum ProtocolIntensityType {
        Wattage = 0,
        Speed = 1
    }
}
