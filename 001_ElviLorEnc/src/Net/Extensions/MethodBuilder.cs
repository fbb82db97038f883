using System.Collections.Concurrent;
using System.Reflection;

namespace ElviLor.Enc.Net.Extensions;
using interfaces;

/// <summary>
/// Fluent description of a method to find by reflection; the described shape (type, name, generic
/// args, argument types, binding) is the cache key, so two builders with the same shape share one
/// resolved MethodInfo.
/// </summary>
internal class MethodBuilder : IEquatable<MethodBuilder>, IMethodBuilder
{
	/// <summary>
	/// Shared across all builders and threads; keyed by value equality, so mutating a builder after
	/// it is cached changes its key and later lookups miss.
	/// </summary>
	private static readonly ConcurrentDictionary<MethodBuilder, MethodInfo> _methods = new();

	private object? _instance;
	/// <summary>
	/// Per-builder shortcut over the shared cache; it is never cleared, so calling Remove or
	/// changing the shape after the first resolve has no effect on this builder.
	/// </summary>
	private MethodInfo? _cachedMethod;


	public Type SourceType { get; init; }
	public string MethodName { get; init; }
	/// <summary>
	/// Until BindingFlags is called, public instance and static methods are found, as with
	/// Type.GetMethod(name).
	/// </summary>
	public BindingFlags Binding { get; private set; } =
		System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static;
	public Type[] GenericType { get; private set; } = [];
	public Type[] ArgumentType { get; private set; } = [];
	public bool IsVoidMethod => GetMethod().ReturnType == typeof(void);


	internal MethodBuilder(Type type, string methodName)
	{
		SourceType = type;
		MethodName = methodName;
	}


	public IMethodBuilder Generic(params Type[] genericType)
	{
		// Copied so a caller's later edits to its own array do not change this builder's key.
		GenericType = genericType.ToArray();
		return this;
	}

	public IMethodBuilder Arguments(params Type[] argumentType)
	{
		ArgumentType = argumentType.ToArray();
		return this;
	}

	public IMethodBuilder BindingFlags(BindingFlags flag)
	{
		Binding = flag;
		return this;
	}

	public IMethodBuilder Instance(object instance)
	{
		_instance = instance ?? throw new ArgumentNullException(nameof(instance));
		return this;
	}

	/// <summary>
	/// Drops only the shared cache entry; this builder's own cached method is kept.
	/// </summary>
	public IMethodBuilder Remove()
	{
		_methods.TryRemove(this, out _);
		return this;
	}


	/// <summary>
	/// Rejects non-void targets, so a caller can never silently drop a return value.
	/// </summary>
	private void InvokeVoid(object instance, params object[] parameters)
	{
		if (instance == null) throw new ArgumentNullException(nameof(instance));
		if (parameters == null) throw new ArgumentNullException(nameof(parameters));

		var method = GetMethod();
		if (!IsVoidMethod) throw new InvalidOperationException("Method is not void");

		method.Invoke(instance, parameters);
	}

	private void InvokeStaticVoid(params object[] parameters)
	{
		if (parameters == null) throw new ArgumentNullException(nameof(parameters));

		var method = GetMethod();
		if (!IsVoidMethod) throw new InvalidOperationException("Method is not void");

		method.Invoke(null, parameters);
	}

	/// <summary>
	/// Invokes the method represented by the current instance on the specified instance with the specified parameters.
	/// The 'instance' must not be null.
	/// The 'parameters' argument specifies an array of arguments that are passed to the target method.
	/// </summary>
	/// <param name="instance">The instance object on which the method should be invoked.</param>
	/// <param name="parameters">An array of objects that represent the arguments to be passed to the method.</param>
	/// <returns>
	/// An Object containing the return value of the invoked method.
	/// If the method returns void, the return value will be null.
	/// </returns>
	private object? Invoke(object instance, params object[] parameters)
	{
		if (instance == null) throw new ArgumentNullException(nameof(instance));
		if (parameters == null) throw new ArgumentNullException(nameof(parameters));

		var method = GetMethod();

		if (IsVoidMethod)
		{
			method.Invoke(instance, parameters);
			return null;
		}

		return method?.Invoke(instance, parameters);
	}

	/// <summary>
	/// Invokes the static method represented by the current instance with the specified parameters.
	/// The 'parameters' argument specifies an array of arguments that is passed to the static target method.
	/// </summary>
	/// <param name="parameters">An array of objects that represent the arguments to be passed to the static method.</param>
	/// <returns>
	/// An Object containing the return value of the invoked method.
	/// If the method returns void, the return value will be null.
	/// </returns>
	private object? InvokeStatic(params object[] parameters)
	{
		if (parameters == null) throw new ArgumentNullException(nameof(parameters));

		var method = GetMethod();

		if (IsVoidMethod)
		{
			method.Invoke(null, parameters);
			return null;
		}

		return method?.Invoke(null, parameters);
	}


