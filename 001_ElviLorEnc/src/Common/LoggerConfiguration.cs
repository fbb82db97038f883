using Microsoft.Extensions.Logging;
using System;

namespace ElviLor.Enc.Common;

/// <summary>
/// 로거 설정을 전역적으로 관리하는 싱글톤 클래스
/// </summary>
public sealed class LoggerConfiguration
{
    private static readonly Lazy<LoggerConfiguration> _instance = new(() => new LoggerConfiguration());
    
    /// <summary>
    /// 로거 설정의 단일 인스턴스
    /// </summary>
    public static LoggerConfiguration Instance => _instance.Value;

    private LoggerTarget _targets = LoggerTarget.Console | LoggerTarget.Debug;
    private LogLevel _minimumLevel = LogLevel.Information;
    private string _logFilePath = "logs/app.log";
    private string _eventLogSourceName = "ElviLor.Application";
    private readonly object _lock = new();

    private LoggerConfiguration()
    {
    }

    /// <summary>
    /// 로거 설정을 정적 초기화
    /// </summary>
    static LoggerConfiguration()
    {
        // Runs before the first Instance access, so loggers are built once with the default
        // settings.
        DefaultLoggerFactory.ReconfigureLoggers();
    }

    /// <summary>
    /// 로그 출력 대상을 설정/조회하는 속성
    /// 설정 시 기존 로거들이 즉시 재구성됩니다
    /// </summary>
    public LoggerTarget Targets
    {
        get { lock (_lock) return _targets; }
        set
        {
            var changed = false;
            // Loggers are rebuilt outside the lock so that rebuilding can read these properties
            // without deadlock.
            lock (_lock)
            {
                if (_targets != value)
                {
                    _targets = value;
                    changed = true;
                }
            }

            if (changed)
                DefaultLoggerFactory.ReconfigureLoggers();
        }
    }

    /// <summary>
    /// 최소 로그 레벨을 설정/조회하는 속성
    /// 설정 시 기존 로거들이 즉시 재구성됩니다
    /// </summary>
    public LogLevel MinimumLevel
    {
        get { lock (_lock) return _minimumLevel; }
        set
        {
            var changed = false;
            lock (_lock)
            {
                if (_minimumLevel != value)
                {
                    _minimumLevel = value;
                    changed = true;
                }
            }

            if (changed)
                DefaultLoggerFactory.ReconfigureLoggers();
        }
    }

    /// <summary>
    /// 파일 로그 경로를 설정/조회하는 속성
    /// 파일 출력이 비활성화 상태인 경우 경로만 저장하고 로거는 유지합니다
    /// </summary>
    public string LogFilePath
    {
        get { lock (_lock) return _logFilePath; }
        set
        {
            var shouldReconfigure = false;
            lock (_lock)
            {
                if (_logFilePath != value)
                {
                    // Null falls back to the default path; unchanged or null-equal values do not
                    // reconfigure.
                    _logFilePath = value ?? "logs/app.log";
                    // With file output off, only the path is stored; it takes effect when File is
                    // enabled.
                    shouldReconfigure = _targets.HasFlag(LoggerTarget.File);
                }
            }
            if (shouldReconfigure)
                DefaultLoggerFactory.ReconfigureLoggers();
        }
    }

    /// <summary>
    /// Event Log 소스 이름을 설정/조회하는 속성
    /// 설정 시 Event Log 로거들이 재구성됩니다
    /// </summary>
    public string EventLogSourceName
    {
        get { lock (_lock) return _eventLogSourceName; }
        set
        {
            var shouldReconfigure = false;
            lock (_lock)
            {
                if (_eventLogSourceName != value)
                {
                    // Null falls back to the default source name.
                    _eventLogSourceName = value ?? "ElviLor.Application";
                    // Loggers are rebuilt only when Event Log output is currently on.
                    shouldReconfigure = _targets.HasFlag(LoggerTarget.EventLog);
                }
            }
            if (shouldReconfigure)
                DefaultLoggerFactory.ReconfigureLoggers();
        }
    }

    /// <summary>
    /// 특정 로그 출력 대상이 활성화되어 있는지 확인합니다
    /// </summary>
    /// <param name="target">확인할 로그 출력 대상</param>
    /// <returns>대상이 활성화되어 있으면 true, 그렇지 않으면 false</returns>
    public bool IsTargetEnabled(LoggerTarget target)
    {
        lock (_lock)
        {
            // For a combined flag, true only if every bit in it is enabled.
            return _targets.HasFlag(target);
        }
    }

    /// <summary>
    /// 로그 출력 대상을 추가합니다
    /// </summary>
    /// <param name="target">추가할 로그 출력 대상</param>
    public void AddTarget(LoggerTarget target)
    {
        var changed = false;
        lock (_lock)
        {
            // Adding a target already on leaves the set unchanged and skips reconfiguration.
            var newTargets = _targets | target;
            if (_targets != newTargets)
            {
                _targets = newTargets;
                changed = true;
            }
        }
        if (changed)
            DefaultLoggerFactory.ReconfigureLoggers();
    }

    /// <summary>
    /// 로그 출력 대상을 제거합니다
    /// </summary>
    /// <param name="target">제거할 로그 출력 대상</param>
    public void RemoveTarget(LoggerTarget target)
    {
        var changed = false;
        lock (_lock)
        {
            // Removing a target that is off changes nothing and skips reconfiguration.
            var newTargets = _targets & ~target;
            if (_targets != newTargets)
            {
                _targets = newTargets;
                changed = true;
            }
        }
        if (changed)
            DefaultLoggerFactory.ReconfigureLoggers();
    }
}
