/*
 * Field-less event type, internal to its assembly; its type is the message.
 */
namespace CYMENIA.Cloud.Message
{
    internal class CloudStateChangedEvent
    {

        public CloudStateChangedEvent()
        {
        }
    }
}
