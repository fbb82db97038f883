/*
 * An equality comparer that also exposes a hash through a separately named HashCode method.
 */
using System.Collections.Generic;

namespace ElviLor.Enc.Net;

public interface IHashingStrategy<in T> : IEqualityComparer<T>
{
    int HashCode(T obj);
}
