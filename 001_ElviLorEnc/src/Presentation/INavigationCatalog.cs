/*
 * Exposes the list of navigation routes and an event raised when it changes.
 */
namespace ElviLor.Enc.Presentation;

public interface INavigationCatalog
{
    event EventHandler? RoutesChanged;

    IReadOnlyList<NavigationCatalogEntry> Routes { get; }
}
