/*
 * A monitoring unit fed through Update, either with separate fields or with an IMonitoringSample.
 * It publishes events, messages and lists of stats as observables. Its configuration methods
 * return the unit, so the SW code, rules per type, logging actions and a period factory can be set
 * in a chain.
 */
using System;
using System.Collections.Generic;

namespace ElviLor.Enc.Net;

public interface IMonitoringUnit
{
    IObservable<IMonitoringEvent> Events { get; }
    IObservable<IMonitoringMessage> Messages { get; }
    IObservable<List<IMonitoringStats>> Stats { get; }

    int SWCode { get; }
    void Update(PubSubType pubSub, DateTimeOffset timeOffset, ChannelType channel, int domain, object sample);
    void Update(IMonitoringSample sample);
    void ClearStats();

    IMonitoringUnit ChangeSWCode(int swCode);
    IMonitoringUnit AddRule(Type type, IMonitoringRule rule);
    IMonitoringUnit RemoveRule(Type type);
    IMonitoringUnit AddLogging(Action<IMonitoringStats> logging);
    IMonitoringUnit PeriodFactory(Func<Type, TimeSpan> factory);
}
