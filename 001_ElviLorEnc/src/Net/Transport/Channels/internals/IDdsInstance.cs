/*
 * Layered disposable contracts for Rti DDS entities: the base exposes only a lookup flag, the next
 * adds a key, the entity and an enable state, and the last adds an equatable QoS value.
 */
namespace ElviLor.Enc.Net.Transport.Channels.internals {
    using System;
    using Rti.Dds.Core;

    public interface IDdsInstance : IDisposable {
        bool IsLookupEntity { get; }
    }

    /// <summary>
    /// TInstance must implement this same interface, so each implementer names its own type; TKey
    /// and TEntity are covariant outputs.
    /// </summary>
    public interface IDdsInstance<TInstance, out TKey, out TEntity> : IDdsInstance
        where TInstance : IDdsInstance<TInstance, TKey, TEntity>
        where TEntity : Entity {
        TKey Key { get; }
        TEntity Entity { get; }
        bool Enabled { get; }

        void Enable();
    }

    public interface IDdsInstance<TInstance, out TKey, out TEntity, TEntityQos> : IDdsInstance<TInstance, TKey, TEntity>
        where TInstance : IDdsInstance<TInstance, TKey, TEntity, TEntityQos>
        where TEntity : Entity
        where TEntityQos : IEquatable<TEntityQos> {
        TEntityQos Qos { get; }
    }
}
