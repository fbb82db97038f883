namespace ElviLor.Enc.Net;

/// <summary>
/// Releases messages that may be reference counted.
/// </summary>
public static class ReferenceCountUtil
{
    /// <summary>
    /// Releases one reference of <paramref name="message"/> when it is reference counted (the
    /// project's buffers or DotNetty's); true when that freed it.
    /// </summary>
    public static bool Release(object message) => message switch
    {
        IReferenceCounted counted => counted.Release(),
        DotNetty.Common.IReferenceCounted counted => counted.Release(),
        _ => false,
    };
}
