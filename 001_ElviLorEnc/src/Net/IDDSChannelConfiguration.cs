/*
 * Adds DDS-specific settings to a channel configuration: a domain ID, a profile name and a flag
 * for whether the participant is provided.
 */
using System.Diagnostics.CodeAnalysis;

namespace ElviLor.Enc.Net;

[SuppressMessage("Style", "IDE0032:자동 구현 속성 사용", Justification = "<보류 중>")]
public interface IDDSChannelConfiguration : IChannelConfiguration
{
    int DomainID { get; }
    string Profile { get; }
    bool ParticipantProvided { get; }
}
