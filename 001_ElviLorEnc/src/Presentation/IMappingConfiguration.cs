/*
 * Read-only mapping settings: route name, context type, view name, cache mode and view mode.
 */
namespace ElviLor.Enc.Presentation {
    using System;

    public interface IMappingConfiguration {
        string RouteName { get; }
        Type ContextType { get; }
        string ViewName { get; }
        ViewCacheMode CacheMode { get; }
        ViewMode ViewMode { get; }
    }
}
