/*
 * Returns an estimated size, as an int, for any message object.
 */
namespace ElviLor.Enc.Net;

public interface IMessageSizeEstimatorHandle
{
    int Size(object msg);
}
