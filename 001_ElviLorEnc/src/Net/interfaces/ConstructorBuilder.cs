/*
 * Builds objects through reflection and caches each resolved constructor. The factories return
 * builders, each set up with chained calls giving a source type, optional generic arguments,
 * constructor parameter types and binding flags. New then looks up the matching constructor once
 * and invokes it. The lookup is stored in one static concurrent dictionary keyed by builder value
 * equality, so separate builders with equal settings share one entry.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;

using ElviLor.Enc.Net.interfaces;
using System.Linq;
using Microsoft.Extensions.Logging;

namespace ElviLor.Enc.Net.interfaces{
    
    public static class ConstructorBuilderFactory {

        public static IConstructorBuilder Create(Type t) {
            
            return new Extensions.ConstructorBuilder(t);
        }
    }

    public static class MethodBuilderFactory {

        public static IMethodBuilder Create(Type t,string methodName) {

            return new Extensions.MethodBuilder(t, methodName);
        }
    }
}

namespace ElviLor.Enc.Net.Extensions {

    internal class ConstructorBuilder : IEquatable<ConstructorBuilder>, IConstructorBuilder
    {

        public Type SourceType { get; init; }

        /// <summary>
        /// Public instance constructors until BindingFlags is called, as with
        /// Type.GetConstructor(types).
        /// </summary>
        public BindingFlags Binding { get; private set; } =
            System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance;

        public Type[] GenericType { get; private set; } = Array.Empty<Type>();

        public Type[] ArgumentType { get; private set; } = Array.Empty<Type>();

        internal ConstructorBuilder(Type type) {

            this.SourceType = type;
        }

        public IConstructorBuilder Generic(params Type[] genericType) {

            this.GenericType = genericType;
            return this;
        }

        public IConstructorBuilder Arguments(params Type[] argumentType) {

            this.ArgumentType = argumentType;
            return this;
        }

        public IConstructorBuilder BindingFlags(BindingFlags flag) {

            this.Binding = flag;
            return this;
        }

        /// <summary>
        /// Finds the entry by the builder's current settings, so the next New with those settings
        /// looks the constructor up again.
        /// </summary>
        public IConstructorBuilder Remove() {

            _constructors.TryRemove(this, out var _);
            return this;
        }

        public object New(params object[] parameters) {

            // A parameterless constructor is called as New(), which passes an empty array, not
            // null.
            if(parameters == null) {

                throw new ArgumentNullException(nameof(parameters));
            }

            if (!_constructors.TryGetValue(this, out var constructor)) {

                var reqSourceType = this.SourceType;

                // With generic arguments the source must be an open definition: typeof(List<>)
                // with Generic(typeof(int)) becomes List<int>, while an already closed type throws
                // here.
                if (this.GenericType.Length > 0) {

                    if (!this.SourceType.IsGenericTypeDefinition) {
                        throw new InvalidOperationException("Source type must be a generic type definition");
                    }

                    reqSourceType = this.SourceType.MakeGenericType(this.GenericType);
                }


                // Nothing is cached when no constructor matches, so each later New with the same
                // settings searches again and throws again.
                constructor = reqSourceType.GetConstructor(this.Binding, this.ArgumentType) ?? throw new MissingMethodException($"Constructor not found for type {reqSourceType}");

                // TryAdd keeps whichever entry two racing threads store first; both still invoke
                // the constructor they found.
                _constructors.TryAdd(this, constructor);
            }

            // The arguments must fit ArgumentType in count and order, or Invoke throws.
            return constructor.Invoke(parameters);
        }

        public bool Equals(ConstructorBuilder? other) {

            if (other == null) {

                return false;
            }

            if(object.ReferenceEquals(this, other)) {

                return true;
            }

            // The arrays are compared item by item in order, so equal contents match even when the
            // arrays are different instances.
            return this.SourceType == other.SourceType &&
                this.GenericType.SequenceEqual(other.GenericType) &&
                this.ArgumentType.SequenceEqual(other.ArgumentType) &&
                this.Binding == other.Binding;
        }

        public override bool Equals(object? obj) {

            if (obj == null) {

                return false;
            }

            if (object.ReferenceEquals(this, obj)) {

                return true;
            }

            return obj is ConstructorBuilder other && this.Equals(other);
        }

        /// <summary>
        /// Mixes the same members in the same order as Equals, so equal builders hash alike and hit
        /// the same cache entry.
        /// </summary>
        public override int GetHashCode() {

            var hash = new HashCode();
            hash.Add(this.SourceType);

            foreach(var item in this.GenericType) {

                hash.Add(item);
            }

            foreach (var item in this.ArgumentType) {

                hash.Add(item);
            }

            hash.Add(this.Binding);

            return hash.ToHashCode();
        }

        private static ConcurrentDictionary<ConstructorBuilder, ConstructorInfo> _constructors = new ConcurrentDictionary<ConstructorBuilder, ConstructorInfo>();

    }
}
