namespace CYMENIA
{
    public interface IAnalytics
    {
        /// <summary>
        /// Reports a viewed screen, by its name, to analytics.
        /// </summary>
        void SendScreenView(string viewName);
    }
}
