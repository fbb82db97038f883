/*
 * Registers reply actions per reference type and sends replies on a channel, and a token can
 * cancel a send. Add and Remove return the sender, so registrations chain.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ElviLor.Enc.Net;

public interface IReplySender
{
    Task ReplyAsync<T>(IChannel channel, T data, CancellationToken token = default)
        where T : class;

    IReplySender Add<T>(params System.Action<T, IList<object>>[] actions)
        where T : class;

    IReplySender Remove<T>()
        where T : class;
}
