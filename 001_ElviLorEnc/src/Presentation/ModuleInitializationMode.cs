/*
 * Chooses whether a module initializes as soon as available or only on demand.
 */
namespace ElviLor.Enc.Presentation;

public enum ModuleInitializationMode
{
    WhenAvailable,

    OnDemand
}
