/*
 * Exposes whether a channel is open, a close-completion task, an awaitable close and a synchronous
 * forced close.
 */
using System.Threading.Tasks;

namespace ElviLor.Enc.Net;

public interface IClosable
{
    bool Open { get; }
    Task CloseCompletion { get; }
    Task CloseAsync();
    void CloseForcibly();
}
