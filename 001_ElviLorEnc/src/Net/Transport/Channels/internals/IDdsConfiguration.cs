/*
 * Internal contract whose WithQos takes a profile name and returns T; T is covariant, so it
 * appears only as output.
 */
namespace ElviLor.Enc.Net.Transport.Channels.internals {
    interface IDdsConfiguration<out T> {
        T WithQos(string profile);
    }
}
