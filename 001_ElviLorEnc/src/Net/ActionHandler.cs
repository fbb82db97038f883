/*
 * Wraps a named asynchronous delegate as an item handler; ProcessAsync just invokes the delegate
 * and returns its task.
 */
using System;
using System.Threading.Tasks;

using Microsoft.Extensions.DependencyInjection;

using System.Reactive.Linq;

using Rx = System.Reactive.Linq.Observable;

namespace ElviLor.Enc.Net;

public record ActionHandler<TIn>(string Name, Func<TIn, Task> Handler) : IItemHandler<TIn>
{
    public Task ProcessAsync(TIn input) => Handler(input);
}
