/*
 * Low-level close operations: an awaitable CloseAsync and a synchronous CloseForcibly.
 */
using System.Threading.Tasks;

namespace ElviLor.Enc.Net;

public interface IClosableUnsafe
{
    Task CloseAsync();
    void CloseForcibly();
}
