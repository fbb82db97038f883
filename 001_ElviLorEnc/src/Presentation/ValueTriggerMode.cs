/*
 * Chooses whether a trigger acts on a true value, a false value, or any change.
 */
namespace ElviLor.Enc.Presentation;

public enum ValueTriggerMode
{
    OnTrue,
    OnFalse,
    OnChange,
}
