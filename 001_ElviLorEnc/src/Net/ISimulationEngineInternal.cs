namespace ElviLor.Enc.Net;

/// <summary>
/// Provides internal methods for managing channels and connectivity within a simulation engine instance.
/// </summary>
internal interface ISimulationEngineInternal : ISimulationEngine, IDisposable
{
    /// <summary>
    /// Checked before channels or groups are added or removed.
    /// </summary>
    bool IsDisposed { get; }

    ISimulationEngine AddChannel(IChannel channel, int domain);

    ISimulationEngine RemoveChannel(IChannel channel, int domain);

    ISimulationEngine AddChannelGroup(IChannelGroup channel, int domain);

    ISimulationEngine RemoveChannelGroup(IChannelGroup channel, int domain);

    /// <summary>
    /// Records which domain a channel is connected to; RemoveConnectedDomain clears that record.
    /// </summary>
    void UpdateConnectedDomain(int domain, IChannel channel);

    void RemoveConnectedDomain(IChannel channel);
}
