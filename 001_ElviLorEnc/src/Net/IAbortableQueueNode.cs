/*
 * Internal contract letting a queue node be aborted through one parameterless call.
 */
namespace ElviLor.Enc.Net;

internal interface IAbortableQueueNode
{
    void Abort();
}
