/*
 * Navigates within a named zone; route key and context type default to null.
 */
namespace ElviLor.Enc.Presentation {
    using System;

    public interface IZoneNavigator {
        NavigationResult Navigate(string zoneName, Object routeKey = null, Type contextType = null);
    }
}
