/*
 * A simulation unit that is bound to an engine, started and stopped, and handles samples per
 * domain through HandleAsync. It writes or updates output per channel type and domain. It holds a
 * settable post processor, an output object and a simulation switch, and lists its target domains
 * and channel types. The metadata members come from ISimulationUnitMetadata.
 */
using System.Collections.Immutable;
using System.Threading.Tasks;

namespace ElviLor.Enc.Net;

public interface ISimulationUnit : ISimulationUnitMetadata
{
    ISimulationEngine? Engine { get; }
    IPostProcessor PostProcessor { get; set; }
    ImmutableList<ISimulationDomain> TargetDomains { get; }
    ImmutableList<ChannelType> ChannelTypes { get; }
    bool IsRunning { get; }

    object? Output { get; set; }

    bool SimulationOn { get; set; }

    void Bind(ISimulationEngine engine);
    void Start();
    void Stop();

    bool IsConnectedDomain(int domain);

    Task HandleAsync(object? sample = null, int domain = 0);

    /// <summary>
    /// Each WriteAsync and UpdateAsync overload defaults to ChannelType.All and domain 0; one form
    /// takes an explicit sample and the other does not.
    /// </summary>
    Task WriteAsync(object sample, ChannelType channel = ChannelType.All, int domain = 0);

    Task WriteAsync(ChannelType channel = ChannelType.All, int domain = 0);

    Task UpdateAsync(object sample, ChannelType channel = ChannelType.All, int domain = 0);
    Task UpdateAsync(ChannelType channel = ChannelType.All, int domain = 0);

}
