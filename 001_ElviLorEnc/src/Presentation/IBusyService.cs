/*
 * Observable busy indicator with an optional message; Begin starts a busy scope returned as an
 * IDisposable.
 */
using System.ComponentModel;
using System.Windows;
using CommunityToolkit.Mvvm.Messaging;

namespace ElviLor.Enc.Presentation;

public interface IBusyService : INotifyPropertyChanged
{
    bool IsBusy { get; }

    string? Message { get; }

    IDisposable Begin(string? message = null);
}
