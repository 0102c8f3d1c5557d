/*
 * Mutable record of whether the latest connection and disconnection, and the latest attempts at
 * each, were started by the user. All four flags start false and callers set them freely.
 */
namespace CYMENIA.IO.Bluetooth;

public class LastConnectDisconnectAttemptState : ILastConnectDisconnectAttemptState
{
    public LastConnectDisconnectAttemptState()
    {
        LastConnectionWasByUser = false;
        LastConnectionAttemptWasByUser = false;
        LastDisconnectionWasByUser = false;
        LastDisconnectionAttemptWasByUser = false;
    }

    public bool LastConnectionAttemptWasByUser { get; set; }

    public bool LastDisconnectionAttemptWasByUser { get; set; }

    public bool LastConnectionWasByUser { get; set; }

    public bool LastDisconnectionWasByUser { get; set; }
}
