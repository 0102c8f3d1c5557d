using System.Threading.Tasks;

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
    }
}
