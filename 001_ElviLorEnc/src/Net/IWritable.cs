/*
 * Two write contracts: IWritable returns tasks and a channel from Flush, while IWritableUnsafe has
 * a void Flush and exposes its outbound buffer.
 */
namespace ElviLor.Enc.Net {
    using System.Threading.Tasks;

    public interface IWritable {
        IChannel Flush();
        Task WriteAsync(object message);
        Task WriteAndFlushAsync(object message);
    }

    public interface IWritableUnsafe {
        Task WriteAsync(object message);
        void Flush();
        ChannelOutboundBuffer OutboundBuffer { get; }
    }
}
