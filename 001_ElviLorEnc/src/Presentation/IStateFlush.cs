/*
 * Internal contract exposing a single parameterless Flush operation for state.
 */
namespace ElviLor.Enc.Presentation;

internal interface IStateFlush
{
    void Flush();
}
