/*
 * A simulation engine that starts and stops. It keeps immutable lists of simulation units,
 * recording units, publish types and subscribe types, and exposes published and subscribed
 * messages as observables. Channels and channel groups are added or removed per domain, and units,
 * recorders and monitoring are registered. Each of these builder methods returns the engine, so
 * calls chain. Samples enter by channel type and domain through Read, HandleAsync, WriteAsync and
 * UpdateAsync, and the last three can be narrowed to one simulation unit.
 */
using System;
using System.Collections.Concurrent;
using System.Reactive.Linq;
using System.Threading.Tasks;

using Rti.Dds.Domain;
using System.Collections.Immutable;


namespace ElviLor.Enc.Net;

public interface ISimulationEngine
{
    void Start();
    void Stop();
    bool IsRunning { get; }

    /// <summary>
    /// A settable flag that works alongside the connected-domain methods below.
    /// </summary>
    bool UseConnectedDomain { get; set; }
    ImmutableList<ISimulationUnit> SimulationUnits { get; }
    ImmutableList<IRecordingUnit> RecordingUnits { get; }
    ImmutableList<Type> PubTypes { get; }
    ImmutableList<Type> SubTypes { get; }

    IObservable<ISimulatedMessage> Pubs { get; }
    IObservable<ISimulatedMessage> Subs { get; }
    

    ISimulationEngine AddChannel(IChannel channel, int domain);
    ISimulationEngine RemoveChannel(IChannel channel, int domain);
    ISimulationEngine AddChannelGroup(IChannelGroup channel, int domain);
    ISimulationEngine RemoveChannelGroup(IChannelGroup channel, int domain);

    ISimulationEngine RegisterUnit(ISimulationUnit unit);
    ISimulationEngine RegisterRecorder(IRecordingUnit unit);
    ISimulationEngine RegisterMonitoring(IMonitoringUnit unit);

    /// <summary>
    /// Connected domains are updated and removed per channel, but IsConnectedDomain checks by
    /// domain number alone.
    /// </summary>
    void UpdateConnectedDomain(int domain, IChannel channel);
    void RemoveConnectedDomain(IChannel channel);
    bool IsConnectedDomain(int domain);

    /// <summary>
    /// Dds man or Chain handler 에서 데이터를 읽어 시뮬레이션 함수에 넘집니다.
    /// </summary>
    void Read(ChannelType channel, object? sample = null, int domain = 0);

    /// <summary>
    /// Simulation Engine 에 존재하는 
    /// 모든 SimulationUnit 의 Handle 함수를 실행합니다.
    /// </summary>
    Task HandleAsync(ChannelType channel, object? sample = null, int domain = 0, ISimulationUnit? simulationUnit = null);

    /// <summary>
    /// Unlike HandleAsync, WriteAsync and UpdateAsync give sample and domain no defaults, so
    /// callers must pass both.
    /// </summary>
    Task WriteAsync(ChannelType channel, object? sample, int domain, ISimulationUnit? simulationUnit = null);
    Task UpdateAsync(ChannelType channel, object? sample, int domain, ISimulationUnit? simulationUnit = null);

}
