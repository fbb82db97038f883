/*
 * Contract for handling one message object, reporting the outcome as a boolean.
 */
namespace ElviLor.Enc.Net;

public interface IMessageProcessor
{
    bool ProcessMessage(object msg);
}
