/*
 * Loads a device's settings by its identification and saves settings back.
 */
using System.Threading.Tasks;

namespace CYMENIA.Data.DataAccess
{
    public interface IDeviceSettingsDataAccessProvider
    {
        Task<DeviceSettingsData> LoadAsync(string deviceIdentification);
        Task SaveAsync(DeviceSettingsData data);
    }
}
