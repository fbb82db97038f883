namespace ElviLor.Enc.Net;

/// <summary>
/// Defines a provider interface for accessing DDS entities and their enablement state.
/// </summary>
/// <typeparam name="TEntity">The type of DDS entity, which must inherit from <see cref="Rti.Dds.Core.Entity"/>.</typeparam>
public interface IDdsEntityProvider<out TEntity> where TEntity : Rti.Dds.Core.Entity
{
    /// <summary>
    /// Gets the associated DDS entity instance.
    /// </summary>
    TEntity Entity { get; }

    /// <summary>
    /// Indicates whether the entity is enabled (i.e., active and visible in the DDS domain).
    /// </summary>
    bool Enabled { get; }

    /// <summary>
    /// Enables the DDS entity, making it active and visible within the data distribution domain.
    /// </summary>
    void Enable();

    /// <summary>
    /// Acquires an exclusive lock on the associated DDS entity for thread-safe modification.
    /// </summary>
    /// <returns>An <see cref="Rti.Dds.Core.EntityLock"/> object that must be disposed to release the lock.</returns>
    Rti.Dds.Core.EntityLock Lock();
}
