namespace ElviLor.Enc.Net;

/// <summary>
/// Provides access to and management of Quality of Service (QoS) settings for entities.
/// </summary>
/// <typeparam name="TEntityQos">The type representing the QoS settings for the entity. Must implement <see cref="IEquatable{T}"/>.</typeparam>
public interface IDdsQosProvider<TEntityQos> where TEntityQos : IEquatable<TEntityQos>
{
    /// <summary>
    /// Gets the current QoS settings for the entity.
    /// </summary>
    TEntityQos Qos { get; }

    /// <summary>
    /// Sets the QoS settings for the entity.
    /// </summary>
    /// <param name="qos">The QoS settings to apply.</param>
    /// <returns><see langword="true"/> if the QoS settings were successfully applied; otherwise, <see langword="false"/>.</returns>
    bool SetQos(TEntityQos qos);

    /// <summary>
    /// Sets the QoS settings for the entity using a named profile.
    /// </summary>
    /// <param name="profile">The name of the QoS profile to apply.</param>
    /// <returns><see langword="true"/> if the QoS profile was successfully applied; otherwise, <see langword="false"/>.</returns>
    bool SetQos(string profile);
}
