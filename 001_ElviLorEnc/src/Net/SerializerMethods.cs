using System;
using System.Linq;
using System.Reflection;

namespace ElviLor.Enc.Net;

/// <summary>
/// Serializer methods class.
/// </summary>
public static class SerializerMethods
{
    /// <summary>
    /// Get the serializable fields of the type.
    /// </summary>
    /// <param name="type">Source type.</param>
    /// <returns>Serializable fields.</returns>
    public static FieldInfo[] GetSerializableFields(this Type type)
    {
        // A null type yields an empty array instead of throwing.
        if (type == null)
        {
            return Array.Empty<FieldInfo>();
        }
        // GetFields without flags returns only public fields, so private and static fields are
        // both excluded.
        return type.GetFields().Where(v => !v.IsStatic).ToArray();
    }
}
