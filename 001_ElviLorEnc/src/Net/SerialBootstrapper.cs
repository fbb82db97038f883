/*
 * Builds and starts serial channels on top of AbstractBootstrapper. StartAsync validates the
 * settings, then initializes and registers a channel. The Clone overloads copy the settings, and
 * one of them also sets a different event loop group.
 */
using Microsoft.Extensions.Logging;
using ElviLor.Enc.Common;
using ElviLor.Enc.Net.Transport.Channels.internals;

namespace ElviLor.Enc.Net
{
    /// <summary>
    /// <see cref="ISerialChannel"/> 답변을 작성하기 위한 도우미 클래스입니다.
    /// </summary>
    public sealed class SerialBootstrapper : AbstractBootstrapper<SerialBootstrapper, ISerialChannel>
    {
        private static readonly IInternalLogger Logger = InternalLoggerFactory.GetInstance<SerialBootstrapper>(false);
        public SerialBootstrapper() { }

        public SerialBootstrapper(SerialBootstrapper bootstrapper) : base(bootstrapper) {}

        /// <summary>
        /// 의존성 검사 후 <see cref="ISerialChannel"/> start.
        /// </summary>
        /// <returns><see cref="ISerialChannel"/> 답변.</returns>
        public async Task<ISerialChannel> StartAsync()
        {
            Validate();
            // A result that is not an ISerialChannel, including null, makes StartAsync return null
            // rather than throw.
            if (await InitAndRegisterAsync() is ISerialChannel channel) {                
                return channel;
            }
            return null;
        }

        /// <inheritdoc cref="AbstractBootstrapper{B,C}.Validate()"/>
        public override SerialBootstrapper Validate()
        {
            base.Validate();
            // A handler is required in addition to the base checks; without one, StartAsync throws
            // before any channel is created.
            if (Handler() == null) {
                throw new InvalidOperationException("handler not set");
            }
            return this;
        }

        /// <inheritdoc cref="AbstractBootstrapper{SerialBootstrapper,ISerialChannel}.Clone()"/>
        public override SerialBootstrapper Clone()
        {
            return new SerialBootstrapper(this);
        }

        /// <summary>
        /// SerialBootstrapper 를 복제합니다.
        /// </summary>        
        public SerialBootstrapper Clone(IEventLoopGroup group)
        {
            var boot = new SerialBootstrapper(this);
            // The copy gets the new group, while this bootstrapper keeps its own.
            boot.Group(group);
            return boot;
        }
    }
}
