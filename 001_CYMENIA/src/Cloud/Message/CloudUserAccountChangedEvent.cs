/*
 * Public event with no fields or data; receiving this type is the whole message.
 */
namespace CYMENIA.Cloud.Message
{
    public class CloudUserAccountChangedEvent
    {
        public CloudUserAccountChangedEvent()
        {
        }
    }
}
