/*
 * Services a state owner provides: the Dispatcher for state work, disposable registration,
 * changing and changed notifications, validation, and message subscriptions.
 */
using System.Windows.Threading;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// Takes a reducer mapping the current value to a new one and returns a T.
/// </summary>
public delegate T StateUpdater<T>(Func<T, T> reducer);

public interface IStateOwner
{
    Dispatcher StateDispatcher { get; }

    void RegisterStateDisposable(IDisposable disposable);

    void RaiseStatePropertyChanging(string propertyName);

    void RaiseStatePropertyChanged(string propertyName);

    void BroadcastStateChanged<T>(T oldValue, T newValue, string propertyName);

    void ValidateStateProperty(object? value, string propertyName);

    IDisposable RegisterStateMessage<TMessage>(Action<TMessage> handler) where TMessage : class;
}
