/*
 * Contract for an object whose Call method returns a value of covariant type T.
 */
namespace ElviLor.Enc.Net
{
    public interface ICallable<out T>
    {
        T Call();
    }
}
