/*
 * Wraps one reflection MemberInfo and answers common questions about it; only field and property
 * members are fully supported, and the type, read and write queries throw NotSupportedException
 * for any other kind.
 */
using System;
using System.Runtime.InteropServices;

using System.Reflection;
using System.Xml.Serialization;

namespace ElviLor.Enc.Net
{
    /// <summary>
    /// MemberInfo 객체와 결합하여 공통으로 사용되는 멤버 속성들에 대한 사전 정보를 갖는 객체입니다.
    /// </summary>

    public sealed class Member
    {
        private readonly MemberInfo _member;
        internal Member(MemberInfo member)
        {
            _member = member;
        }
        public string Name => _member.Name;
        public Type Type
        {
            get
            {
                return _member switch
                {
                    FieldInfo f => f.FieldType,
                    PropertyInfo p => p.PropertyType,
                    _ => throw new NotSupportedException(_member.GetType().Name),
                };
            }
        }

        /// <summary>
        /// Attribute.IsDefined on a member also looks at inherited attributes by default.
        /// </summary>
        public bool IsDefined(Type attributeType)
        {
            return attributeType == null ? throw new ArgumentNullException(nameof(attributeType)) : Attribute.IsDefined(_member, attributeType);
        }
        /// <summary>
        /// Attribute.GetCustomAttribute returns null when the attribute is absent and throws
        /// AmbiguousMatchException when more than one instance matches.
        /// </summary>
        public Attribute? GetAttribute(Type attributeType, bool inherit)
        {
            return Attribute.GetCustomAttribute(_member, attributeType, inherit);

        }
        /// <summary>
        /// Only a property member answers CanWrite and CanRead; a field throws
        /// NotSupportedException carrying its member type name.
        /// </summary>
        public bool CanWrite
        {
            get
            {
                return _member.MemberType == MemberTypes.Property
                ? ((PropertyInfo)_member).CanWrite : throw new NotSupportedException(_member.MemberType.ToString());
            }
        }

        public bool CanRead
        {
            get
            {
                return _member.MemberType == MemberTypes.Property
                ? ((PropertyInfo)_member).CanRead : throw new NotSupportedException(_member.MemberType.ToString());
            }
        }
    }
}