	/// <summary>
	/// Resolution order: the per-builder field, then the shared cache, then reflection. With
	/// argument types, the match is on exact parameter types in order, not on assignability.
	/// Without them, GetMethod by name throws AmbiguousMatchException when overloads exist.
	/// </summary>
	private MethodInfo GetMethod()
	{
		if (_cachedMethod != null) return _cachedMethod;

		if (!_methods.TryGetValue(this, out var method))
		{
			var type = SourceType;

			if (ArgumentType.Length != 0)
			{
				method = type.GetMethods(Binding)
					.FirstOrDefault(m =>
					{
						if (m.Name != MethodName) return false;
						var parameters = m.GetParameters();
						if (parameters.Length != ArgumentType.Length) return false;
						return parameters.Select(p => p.ParameterType).SequenceEqual(ArgumentType);
					})
				?? throw new MissingMethodException($"Method '{MethodName}' with specified parameter types not found in type '{type}'");
			}

			else
			{
				method = type.GetMethod(MethodName, Binding)
				?? throw new MissingMethodException($"Method '{MethodName}' not found for type '{type}'");
			}


			// A generic definition is closed here before caching, so the cache only ever holds
			// invocable methods. For example, a method with <TA, TB> needs exactly two GenericType
			// entries.
			if (method.IsGenericMethodDefinition)
			{
				if (GenericType.Length == 0)
					throw new InvalidOperationException($"Method '{MethodName}' is generic but no generic type arguments were provided");

				if (method.GetGenericArguments().Length != GenericType.Length)
					throw new InvalidOperationException($"Method '{MethodName}' requires {method.GetGenericArguments().Length} generic type arguments, but {GenericType.Length} were provided");

				method = method.MakeGenericMethod(GenericType);
			}

			// TryAdd keeps the first writer's entry if two threads race; both values describe the
			// same method.
			_methods.TryAdd(this, method);
		}

		_cachedMethod = method;
		return method;
	}

	/// <summary>
	/// Catches count and type mismatches before Invoke. Null is accepted for classes, interfaces
	/// and Nullable&lt;T&gt;, and rejected for other value types.
	/// </summary>
	private void ValidateParameters(MethodInfo method, object?[] parameters)
	{
		var methodParams = method.GetParameters();

		if (methodParams.Length != parameters.Length)
			throw new ArgumentException($"Parameter count mismatch. Expected {methodParams.Length}, got {parameters.Length}");

		for (int i = 0; i < parameters.Length; i++)
		{
			// A ref or out parameter takes an argument of its element type.
			var paramType = methodParams[i].ParameterType is { IsByRef: true } byRef
				? byRef.GetElementType()!
				: methodParams[i].ParameterType;
			var paramValue = parameters[i];

			if (paramValue == null)
			{
				if (!methodParams[i].ParameterType.IsClass &&
					!methodParams[i].ParameterType.IsInterface &&
					Nullable.GetUnderlyingType(methodParams[i].ParameterType) == null)
				{
					throw new ArgumentNullException($"Parameter {methodParams[i].Name}", "Value type parameter cannot be null");
				}
				continue;
			}

			if (!paramType.IsAssignableFrom(paramValue.GetType()))
			{
				throw new ArgumentException($"Parameter type mismatch at position {i}. " +
					$"Expected {paramType}, got {paramValue.GetType()}");
			}
		}
	}


	/// <summary>
	/// Must stay in step with GetHashCode; both compare array contents, not array references.
	/// </summary>
	public bool Equals(MethodBuilder? other)
	{
		if (other == null) return false;
		if (ReferenceEquals(this, other)) return true;

		return SourceType == other.SourceType &&
			   MethodName == other.MethodName &&
			   GenericType.SequenceEqual(other.GenericType) &&
			   ArgumentType.SequenceEqual(other.ArgumentType) &&
			   Binding == other.Binding;
	}

	public override bool Equals(object? obj)
	{
		if (obj == null) return false;
		if (ReferenceEquals(this, obj)) return true;
		return obj is MethodBuilder other && Equals(other);
	}

	public override int GetHashCode()
	{
		var hash = new HashCode();
		hash.Add(SourceType);
		hash.Add(MethodName);
		foreach (var gt in GenericType) hash.Add(gt);
		foreach (var at in ArgumentType) hash.Add(at);
		hash.Add(Binding);
		return hash.ToHashCode();
	}

	public override string ToString()
	{
		var builder = new System.Text.StringBuilder();
		builder.Append($"{SourceType.Name}.{MethodName}");

		if (GenericType.Length > 0)
		{
			builder.Append('<');
			builder.Append(string.Join(", ", GenericType.Select(t => t.Name)));
			builder.Append('>');
		}

		builder.Append('(');
		builder.Append(string.Join(", ", ArgumentType.Select(t => t.Name)));
		builder.Append(')');

		// Resolves the method, so ToString can throw MissingMethodException on a builder that does
		// not resolve.
		if (GetMethod().IsStatic)
			builder.Append(" [Static]");

		return builder.ToString();
	}



	public T? Call<T>(params object?[] args)
	{
		var method = GetMethod();
		ValidateParameters(method, args);

		// Requires an exact return type match unless T is object, so a base type or interface of
		// the return type is rejected.
		if (typeof(T) != typeof(object) && method.ReturnType != typeof(T))
			throw new InvalidOperationException($"Method return type {method.ReturnType} does not match requested type {typeof(T)}");

		// Unreachable past the previous check for any T other than object or void, because those
		// already failed on the return type mismatch.
		if (IsVoidMethod && typeof(T) != typeof(void))
			throw new InvalidOperationException("Cannot create typed invoker for void method with non-void return type");

		try
		{
			if (method.IsStatic) return (T?)InvokeStatic(args);

			if (_instance == null)
				throw new InvalidOperationException("Instance is required for non-static method");

			return (T?)Invoke(_instance, args);
		}
		catch (TargetInvocationException tie)
		{
			throw tie.InnerException ?? tie;
		}
	}

	public void Call(params object?[] args)
	{
		var method = GetMethod();
		ValidateParameters(method, args);

		// Non-void methods must go through Call<T>, so their results are not discarded.
		if (!IsVoidMethod)
			throw new InvalidOperationException("Method must be void. Use Call<T>() for non-void methods.");

		try
		{
			if (method.IsStatic)
			{
				InvokeStaticVoid(args);
				return;
			}

			if (_instance == null) throw new InvalidOperationException("Instance is required for non-static method");

			InvokeVoid(_instance, args);
		}
		catch (TargetInvocationException tie)
		{
			throw tie.InnerException ?? tie;
		}
	}
}
