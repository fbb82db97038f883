/*
 * Reports a pool chunk's usage, chunk size and free bytes.
 */
namespace ElviLor.Enc.Net;

public interface IPoolChunkMetric
{
    int Usage { get; }
    int ChunkSize { get; }
    int FreeBytes { get; }
}
