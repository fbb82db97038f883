/*
 * Names the two byte orders, little-endian and big-endian, as enum values.
 */
namespace ElviLor.Enc.Net
{
    public enum ByteOrder
    {
        LittleEndian,
        BigEndian
    }
}
