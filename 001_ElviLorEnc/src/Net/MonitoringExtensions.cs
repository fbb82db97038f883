using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ElviLor.Enc.Net;

/// <summary>
/// Extension methods for monitored events.
/// </summary>
public static class MonitoringExtensions
{
    /// <summary>
    /// Convert the event to a log string.
    /// </summary>
    /// <param name="source">Event source.</param>
    /// <returns>Log string.</returns>
    public static string ToLog(this IMonitoringEvent source)
    {
        // Uses the default string form of TimeOffset and Event, so the output follows their types'
        // formatting.
        return $"{source.TimeOffset} {source.Event}";
    }

    /// <summary>
    /// Convert the event list to a log string.
    /// </summary>
    /// <param name="source">Event source list.</param>
    /// <returns>Log string.</returns>
    public static string ToLog(this IEnumerable<IMonitoringEvent> source)
    {
        // One event per line. TrimEnd drops the final newline, and an empty list yields an empty
        // string.
        return source
            .Aggregate(
                new StringBuilder(),
                (s, v) => s.AppendLine(v.ToLog()))
            .ToString()
            .TrimEnd();
    }

    /// <summary>
    /// Convert the queued message to a log string.
    /// </summary>
    /// <param name="source">Message source.</param>
    /// <returns>Log string.</returns>
    public static string ToLog(this IMonitoringMessage source)
    {
        // Field order is fixed: time, channel, pub, sub, type, separated by single spaces.
        return $"{source.TimeOffset} {source.Channel} {source.Pub} {source.Sub} {source.Type}";
    }

    /// <summary>
    /// Convert the queued message list to a log string.
    /// </summary>
    /// <param name="source">Message source.</param>
    /// <returns>Log string.</returns>
    public static string ToLog(this IEnumerable<IMonitoringMessage> source)
    {
        // Same layout as the event list: entries are newline-joined, trailing whitespace is
        // trimmed, and empty input gives an empty string.
        return source
            .Aggregate(
                new StringBuilder(),
                (s, v) => s.AppendLine(v.ToLog()))
            .ToString()
            .TrimEnd();
    }
}
