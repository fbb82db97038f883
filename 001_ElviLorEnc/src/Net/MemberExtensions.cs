/*
 * Reflection helpers that list a type's fields and properties, read and write them on an object,
 * and convert incoming values to the member's type before writing. Member lists are cached per
 * type and binding flags in a shared concurrent dictionary. SetValue sends every write through
 * ConvertIfNeeded, so a value of a compatible but different type, such as a long for an int
 * property, is converted first.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace ElviLor.Enc.Net
{
    public static class MemberExtensions
    {
        /// <summary>
        /// Type.GetProperties on an interface omits the properties of the interfaces it inherits,
        /// so for interfaces the type and each base interface are queried and their properties
        /// joined; classes use a single call.
        /// </summary>
        public static IEnumerable<PropertyInfo> GetTypeAndInterfaceProperties(this Type type, BindingFlags flags)
        {
            return type.IsInterface
                ? new[] { type }.Concat(type.GetInterfaces()).SelectMany(i => i.GetProperties(flags))
                : type.GetProperties(flags);
        }

        /// <summary>
        /// Keyed by type and flags together; entries are never removed, and each cached array is
        /// handed as is to every caller, so callers must not modify it.
        /// </summary>
        private static readonly ConcurrentDictionary<(Type type, BindingFlags flags), MemberInfo[]> propertyMemberCache = new();
        public static MemberInfo[] GetPropertyMembers(this Type type, BindingFlags flags, bool useCache = true)
        {
            // Fields come first, followed by properties; with useCache false a new array is built
            // on every call.
            return !useCache
                ? [.. type.GetFields(flags).Concat(GetTypeAndInterfaceProperties(type, flags).Cast<MemberInfo>())]
                : propertyMemberCache.GetOrAdd((type, flags), (key) =>
                    [.. key.type.GetFields(key.flags).Concat(GetTypeAndInterfaceProperties(key.type, key.flags).Cast<MemberInfo>())]
                );
        }

        /// <summary>
        /// 지정된 멤버에 value 값을 설정합니다. 타입이 일치하지 않으면 필요한 변환을 수행합니다.
        /// </summary>
        /// <param name="member">해당 리플렉션 멤버</param>
        /// <param name="obj">해당 객체</param>
        /// <param name="value">값</param>
        /// <param name="formatProvider">형식 제공자</param>
        public static void SetValue(this MemberInfo member, object obj, object? value, IFormatProvider? formatProvider = null)
        {
            switch (member)
            {
                case PropertyInfo property:
                    {
                        property.SetValue(obj, ConvertIfNeeded(value, property.PropertyType, formatProvider));
                        break;
                    }
                case FieldInfo field:
                    {
                        field.SetValue(obj, ConvertIfNeeded(value, field.FieldType, formatProvider));
                        break;
                    }
                default:
                    throw new ArgumentException("member must be of type FieldInfo or PropertyInfo", nameof(member));
            }
        }

        /// <summary>
        /// 필요한 경우 값을 대상 타입에 맞게 변환합니다.
        /// </summary>
        /// <param name="value">변환할 값</param>
        /// <param name="targetType">대상 타입</param>
        /// <param name="formatProvider">형식 제공자</param>
        /// <returns>변환된 값</returns>
        private static object? ConvertIfNeeded(object? value, Type targetType, IFormatProvider? formatProvider)
        {
            // A null value passes through unconverted and is handed to SetValue as null.
            if (value == null)
            {
                return null;
            }

            if (targetType.IsInstanceOfType(value))
            {
                return value;
            }

            // Unwraps Nullable<T> so a nullable target converts to its underlying type; for
            // example a long 7 headed for an int? member goes through Convert.ChangeType(7L, int)
            // and yields int 7.
            Type actualTargetType = Nullable.GetUnderlyingType(targetType) ?? targetType;

            if (actualTargetType.IsInstanceOfType(value))
            {
                return value;
            }

            // Enum targets use Enum.ToObject, which turns an integral value such as 2 into the
            // enum value 2; other targets use Convert.ChangeType, which throws
            // InvalidCastException when the value is not IConvertible.
            return actualTargetType.IsEnum
                ? Enum.ToObject(actualTargetType, value)
                : Convert.ChangeType(value, actualTargetType, formatProvider);
        }

        /// <summary>
        /// 지정된 멤버의 값을 소스 obj로 부터 가져옵니다.
        /// </summary>
        /// <param name="member">해당 리플렉션 멤버</param>
        /// <param name="source">해당 객체</param>
        /// <returns>객체의 값</returns>

        public static object? GetValue(this MemberInfo member, object source)
        {
            return member switch
            {
                PropertyInfo property => property.GetValue(source),
                FieldInfo field => field.GetValue(source),
                _ => throw new ArgumentException("member must be of type FieldInfo or PropertyInfo", nameof(member))
            };
        }

        public static Type GetActualType(this MemberInfo member)
        {
            return member.MemberType switch
            {
                MemberTypes.Field => ((FieldInfo)member).FieldType,
                MemberTypes.Property => ((PropertyInfo)member).PropertyType,
                _ => throw new ArgumentException("member must be of type FieldInfo or PropertyInfo"),
            };
        }
    }
}
