using System.Threading.Tasks;
using CYMENIA.Data.Model;

namespace CYMENIA.Services
{
    /// <summary>
    /// Light is the zero value, so a default theme value means Light.
    /// </summary>
    public enum ThemeType
    {
        Light,

        Dark
    }
    public interface IEnvironmentService
    {
        Task<ThemeType> GetOperatingSystemThemeAsync();
        NetworkStatus GetNetworkStatus();
        /// <summary>
        /// App version, platform and device of this installation.
        /// </summary>
        SystemMeta GetSystemMeta();
    }
}
