namespace ElviLor.Enc.Net;

/// <summary>
/// Defines the state flags for managing a transport pipeline.
/// </summary>
[Flags]
public enum TransportState
{
    /// <summary>
    /// Indicates that the pipeline is open and ready for operation.
    /// </summary>
    Open = 1 << 0,

    /// <summary>
    /// Indicates that a read operation for the pipeline has been scheduled.
    /// </summary>
    ReadScheduled = 1 << 1,

    /// <summary>
    /// Indicates that a write operation for the pipeline has been scheduled.
    /// </summary>
    WriteScheduled = 1 << 2,

    /// <summary>
    /// Indicates that the pipeline is currently active and in use.
    /// </summary>
    Active = 1 << 3
}
