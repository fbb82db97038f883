/*
 * Two view modes; Single is 0, the default value.
 */
namespace ElviLor.Enc.Presentation {
    public enum ViewMode {
        Single,
        Selector
    }
}
