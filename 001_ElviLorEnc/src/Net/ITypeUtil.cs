/*
 * Reads and sets fields on untyped sample objects. These are the sending SW and sending equipment
 * values and the packet count, the receiving equipment as a ushort, and the checksum, topic ID,
 * packet size, date-time and start code.
 */
namespace ElviLor.Enc.Net;

public interface ITypeUtil
{
    int GetSendSW(object sample);
    void SetSendSW(int sendSW, object sample);
    uint GetPacketCount(object sample);
    int GetSendEquip(object sample);
    void SetSendEquip(int sendEquip, object sample);
    void SetReceiveEquip(ushort receiveEquip, object sample);
    void SetCheckSum(object sample);
    void SetTopicID(object sample);
    void SetPacketSize(object sample);
    void SetDateTime(object sample);
    void SetStartCode(object sample);
}
