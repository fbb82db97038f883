/*
 * Navigation failure reasons; None is zero, so it is the default value.
 */
namespace ElviLor.Enc.Presentation;

public enum NavigationFailureReason
{
    None = 0,
    ZoneNotFound,
    ZoneTypeInvalid,
    RouteNotFound,
    ViewModelResolveFailed,
    ViewModelInvalid,
    Cancelled,
    Deferred
}
