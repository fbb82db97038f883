/*
 * Enumerates chunk metrics together with minimum and maximum usage values.
 */
using System.Collections.Generic;

namespace ElviLor.Enc.Net;

public interface IPoolChunkListMetric : IEnumerable<IPoolChunkMetric>
{
    int MinUsage { get; }
    int MaxUsage { get; }
}
