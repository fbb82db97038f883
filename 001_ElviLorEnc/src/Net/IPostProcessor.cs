/*
 * Handles a sample for a domain and returns a nullable result. The subtype below also sets the
 * domain on a sample and reads it back.
 */
namespace ElviLor.Enc.Net;

public interface IPostProcessor
{
    object? Handle(object sample, int domain);
}

public interface IPostProcessorWithTypeUtil : IPostProcessor
{
    object SetDomain(object sample, int domain);
    int GetDomain(object sample);
}
