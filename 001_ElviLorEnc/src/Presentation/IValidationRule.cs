using System.Collections.Concurrent;

namespace ElviLor.Enc.Presentation;

public interface IValidationRule
{
    /// <summary>
    /// The property this rule validates.
    /// </summary>
    string PropertyName { get; }

    /// <summary>
    /// 비동기 검증. 예외는 실패로 간주합니다.
    /// </summary>
    ValueTask<string?> ValidateAsync(object instance, object? value, CancellationToken token);
} 
