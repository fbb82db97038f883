/*
 * Adds two awaitable operations to the writable low-level operations: registering on an event loop
 * and deregistering.
 */
using System.Threading.Tasks;

namespace ElviLor.Enc.Net;

public interface IChannelUnsafe : IWritableUnsafe
{
    Task RegisterAsync(IEventLoop eventLoop);
    Task DeregisterAsync();
}
