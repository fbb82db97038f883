using System.Collections.Concurrent;
using ElviLor.Enc.Common;
using Omg.Dds.Core;
using System.Reactive.Disposables;
using Microsoft.Extensions.Logging;
using Rti.Dds.Core;

namespace ElviLor.Enc.Net.Transport.Channels.internals
{
    /// <summary>
    /// DDS 인스턴스의 기본 구현을 제공하는 추상 클래스
    /// DDS 엔티티의 생명주기 관리와 리소스 정리를 담당
    /// </summary>
    public abstract class DdsInstance : IDdsInstance, Net.IDdsInstance
    {
        private bool isDisposed;
        /// <summary>
        /// 연결 해제 토큰, 리소스 정리 시 사용됨
        /// </summary>
        protected IDisposable? Token;

        /// <summary>
        /// DDS 엔티티가 조회로 생성되었는지 여부
        /// </summary>
        public bool IsLookupEntity { get; protected set; }

        /// <summary>
        /// The finalizer passes disposing=false, so only DisposeContainedEntities runs; Token is
        /// disposed only on an explicit Dispose.
        /// </summary>
        ~DdsInstance()
        {
            Dispose(false);
        }

        /// <summary>
        /// 리소스 정리 메서드 - 관리/비관리 리소스 정리 및 자식 엔티티 정리
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);  // 이 객체에 대한 가비지 컬렉터의 완료자(finalizer) 호출을 방지
        }

        /// <summary>
        /// Topic 객체가 DisposeContainedEntities 메서드에 의해 정리되어야 하는 경우 상속받은 클래스에서 구현해야 함
        /// </summary>

        protected abstract void DisposeContainedEntities();


        /// <summary>
        /// 실제 리소스 정리를 수행하는 메서드
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // For lookup entities nothing is released, but the instance is still marked disposed,
            // so later calls do nothing.
            if (!isDisposed)
            {
                // 조회로 얻은 엔티티가 아니면(IsLookupEntity == false) 자식 리소스를 먼저 정리
                if (!IsLookupEntity)
                    DisposeContainedEntities();

                // Dispose() 호출 시 disposing이 true
                if(!IsLookupEntity && disposing )
                {
                    /// 엔티티 Dispose 시 등록한 IDisposable 삭제
                    Token?.Dispose();
                    // Cleared so the token cannot be disposed a second time.
                    Token = null;
                }
      
            }
            // Set outside the guard, so a second call, or one after an exception, never repeats
            // the cleanup.
            isDisposed = true;
        }

    }

    /// <summary>
    /// 사전에서 항목을 제거하는 기능을 제공하는 IDisposable 구현체
    /// </summary>
    /// <typeparam name="TKey">사전 키의 타입</typeparam>
    /// <typeparam name="TValue">사전 값의 타입</typeparam>
    file class DictionaryRemovalToken<TKey, TValue> : IDisposable where TKey : notnull
    {
        private readonly ConcurrentDictionary<TKey, TValue> _dictionary;
        private readonly TKey _key;
        private bool _isDisposed;

        /// <summary>
        /// DictionaryRemovalToken의 새 인스턴스를 초기화합니다.
        /// </summary>
        /// <param name="dictionary">항목을 제거할 사전</param>
        /// <param name="key">제거할 항목의 키</param>
        /// <exception cref="ArgumentNullException">dictionary 또는 key가 null인 경우</exception>
        public DictionaryRemovalToken(ConcurrentDictionary<TKey, TValue> dictionary, TKey key)
        {
            // The key is checked too, because removing with a null key would fail when the token
            // is disposed.
            _dictionary = dictionary ?? throw new ArgumentNullException(nameof(dictionary));
            _key = key ?? throw new ArgumentNullException(nameof(key));
        }

        /// <summary>
        /// 토큰을 해제하고 연관된 Topic을 사전에서 제거합니다.
        /// </summary>
        public void Dispose()
        {
            // Only the first Dispose removes the entry; if the key is missing already, TryRemove
            // just returns false.
            if (!_isDisposed)
            {
                _dictionary.TryRemove(_key, out _);
                _isDisposed = true;
            }
        }
    }


    /// <summary>
    /// IDDSEntity 구현체의 기본 클래스입니다.
    /// </summary>
    /// <typeparam name="TInstance">구체적인 IDdsInstance 구현 타입입니다.</typeparam>
    /// <typeparam name="TKey">IDDSEntity의 키 타입입니다. 각 도메인 인스턴스의 고유 식별자로 사용됩니다.</typeparam>
    /// <typeparam name="TEntity">DDS 엔터티 타입입니다.</typeparam>
    public abstract class DdsInstance<TInstance, TKey, TEntity> : DdsInstance, IDdsInstance<TInstance, TKey, TEntity>
        where TInstance : DdsInstance<TInstance, TKey, TEntity>
        where TEntity : Entity
    {
        /// <summary>
        /// Sentinel for an unknown domain, the same -1 used when no participant domain can be read.
        /// </summary>
        public const int INVALID_DOMAIN_ID = -1;

        /// <summary>
        /// DDS 엔터티의 고유 키.
        /// </summary>
        public abstract TKey Key { get; init; }

        /// <summary>
        /// 로깅을 담당하는 인터페이스의 보호된 속성입니다.
        /// </summary>
        protected IInternalLogger Logger { get; init; } = null!;

        /// <summary>
        /// 타입이 TEntity인 ddsEntity 인터페이스의 엔터티입니다.
        /// </summary>
        public TEntity Entity { get; internal set; } = null!;

        /// <summary>
        /// 엔터티가 초기화를 했는지 여부를 확인
        /// </summary>
        public bool IsInitialized => Entity != null;
        /// <summary>
        /// Reports false both before initialization and after the entity has been cleared.
        /// </summary>
        public bool Enabled =>  Entity?.Enabled ?? false;

        public void Enable() => Entity?.Enable();

        /// <summary>
        /// 로깅이 활성화되어 있는지 여부.
        /// </summary>
        public bool IsLogging { get; protected set; }

        /// <summary>
        /// DdsEntity 인스턴스를 TEntity 타입의 인스턴스로 암시적으로 변환합니다.
        /// </summary>
        /// <param name="instance">변환할 DdsEntity 인스턴스입니다.</param>
        public static implicit operator TEntity(DdsInstance<TInstance, TKey, TEntity> instance) => instance.Entity ;

        /// <summary>
        /// DdsEntity 인스턴스를 DDS 엔터티로 암시적으로 변환합니다.
        /// </summary>
        /// <param name="instance">변환할 DdsEntity 인스턴스입니다.</param>
        public static implicit operator Entity(DdsInstance<TInstance, TKey, TEntity> instance) => instance.Entity!;
        /// <summary>
        /// Messages are written only while IsLogging is true; otherwise they are dropped.
        /// </summary>
        protected void WriteLog(string message, LogLevel level = LogLevel.Information)
        {
            if (IsLogging) Logger?.Log(level, message);
        }
        protected void WriteExceptionLog(string message, Exception exception)
        {
            if (IsLogging) Logger?.Log(LogLevel.Error, message, exception);
        }
    }

    /// <summary>
    /// DDS Entity 기본 구현체
    /// 호환 가능한 Entity 타입으로 형변환 및 생명주기 관리 기능 제공
    /// </summary>
    public abstract class DdsInstance<TInstance, TKey, TEntity, TEntityQos> : DdsInstance<TInstance, TKey, TEntity>, IDdsInstance<TInstance, TKey, TEntity, TEntityQos>
        where TInstance : DdsInstance<TInstance, TKey, TEntity, TEntityQos>
        where TEntity : Entity
        where TEntityQos : IEquatable<TEntityQos>
    {
        /// <summary>
        /// DDS 엔터티에 설정된 Qos 퀼리티 오브 서비스를 가져옵니다.
        /// </summary>
        public abstract TEntityQos Qos { get; }

        /// <summary>
        /// DDS 엔터티의 Qos 퀼리티 오브 서비스를 설정합니다.
        /// </summary>
        /// <param name="qos">설정할 QoS </param>
        public abstract bool SetQos(TEntityQos qos);

        /// <summary>
        /// DDS 엔터티의 Qos 퀼리티 오브 서비스를 프로필명으로 설정합니다.
        /// </summary>
        /// <param name="profile">설정할 QoS 프로필명</param>
        public abstract bool SetQos(string profile);

    }
}
