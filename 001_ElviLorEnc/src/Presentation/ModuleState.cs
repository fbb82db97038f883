/*
 * Module lifecycle states: not initialized, initializing, initialized or failed.
 */
namespace ElviLor.Enc.Presentation;

public enum ModuleState
{
    NotInitialized,

    Initializing,

    Initialized,

    Failed
}
