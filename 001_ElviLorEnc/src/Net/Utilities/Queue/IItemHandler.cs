/*
 * Named asynchronous handler that processes one TIn input per call.
 */
namespace ElviLor.Enc.Net.Utilities.Queue {
    using System.Threading.Tasks;

    public interface IItemHandler<TIn> {
        string Name { get; }
        Task ProcessAsync(TIn input);
    }
}
