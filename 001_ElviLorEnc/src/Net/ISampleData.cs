namespace ElviLor.Enc.Net;

/// <summary>
/// Represents a handled data sample containing a message payload.
/// </summary>
/// <remarks>Implementations of this interface are typically returned by streaming or polling APIs that emit
/// message samples along with associated metadata. The Message property provides access to the actual sample payload,
/// while members inherited from IHandledData can be used to inspect or manage handling state. This interface is suitable
/// for scenarios where messages are processed incrementally and handling metadata is required.</remarks>
public interface ISampleData : IHandledData
{
    /// <summary>
    /// Untyped payload, for callers that do not know the sample type.
    /// </summary>
    object Message { get; }
}
