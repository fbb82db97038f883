/*
 * Contract for a dispatcher whose only member is a parameterless Start method.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Threading.Channels;

namespace ElviLor.Enc.Common;

public interface IQueueDispatcher
{
    void Start();
}
