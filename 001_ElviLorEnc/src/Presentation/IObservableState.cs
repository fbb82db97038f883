/*
 * Named state whose change notifications are subscribed to through a disposable subscription.
 */
namespace ElviLor.Enc.Presentation;

public interface IObservableState
{
    string Name { get; }

    IDisposable SubscribeChanged(Action onChanged);
}
