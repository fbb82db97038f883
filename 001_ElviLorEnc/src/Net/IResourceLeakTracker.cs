/*
 * Records access, with or without a hint, and closes tracking for an object, returning a bool.
 */
namespace ElviLor.Enc.Net;

public interface IResourceLeakTracker
{
    void Record();

    void Record(object hint);

    bool Close(object? trackedObject);
}
