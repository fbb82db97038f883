/*
 * Two popup kinds; Confirm, declared first, is 0, the default value.
 */
namespace ElviLor.Enc.Presentation {
    public enum MessagePopupType { Confirm, YesNo }
}
