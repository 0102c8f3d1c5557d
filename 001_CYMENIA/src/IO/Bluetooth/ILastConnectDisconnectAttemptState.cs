/*
 * Four settable flags recording whether recent connect and disconnect attempts and outcomes came
 * from the user.
 */
namespace CYMENIA.IO.Bluetooth
{
    public interface ILastConnectDisconnectAttemptState
    {
        bool LastConnectionAttemptWasByUser { get; set; }

        bool LastDisconnectionAttemptWasByUser { get; set; }

        bool LastConnectionWasByUser { get; set; }

        bool LastDisconnectionWasByUser { get; set; }
    }
}
