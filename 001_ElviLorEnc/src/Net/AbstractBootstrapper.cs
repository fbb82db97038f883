/*
 * Gathers an event loop group, a handler, a channel factory and per-option setter actions, then
 * builds channels from them. Each setter returns the concrete bootstrapper so calls can be
 * chained. InitAndRegisterAsync makes a channel from the factory, runs Init to add the handler and
 * apply the options, then registers it with the next loop of the group, closing it again if either
 * step throws. ChannelBootstrapper calls Validate before that, keeps the started channel and
 * closes it on StopAsync or Dispose.
 */
using System.Collections.Concurrent;

namespace ElviLor.Enc.Net;

/// <summary>
/// Collects what a channel needs (event loop group, handler, channel factory, options) and makes,
/// initializes and registers the channel.
/// </summary>
public abstract class AbstractBootstrapper<TBootstrapper, TChannel>
    where TBootstrapper : AbstractBootstrapper<TBootstrapper, TChannel>
    where TChannel : IChannel
{
    /// <summary>
    /// Volatile lets a value set on one thread be seen by a thread that later builds channels.
    /// </summary>
    private volatile IEventLoopGroup? _group;
    private volatile IChannelHandler? _handler;
    private volatile Func<TChannel>? _channelFactory;
    /// <summary>
    /// Keyed by option, so setting the same option twice replaces the earlier action.
    /// </summary>
    private readonly ConcurrentDictionary<ChannelOption, Action<IChannelConfiguration>> _options;

    protected AbstractBootstrapper()
    {
        _options = new ConcurrentDictionary<ChannelOption, Action<IChannelConfiguration>>();
    }

    /// <summary>
    /// Group, handler and factory references are shared, but the options dictionary is copied, so
    /// options set later on the clone leave the source unchanged.
    /// </summary>
    protected AbstractBootstrapper(AbstractBootstrapper<TBootstrapper, TChannel> bootstrapper)
    {
        _group = bootstrapper._group;
        _handler = bootstrapper._handler;
        _channelFactory = bootstrapper._channelFactory;
        _options = new ConcurrentDictionary<ChannelOption, Action<IChannelConfiguration>>(bootstrapper._options);
    }

    public virtual TBootstrapper Group(IEventLoopGroup group)
    {
        _group = group ?? throw new ArgumentNullException(nameof(group));
        // The cast holds when the concrete class names itself as TBootstrapper; otherwise it
        // throws InvalidCastException.
        return (TBootstrapper)this;
    }

    public IEventLoopGroup? Group() => _group;

    public TBootstrapper Handler(IChannelHandler handler)
    {
        _handler = handler ?? throw new ArgumentNullException(nameof(handler));
        return (TBootstrapper)this;
    }

    public IChannelHandler? Handler() => _handler;

    public TBootstrapper ChannelFactory(Func<TChannel> channelFactory)
    {
        _channelFactory = channelFactory ?? throw new ArgumentNullException(nameof(channelFactory));
        return (TBootstrapper)this;
    }

    /// <summary>
    /// The factory makes a new T for every channel rather than reusing one instance.
    /// </summary>
    public TBootstrapper Channel<T>() where T : TChannel, new() => ChannelFactory(() => new T());

    /// <summary>Sets an option on each channel made; a null value removes it.</summary>
    public TBootstrapper Option<T>(ChannelOption<T> option, T? value)
    {
        ArgumentNullException.ThrowIfNull(option);
        // A null value drops the entry, so Option(opt, 5) followed by Option(opt, null) leaves
        // nothing to apply; a non-null value is captured in the closure and applied to every later
        // channel.
        if (value is null) _options.TryRemove(option, out _);
        else _options[option] = config => config.SetOption(option, value);
        return (TBootstrapper)this;
    }

    public virtual TBootstrapper Validate()
    {
        // The handler is not required; Init simply skips it when unset.
        if (_group == null)
            throw new InvalidOperationException("group not set");
        if (_channelFactory == null)
            throw new InvalidOperationException("channel or channelFactory not set");
        return (TBootstrapper)this;
    }

    public abstract TBootstrapper Clone();

    /// <summary>Adds the handler and applies the options to a new channel before it is registered.</summary>
    protected virtual void Init(TChannel channel)
    {
        // The handler is added before the options are applied, and options are applied only when
        // the channel has a configuration; dictionary order is unspecified, so options must not
        // depend on each other.
        if (_handler != null)
            channel.Pipeline.AddLast(_handler);
        if (channel.Configuration is { } config)
        {
            foreach (var apply in _options.Values)
                apply(config);
        }
    }

    protected async Task<TChannel> InitAndRegisterAsync()
    {
        // The null-forgiving operators rely on Validate having run first, as StartAsync does.
        var channel = _channelFactory!();
        try
        {
            Init(channel);
            await _group!.GetNext().RegisterAsync(channel).ConfigureAwait(false);
        }
        catch
        {
            // A registered channel gets a normal close and an unregistered one a forced close; the
            // original exception is then rethrown to the caller.
            if (channel.Registered) await channel.CloseAsync().ConfigureAwait(false);
            else channel.CloseForcibly();
            throw;
        }
        return channel;
    }

    public override string ToString()
        => $"{GetType().Name}(group: {_group?.GetType().Name}, handler: {_handler?.GetType().Name}, options: {_options.Count})";
}

/// <summary>
/// A bootstrapper that starts one channel at a time: <see cref="StartAsync"/> hands back the
/// channel, <see cref="StopAsync"/> closes it.
/// </summary>
public abstract class ChannelBootstrapper<TBootstrapper, TChannel> : AbstractBootstrapper<TBootstrapper, TChannel>, IChannelBootstrapper
    where TBootstrapper : ChannelBootstrapper<TBootstrapper, TChannel>
    where TChannel : IChannel
{
    /// <summary>
    /// Holds only the channel from the latest StartAsync.
    /// </summary>
    private TChannel? _channel;

    protected ChannelBootstrapper()
    {
    }

    protected ChannelBootstrapper(ChannelBootstrapper<TBootstrapper, TChannel> bootstrapper) : base(bootstrapper)
    {
    }

    public async Task<TChannel> StartAsync()
    {
        Validate();
        var channel = await InitAndRegisterAsync().ConfigureAwait(false);
        _channel = channel;
        return channel;
    }

    Task IChannelBootstrapper.StartAsync() => StartAsync();

    public Task StopAsync()
    {
        var channel = _channel;
        // Cleared before closing, so a second StopAsync finds nothing and returns a completed
        // task.
        _channel = default;
        return channel?.CloseAsync() ?? Task.CompletedTask;
    }

    /// <summary>
    /// Blocks the calling thread until the close finishes.
    /// </summary>
    public void Dispose() => StopAsync().GetAwaiter().GetResult();
}
