namespace ElviLor.Enc.Presentation;

/// <summary>
/// Provides a way to register navigation event handlers.
/// </summary>
/// <remarks>
/// Implement this interface or use the existing DefaultNavigationEvents class to provide event subscription for navigation.
/// </remarks>
public interface INavigationEvents
{
    /// <summary>
    /// Event raised when navigation to a zone occurs.
    /// </summary>
    event EventHandler<ZoneNavigatedEventArgs>? Navigated;
} 
