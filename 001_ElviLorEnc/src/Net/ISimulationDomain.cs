/*
 * Pairs a channel type with a domain number.
 */
namespace ElviLor.Enc.Net;

public interface ISimulationDomain
{
    ChannelType Channel { get; }
    int Domain { get; }
}
