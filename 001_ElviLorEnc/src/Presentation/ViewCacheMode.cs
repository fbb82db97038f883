/*
 * View caching choices; Cached is 0 and so is the default value.
 */
namespace ElviLor.Enc.Presentation {
    public enum ViewCacheMode {
        Cached,
        NonCached,
        DependencyInjection
    }
}
