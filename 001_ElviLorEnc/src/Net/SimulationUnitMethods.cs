using System;

namespace ElviLor.Enc.Net;

/// <summary>
/// Simulation unit methods.
/// </summary>
public static class SimulationUnitMethods
{
    /// <summary>
    /// Get the input and output type of the simulation unit.
    /// </summary>
    /// <param name="source">Simulation unit.</param>
    /// <returns>Input and output type of the simulation unit.</returns>
    public static (Type inputType, Type outputType) InputOutputType(this ISimulationUnit source)
    {
        // A null unit yields a tuple of two null types rather than throwing.
        if (source == null)
        {
            return default;
        }

        return (source.InputType, source.OutputType);
    }
}
