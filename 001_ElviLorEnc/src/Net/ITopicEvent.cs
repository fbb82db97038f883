/*
 * Exposes inconsistent-topic status notifications as an internal observable.
 */
using System;

using Rti.Dds.Core.Status;

namespace ElviLor.Enc.Net;

internal interface ITopicEvent
{
    IObservable<InconsistentTopicStatus> OnInconsistentTopic { get; }
}
