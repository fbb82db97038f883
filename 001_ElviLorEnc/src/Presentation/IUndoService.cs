using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Collections;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Threading.Channels;

namespace ElviLor.Enc.Presentation;

public interface IUndoService : INotifyPropertyChanged
{
    /// <summary>
    /// Gets a value indicating whether there are actions available to undo.
    /// </summary>
    bool CanUndo { get; }

    /// <summary>
    /// Gets a value indicating whether there are actions available to redo.
    /// </summary>
    bool CanRedo { get; }

    /// <summary>
    /// Gets a value indicating whether an undo or redo operation is currently being performed.
    /// </summary>
    bool IsPerforming { get; }

    /// <summary>
    /// Configurable history limit. A value of 0 or less disables recording older entries (no limit).
    /// </summary>
    int Limit { get; set; }

    /// <summary>
    /// Gets a command that performs an undo operation.
    /// </summary>
    ICommand UndoCommand { get; }

    /// <summary>
    /// Gets a command that performs a redo operation.
    /// </summary>
    ICommand RedoCommand { get; }

    /// <summary>
    /// Adds an already-performed change to the history.
    /// </summary>
    void Push(IUndoUnit unit);

    /// <summary>
    /// The setter is invoked with oldValue on undo and with newValue on redo.
    /// </summary>
    void PushProperty<T>(Action<T> setter, T oldValue, T newValue, string? description = null);

    /// <summary>
    /// Starts a batch that groups subsequent property changes or unit pushes into a single undo step.
    /// Dispose the returned value to commit the batch. If the batch ends up empty, it will be ignored.
    /// </summary>
    /// <returns>An <see cref="IDisposable"/> that commits the batch when disposed.</returns>
    IDisposable BeginBatch(string? description = null);

    /// <summary>
    /// Attaches to the specified collection and tracks changes to record undo/redo units.
    /// Dispose the returned value to stop tracking.
    /// </summary>
    /// <typeparam name="T">Type of collection items.</typeparam>
    /// <param name="collection">The collection to track for changes.</param>
    /// <param name="description">Optional description applied to the recorded units.</param>
    /// <returns>An <see cref="IDisposable"/> that stops tracking when disposed.</returns>
    IDisposable TrackCollection<T>(System.Collections.Generic.IList<T> collection, string? description = null);

    /// <summary>
    /// Performs an undo operation.
    /// </summary>
    void Undo();

    /// <summary>
    /// Performs a redo operation.
    /// </summary>
    void Redo();

    /// <summary>
    /// Clears undo history.
    /// </summary>
    void Clear();
}
