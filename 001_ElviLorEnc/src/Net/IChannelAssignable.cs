/*
 * Declares an internal hook that hands an IDdsChannel to an object through Assign.
 */
namespace ElviLor.Enc.Net
{
    internal interface IChannelAssignable
    {
        void Assign(IDdsChannel channel);
    }
}
