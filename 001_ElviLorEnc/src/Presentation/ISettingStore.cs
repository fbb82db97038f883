/*
 * Key-based typed setting storage; GetValue returns a nullable T for the key.
 */
namespace ElviLor.Enc.Presentation;

public interface ISettingStore
{
    T? GetValue<T>(string key);

    void SetValue<T>(string key, T value);
}
