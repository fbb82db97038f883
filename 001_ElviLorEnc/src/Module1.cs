/*
 * Calls DdsSerialization.Initialize once, when the runtime loads this module, before its other
 * code runs.
 */
using System.Runtime.CompilerServices;
using ElviLor.Enc.Net;

internal class Module1
{
    [ModuleInitializer]
    internal static void DDS_Native_ModuleInitializer()
    {
        DdsSerialization.Initialize();
    }
}
