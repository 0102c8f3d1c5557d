using CYMENIA.Common;

namespace CYMENIA
{
    /// <summary>
    /// Provides the runtime deployment environment, which is always Production.
    /// </summary>
    public static class DeploymentEnvironmentProvider
    {
        /// <summary>
        /// Gets the current runtime deployment environment
        /// Note: this property is setup as a global static for convenience because
        /// there is no expected use case where a Test environment and Production environment are run in the
        /// same application.
        /// </summary>
        public static DeploymentEnvironment Current
        {
            // Fixed value: no configuration or build symbol can switch this to any other
            // environment.
            get { return DeploymentEnvironment.Production; }
        }
    }
}
