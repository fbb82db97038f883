/*
 * An event loop that is both an executor and a loop group, with its parent typed as a loop group.
 */
namespace ElviLor.Enc.Net;

public interface IEventLoop : IEventLoopGroup, IEventExecutor
{
    IEventLoopGroup? Parent { get; }
}
