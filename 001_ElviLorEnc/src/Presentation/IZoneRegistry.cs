/*
 * Read-only indexer from a zone name to a WPF DependencyObject.
 */
namespace ElviLor.Enc.Presentation {
    using System.Windows;

    public interface IZoneRegistry {
        DependencyObject this[string zoneName] { get; }
    }
}
