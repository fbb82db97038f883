/*
 * Validates a name of type T; the method returns nothing.
 */
namespace ElviLor.Enc.Net;

public interface INameValidator<in T>
{
    void ValidateName(T name);
}
