/*
 * Tests a channel against a condition and returns true when it matches.
 */
namespace ElviLor.Enc.Net;

public interface IChannelMatcher
{
    bool Matches(IChannel channel);
}
