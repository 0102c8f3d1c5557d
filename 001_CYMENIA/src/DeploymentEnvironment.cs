/*
 * Names the development and production deployment targets.
 */
namespace CYMENIA
{
    public enum DeploymentEnvironment
    {
        Development,
        Production
    }
}
