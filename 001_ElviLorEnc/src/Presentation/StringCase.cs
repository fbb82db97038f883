/*
 * Two letter-case choices; Upper is 0, so it is the default value.
 */
namespace ElviLor.Enc.Presentation {
    public enum StringCase { Upper, Lower }
}
