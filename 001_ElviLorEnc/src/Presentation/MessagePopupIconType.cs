/*
 * Popup icon choices; None is 0, the default value.
 */
namespace ElviLor.Enc.Presentation {
    public enum MessagePopupIconType { None, Warning, Error, Info }
}
