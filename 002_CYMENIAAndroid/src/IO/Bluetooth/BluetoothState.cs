/*
 * Bluetooth availability, permission and power states; default(BluetoothState) is Unknown, the
 * first member.
 */
using Android.Content;
using Android.Provider;

namespace CYMENIA.Android.IO.Bluetooth
{
  public enum BluetoothState
  {
    Unknown,
    Unavailable,
    Unauthorized,
    UnauthorizedLocation,
    TurningOn,
    On,
    TurningOff,
    Off,
  }
}
