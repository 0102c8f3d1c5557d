/*
 * Supplies an IAnalytics implementation whose SendScreenView takes a view name and returns
 * nothing.
 */
namespace CYMENIA.Android.Analytics
{
    class AnalyticsImpl:IAnalytics
    {
        public AnalyticsImpl()
        {
            
        }

        public void SendScreenView(string viewName)
        {
        }
    }
}
