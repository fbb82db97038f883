/*
 * A unit of work run by a single parameterless Run call.
 */
namespace ElviLor.Enc.Net;

public interface IRunnable
{
    void Run();
}
