/*
 * Read-only indexer from a DataTemplateKey route to a DataTemplate.
 */
namespace ElviLor.Enc.Presentation {
    using System.Windows;

    public interface IRouteRegistry {
        DataTemplate this[DataTemplateKey routeKey] { get; }
    }
}
