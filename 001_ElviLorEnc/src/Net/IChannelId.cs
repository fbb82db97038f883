/*
 * Identifies a channel with short and long text forms, and orders identifiers through IComparable.
 */
namespace ElviLor.Enc.Net;

public interface IChannelId : System.IComparable<IChannelId>
{
    string AsShortText();
    string AsLongText();
}
