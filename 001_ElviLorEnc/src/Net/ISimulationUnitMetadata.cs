/*
 * Names a unit and its input type, with a nullable output type.
 */
using System;

namespace ElviLor.Enc.Net;

public interface ISimulationUnitMetadata
{
    string UnitName { get; }
    Type InputType { get; }
    Type? OutputType { get; }
}
