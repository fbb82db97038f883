/*
 * Clone copies an object with a constructor builder set to a public instance constructor that
 * takes the source's runtime type, and passes the source to it.
 */
using System.Reflection;
using ElviLor.Enc.Net.interfaces;

namespace ElviLor.Enc.Net.Extensions;

public static class DataExtensions
{
	private static Dictionary<Type, ConstructorInfo> _constructors = new Dictionary<Type, ConstructorInfo>();

	public static T Clone<T>(this T source) where T : class, IEquatable<T>, new()
	{
		var type = source.GetType();

		return (T)ConstructorBuilderFactory.Create(type)
			.Arguments(type)
			.BindingFlags(BindingFlags.Public | BindingFlags.Instance)
			.New(source);
	}
}
