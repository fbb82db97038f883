/*
 * Declares three empty classes; the last derives from EventArgs and carries no data.
 */
namespace ElviLor.Enc.Presentation;

public class NavigationResult { }

public class NavigationCatalogEntry { }

public class ZoneNavigatedEventArgs : EventArgs { }
