/*
 * Builds objects by reflection from a type, optional generic arguments, a constructor signature
 * and binding flags, which are set through chained calls and then used by Create. Each resolved
 * ConstructorInfo is kept in one static cache shared by all builders. The cache key is the
 * builder's value equality over those four settings, so two separately made builders with the same
 * settings share a lookup. Because a builder stays mutable, the cache stores a copied snapshot as
 * its key, and Remove evicts the entry that matches the current settings.
 */
using System.Collections.Concurrent;
using System.Reflection;

namespace ElviLor.Enc.Common
{
    internal sealed class ConstructorBuilder(Type type) : IEquatable<ConstructorBuilder>, IConstructorBuilder
    {
        /// <summary>
        /// Shared across every instance and thread; an entry stays until Remove is called from a
        /// builder with matching settings.
        /// </summary>
        private static readonly ConcurrentDictionary<ConstructorBuilder, ConstructorInfo> _constructors = [];
        public Type SourceType { get; private set; } = type;

        public Type[] GenericType { get; private set; } = Type.EmptyTypes;

        public Type[] ArgumentType { get; private set; } = Type.EmptyTypes;

        public BindingFlags Binding { get; private set; } =
            System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance;

        public IConstructorBuilder Generic(params Type[] genericType)
        {
            // Copying keeps a caller's later change to its own array from altering this builder;
            // null becomes empty, which Create treats as a non-generic type.
            GenericType = genericType?.ToArray() ?? Type.EmptyTypes;
            return this;
        }

        public IConstructorBuilder Arguments(params Type[] argumentType)
        {
            // Empty means the parameterless constructor is sought; for example
            // Arguments(typeof(string)) looks for a constructor taking one string.
            ArgumentType = argumentType?.ToArray() ?? Type.EmptyTypes;
            return this;
        }

        public IConstructorBuilder BindingFlags(BindingFlags flag)
        {
            Binding = flag;
            return this;
        }

        public IConstructorBuilder Remove()
        {
            _ = _constructors.TryRemove(this, out _);
            return this;
        }

        public object Create(params object[] parameters)
        {
            ArgumentNullException.ThrowIfNull(parameters);

            if (!_constructors.TryGetValue(this, out var constructorInfo))
            {
                var targetType = SourceType;

                if (GenericType.Length > 0)
                {
                    if (!SourceType.IsGenericTypeDefinition)
                        throw new InvalidOperationException("Source type must be a generic type definition");

                    // For example, a List<> definition with Generic(typeof(int)) resolves to
                    // List<int>.
                    targetType = SourceType.MakeGenericType(GenericType);
                }
                else
                {
                    if (SourceType.IsGenericTypeDefinition)
                        throw new InvalidOperationException("Generic type definition requires Generic(...) type arguments");
                }

                // Binding defaults to public instance constructors, as with
                // Type.GetConstructor(types).
                constructorInfo = targetType.GetConstructor(Binding, ArgumentType);
                if (constructorInfo == null)
                    throw new MissingMethodException($"Constructor not found for type {targetType}");

                // A copy is the key so that changing this builder later cannot alter a key already
                // inside the dictionary; if another thread added the same key first, TryAdd just
                // returns false.
                _ = _constructors.TryAdd(Snapshot(), constructorInfo);
            }

            // parameters must match ArgumentType in count and type, otherwise Invoke throws; on
            // the cached path nothing checks this earlier.
            return constructorInfo.Invoke(parameters);
        }
        // 生成用于缓存构造函数的快照
        private ConstructorBuilder Snapshot()
        {
            return new ConstructorBuilder(SourceType)
            {
                GenericType = GenericType.ToArray(),
                ArgumentType = ArgumentType.ToArray(),
                Binding = Binding
            };
        }
        /// <summary>
        /// Must agree with GetHashCode: both use the source type, both type lists element by
        /// element, and the binding flags.
        /// </summary>
        public bool Equals(ConstructorBuilder? other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;

            return SourceType == other.SourceType &&
                   GenericType.SequenceEqual(other.GenericType) &&
                   ArgumentType.SequenceEqual(other.ArgumentType) &&
                   Binding == other.Binding;
        }

        public override bool Equals(object? obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj is ConstructorBuilder other && Equals(other);
        }
        /// <summary>
        /// Fed the same four parts that Equals compares, so equal builders hash alike and hit the
        /// same cache entry.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = HashCodeExtensions.CreateHashCode();
            hash = hash.Add(SourceType);
            hash = hash.AddSequence(GenericType);
            hash = hash.AddSequence(ArgumentType);
            hash = hash.Add(Binding);
            return hash.ToHashCode();
        }
    }
}
