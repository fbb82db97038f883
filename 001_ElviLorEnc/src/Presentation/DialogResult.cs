/*
 * Dialog outcomes; None is 0, the default for an unset value.
 */
namespace ElviLor.Enc.Presentation {
    public enum DialogResult {
        None,
        Yes,
        No
    }
}
