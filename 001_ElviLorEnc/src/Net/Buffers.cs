namespace ElviLor.Enc.Net
{
    /// <summary>
    /// Memory figures for an allocator, where -1 means the amount is unknown.
    /// </summary>
    public interface IByteBufferAllocatorMetric
    {
        /// <summary>
        /// Returns the number of bytes of heap memory used by a <see cref="IByteBufferAllocator"/> or <c>-1</c> if unknown.
        /// </summary>
        long UsedHeapMemory { get; }
        /// <summary>
        /// Returns the number of bytes of direct memory used by a <see cref="IByteBufferAllocator"/> or <c>-1</c> if unknown.
        /// </summary>
        long UsedDirectMemory { get; }
    }

    public interface IByteBufferAllocatorMetricProvider
    {
        /// <summary>
        /// Returns the <see cref="IByteBufferAllocatorMetric"/> for this <see cref="IByteBufferAllocator"/>.
        /// </summary>
        IByteBufferAllocatorMetric Metric { get; }
    }

    /// <summary>
    /// Called once per byte during a scan; returning false stops the scan.
    /// </summary>
    public interface IByteProcessor
    {
        bool Process(byte value);
    }
}
