/*
 * Display name for a device type: one fixed string, otherwise the enum member's name.
 */
namespace CYMENIA.Common.Data.TypeExtensions;

public static class DeviceTypeNames
{
    public static string DisplayName(this DeviceType type)
    {
        switch (type)
        {
            case DeviceType.Sportamon:
                return "TrainRed";
        }

        return type.ToString();
    }
}
