using ElviLor.Enc.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElviLor.Enc.Net;

/// <summary>
/// Simulation engine handler.
/// </summary>
public class SimulationEngineHandler : ChannelHandlerAdapter
{
    private readonly List<ISimulationEngine> simulationEngines;
    private readonly ITypeUtil typeUtil;

    /// <summary>
    /// Sharable, so one instance and its engine list can serve several pipelines.
    /// </summary>
    public override bool IsSharable => true;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="typeUtil">Type utility instance.</param>
    public SimulationEngineHandler(ITypeUtil typeUtil)
    {
        this.typeUtil = typeUtil;
        this.simulationEngines = new List<ISimulationEngine>();
    }

    /// <summary>
    /// Register the simulation engine to the channel handler.
    /// </summary>
    /// <param name="engine">Simulation engine.</param>
    /// <returns>This instance.</returns>
    public SimulationEngineHandler Register(ISimulationEngine engine)
    {
        // Duplicates are allowed. An engine registered twice receives every message twice.
        this.simulationEngines.Add(engine);
        return this;
    }

    /// <summary>
    /// Deregister the simulation engine to the channel handler.
    /// </summary>
    /// <param name="engine">Simulation engine.</param>
    /// <returns>This instance.</returns>
    public SimulationEngineHandler Deregister(ISimulationEngine engine)
    {
        // Removes only the first occurrence. An unknown engine is ignored.
        this.simulationEngines.Remove(engine);
        return this;
    }

    /// <summary>
    /// Channel deregister handler event.
    /// </summary>
    /// <param name="context">Channel handler context.</param>
    /// <returns></returns>
    public override Task DeregisterAsync(IChannelHandlerContext context)
    {
        if (context?.Channel != null)
        {
            // Every engine drops this channel before deregistration is passed on.
            foreach (var engine in this.simulationEngines)
            {
                engine.RemoveConnectedDomain(context.Channel);
            }
        }

        return base.DeregisterAsync(context);
    }

    /// <summary>
    /// Message read handler.
    /// </summary>
    /// <param name="context">Channel handler context.</param>
    /// <param name="message">Channel message.</param>
    public override void ChannelRead(IChannelHandlerContext context, object message)
    {
        if (context?.Channel != null)
        {
            // sendSW is computed once per message and shared by all engines.
            var sendSW = this.typeUtil.GetSendSW(message);
            foreach (var engine in this.simulationEngines)
            {
                // For each engine the domain update runs before Read.
                engine.UpdateConnectedDomain(sendSW, context.Channel);
                engine.Read(context.Channel.ChannelType, message, sendSW);
            }
        }
        
        // The message is always passed on, even with no channel or no engines.
        base.ChannelRead(context, message);
    }
}
