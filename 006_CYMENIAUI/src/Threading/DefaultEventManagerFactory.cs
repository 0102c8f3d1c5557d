/*
 * Each Create call returns a new, independent DefaultEventManager.
 */
namespace CYMENIA.UI.Threading
{
    public class DefaultEventManagerFactory : CYMENIA.Threading.IEventManagerFactory
    {
        public CYMENIA.Threading.IEventManager Create() => new DefaultEventManager();
    }
}
