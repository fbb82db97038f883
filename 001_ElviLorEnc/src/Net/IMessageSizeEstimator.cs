/*
 * Creates handles that estimate message sizes.
 */
namespace ElviLor.Enc.Net;

public interface IMessageSizeEstimator
{
    IMessageSizeEstimatorHandle NewHandle();
}
