using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ElviLor.Enc.Common;

/// <summary>
/// 데이터 관련 확장 메서드
/// </summary>
public static class DataExtensions
{
    /// <summary>
    /// 개체의 깊은 복사본을 생성합니다
    /// </summary>
    /// <typeparam name="T">복사할 개체의 타입</typeparam>
    /// <param name="source">복사할 원본 개체</param>
    /// <returns>원본 개체의 깊은 복사본</returns>
    /// <exception cref="ArgumentNullException">원본 개체가 null인 경우</exception>
    public static T Clone<T>(this T source) where T : class, new()
    {
        ArgumentNullException.ThrowIfNull(source);

        // Uses the runtime type, so a derived instance is copied as its own type, not just T.
        var type = source.GetType();
        // A type without a public copy constructor is copied through JSON.
        if (type.GetConstructor([type]) is null)
            return (T)JsonSerializer.Deserialize(JsonSerializer.Serialize(source, type), type)!;
        return (T)new ConstructorBuilder(type)
            .Arguments(type)
            .BindingFlags(BindingFlags.Public | BindingFlags.Instance)
            .Create(source);
    }
}
