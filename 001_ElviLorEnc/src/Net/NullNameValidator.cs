/*
 * Name validator that accepts any name except null, for which it throws ArgumentNullException.
 */
using System;

namespace ElviLor.Enc.Net
{
    public sealed class NullNameValidator<T> : INameValidator<T>
    {
        public void ValidateName(T name)
        {
            if (name is null) {
                throw new ArgumentNullException(nameof(name));
            }
        }
    }
}
