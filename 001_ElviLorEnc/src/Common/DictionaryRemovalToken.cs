using System.Collections.Concurrent;

namespace ElviLor.Enc.Common;

/// <summary>
/// Dispose 시 딕셔너리에서 자동으로 항목을 제거하는 토큰
/// </summary>
public class DictionaryRemovalToken<TKey, TValue> : DisposableBase where TKey : notnull
{
    private readonly ConcurrentDictionary<TKey, TValue> _dictionary;
    private readonly TKey _key;
    private readonly Action<TKey, TValue>? _onRemoved;

    /// <summary>
    /// 항목이 제거되었는지 여부
    /// </summary>
    public bool WasRemoved { get; private set; }

    /// <summary>
    /// DictionaryRemovalToken 생성자
    /// </summary>
    /// <param name="dictionary">항목을 제거할 딕셔너리</param>
    /// <param name="key">제거할 항목의 키</param>
    public DictionaryRemovalToken(ConcurrentDictionary<TKey, TValue> dictionary, TKey key)
        : this(dictionary, key, null)
    {
    }

    /// <summary>
    /// DictionaryRemovalToken 생성자
    /// </summary>
    /// <param name="dictionary">항목을 제거할 딕셔너리</param>
    /// <param name="key">제거할 항목의 키</param>
    /// <param name="onRemoved">항목 제거 후 실행할 콜백 (선택사항)</param>
    public DictionaryRemovalToken(ConcurrentDictionary<TKey, TValue> dictionary, TKey key, Action<TKey, TValue>? onRemoved = null)
    {
        // Key must be non-null because ConcurrentDictionary refuses null keys.
        ArgumentNullException.ThrowIfNull(dictionary, nameof(dictionary));
        ArgumentNullException.ThrowIfNull(key, nameof(key));

        _dictionary = dictionary;
        _key = key;
        _onRemoved = onRemoved;
    }

    /// <summary>
    /// Runs only on synchronous or async dispose, never from the finalizer, because DisposeCore
    /// skips managed cleanup there.
    /// </summary>
    protected override void DisposeManagedResources()
    {
        // If the key was already removed elsewhere, nothing happens and WasRemoved stays false.
        if (_dictionary.TryRemove(_key, out var removedValue))
        {
            WasRemoved = true;
            // The callback runs only for the value this token actually removed.
            _onRemoved?.Invoke(_key, removedValue);
        }
    }
}
