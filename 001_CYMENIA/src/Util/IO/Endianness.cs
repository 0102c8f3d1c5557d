/*
 * Byte order choices: least significant byte first, or most significant byte first.
 */
namespace CYMENIA.Util.IO
{
    public enum Endianness
    {

        LittleEndian,

        BigEndian
    }
}
