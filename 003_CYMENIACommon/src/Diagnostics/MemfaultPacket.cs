/*
 * Holds one base64 diagnostic chunk with its packet number and device serial number.
 */
using System;

namespace CYMENIA.Common.Diagnostics
{
  public class MemfaultPacket : EventArgs
  {
    public string RawChunk { get; set; }
    public Int32 PacketNumber { get; set; }
    public string SerialNumber { get; set; }
  }
}
