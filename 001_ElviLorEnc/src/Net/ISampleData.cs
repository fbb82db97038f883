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

/// <summary>
/// Represents a data sample that contains a message of the specified type and provides access to its handled state.
/// </summary>
/// <remarks>Instances implementing this interface are typically returned by methods that retrieve or observe
/// data samples, such as those used in streaming or polling scenarios. The Message property allows access to the
/// underlying payload, while members inherited from IHandledData provide information about the handling status and any
/// associated metadata. This interface is suitable for scenarios where tracking the processing or delivery state of data
/// samples is required.</remarks>
/// <typeparam name="TSample">The type of the message contained within the data sample. Must be a reference type that implements
/// IEquatable<T>.</typeparam>
public interface ISampleData<out TSample> : IHandledData where TSample : class, IEquatable<TSample>
{
    /// <summary>
    /// Typed payload. The interface is covariant, so a sample of a derived type can be used as a
    /// sample of its base type.
    /// </summary>
    TSample Message { get; }
}
