/*
 * An internal hook for passing a DomainParticipantInstance to an implementer.
 */
namespace ElviLor.Enc.Net;

internal interface IParticipantUpdater
{
    void UpdateParticipant(DomainParticipantInstance participant);
}
