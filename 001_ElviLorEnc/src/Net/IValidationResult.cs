/*
 * The result of a validation: a validity flag and error text.
 */
namespace ElviLor.Enc.Net;

public interface IValidationResult
{
    bool IsValid { get; }
    string Error { get; }
}
