/*
 * Turns the events of the DDS data writer held by an IDataWriter into Rx observables. It also
 * forwards written values both to that writer and to an optional channel pipeline. Each event
 * method builds a cold observable with Observable.Create. Every subscription attaches its own
 * handler, which pushes a tuple of the sender and the event argument, and disposing the
 * subscription detaches that handler. When Writer is null at call time, the method returns
 * Observable.Empty, which completes at once; otherwise the stream only calls OnNext, never
 * OnCompleted or OnError. The write and flush helpers do nothing to the writer when Writer is
 * null.
 */
using Rti.Dds.Core;
using Rti.Dds.Core.Status;
using Rti.Dds.Publication;
using System;
using System.Reactive.Linq;
using ElviLor.Enc.Common;

namespace ElviLor.Enc.Net.Extensions
{
    public static class DataWriterEventExtensions
    {
        /// <summary>
        /// 데이터 작성자의 생존성이 상실되었을 때 발생
        /// </summary>
        public static IObservable<(AnyDataWriter Writer, LivelinessLostStatus Status)> LivelinessLost(this IDataWriter writer)
        {
            // The check runs when this method is called, not at subscription. A Writer that
            // becomes non-null later still leaves callers with the empty stream returned here.
            if (writer.Writer is not { } entity)
            {
                return Observable.Empty<(AnyDataWriter, LivelinessLostStatus)>();
            }
            return Observable.Create<(AnyDataWriter, LivelinessLostStatus)>(observer =>
            {
                // OnNext runs synchronously inside the event invocation, on whichever thread
                // raises the event.
                LivelinessLostEventHandler handler = (w, status) =>
                {
                    observer.OnNext((w, status));
                };
                writer.Writer.LivelinessLost += handler;
                // The returned action is the unsubscribe, from the writer captured above.
                return () => entity.LivelinessLost -= handler;
            });
        }

        /// <summary>
        /// 데이터 작성자가 응용 프로그램 수준의 확인(ACK) 를 받았을 때 발생
        /// </summary>
        public static IObservable<(AnyDataWriter Writer, AcknowledgmentInfo Info)> ApplicationAcknowledgementReceived(this IDataWriter writer)
        {
            if (writer.Writer is not { } entity)
            {
                return Observable.Empty<(AnyDataWriter, AcknowledgmentInfo)>();
            }
            return Observable.Create<(AnyDataWriter, AcknowledgmentInfo)>(observer =>
            {
                ApplicationAcknowledgementReceivedEventHandler handler = (w, info) =>
                {
                    observer.OnNext((w, info));
                };
                // Each subscriber adds a separate handler, so two subscriptions mean two OnNext
                // calls for every acknowledgement event.
                writer.Writer.ApplicationAcknowledgementReceived += handler;
                return () => entity.ApplicationAcknowledgementReceived -= handler;
            });
        }

        /// <summary>
        /// 데이터 작성자 내부에 대체본을 놓았을 때 발생
        /// </summary>
        public static IObservable<(AnyDataWriter Writer, InstanceHandle Handle)> InstanceReplaced(this IDataWriter writer)
        {
            if (writer.Writer is not { } entity)
            {
                return Observable.Empty<(AnyDataWriter, InstanceHandle)>();
            }
            return Observable.Create<(AnyDataWriter, InstanceHandle)>(observer =>
            {
                // The InstanceHandle from the event is passed through unchanged as the second
                // tuple item.
                InstanceReplacedEventHandler handler = (w, handle) =>
                {
                    observer.OnNext((w, handle));
                };
                writer.Writer.InstanceReplaced += handler;
                return () => entity.InstanceReplaced -= handler;
            });
        }

        /// <summary>
        /// 데이터 작성자가 제공된 deahline 설정을 놓쳤을 때 발생
        /// </summary>
        public static IObservable<(AnyDataWriter Writer, OfferedDeadlineMissedStatus Status)> OfferedDeadlineMissed(this IDataWriter writer)
        {
            if (writer.Writer is not { } entity)
            {
                return Observable.Empty<(AnyDataWriter, OfferedDeadlineMissedStatus)>();
            }
            return Observable.Create<(AnyDataWriter, OfferedDeadlineMissedStatus)>(observer =>
            {
                OfferedDeadlineMissedEventHandler handler = (w, status) =>
                {
                    observer.OnNext((w, status));
                };
                // Each disposal removes only the handler created for its own subscription, so the
                // other subscribers keep receiving events.
                writer.Writer.OfferedDeadlineMissed += handler;
                return () => entity.OfferedDeadlineMissed -= handler;
            });
        }

        /// <summary>
        /// 데이터 작성자가 이전에 호환 가능한 것으로 확인된 QosPolicyels에 대한 요구 사항을 위반 했을 때 발생
        /// </summary>
        public static IObservable<(AnyDataWriter Writer, OfferedIncompatibleQosStatus Status)> OfferedIncompatibleQos(this IDataWriter writer)
        {
            if (writer.Writer is not { } entity)
            {
                return Observable.Empty<(AnyDataWriter, OfferedIncompatibleQosStatus)>();
            }
            return Observable.Create<(AnyDataWriter, OfferedIncompatibleQosStatus)>(observer =>
            {
                OfferedIncompatibleQosEventHandler handler = (w, status) =>
                {
                    observer.OnNext((w, status));
                };
                // Follows the same attach-on-subscribe, detach-on-dispose pattern as the methods
                // above.
                writer.Writer.OfferedIncompatibleQos += handler;
                return () => entity.OfferedIncompatibleQos -= handler;
            });
        }

        /// <summary>
        /// 출판 또는 구독과 관련되어 있을 때 발생
        /// </summary>
        public static IObservable<(AnyDataWriter Writer, PublicationMatchedStatus Status)> PublicationMatched(this IDataWriter writer)
        {
            if (writer.Writer is not { } entity)
            {
                return Observable.Empty<(AnyDataWriter, PublicationMatchedStatus)>();
            }
            return Observable.Create<(AnyDataWriter, PublicationMatchedStatus)>(observer =>
            {
                PublicationMatchedEventHandler handler = (w, status) =>
                {
                    observer.OnNext((w, status));
                };
                // A subscription made after a match has already happened receives only later
                // events; nothing is replayed.
                writer.Writer.PublicationMatched += handler;
                return () => entity.PublicationMatched -= handler;
            });
        }

        /// <summary>
        /// 데이터 작성자가 독자가 활성 또는 비활성화되었음을 발견했을 때 발생
        /// </summary>
        public static IObservable<(AnyDataWriter Writer, ReliableReaderActivityChangedStatus Status)> ReliableReaderActivityChanged(this IDataWriter writer)
        {
            if (writer.Writer is not { } entity)
            {
                return Observable.Empty<(AnyDataWriter, ReliableReaderActivityChangedStatus)>();
            }
            return Observable.Create<(AnyDataWriter, ReliableReaderActivityChangedStatus)>(observer =>
            {
                ReliableReaderActivityChangedEventHandler handler = (w, status) =>
                {
                    observer.OnNext((w, status));
                };
                // The status object from the event is forwarded as given; no filtering or copying
                // happens here.
                writer.Writer.ReliableReaderActivityChanged += handler;
                return () => entity.ReliableReaderActivityChanged -= handler;
            });
        }


        /// <summary>
        /// RELLIABLE 데이터 작성자의 캐시내 샘플링 수가 상세 정보를 충족했을 때 발생
        /// </summary>
        public static IObservable<(AnyDataWriter Writer, ReliableWriterCacheChangedStatus Status)> ReliableWriterCacheChanged(this IDataWriter writer)
        {
            if (writer.Writer is not { } entity)
            {
                return Observable.Empty<(AnyDataWriter, ReliableWriterCacheChangedStatus)>();
            }
            return Observable.Create<(AnyDataWriter, ReliableWriterCacheChangedStatus)>(observer =>
            {
                ReliableWriterCacheChangedEventHandler handler = (w, status) =>
                {
                    observer.OnNext((w, status));
                };
                // Same per-subscription handler pattern; the handler only exists while a
                // subscription is alive.
                writer.Writer.ReliableWriterCacheChanged += handler;
                return () => entity.ReliableWriterCacheChanged -= handler;
            });
        }


        /// <summary>
        /// 샘플과 연관된 모든 독자가 확인한 샘플을 작성기의 큐에서 제거되었음을 나타냅니다.
        /// </summary>
        public static IObservable<(AnyDataWriter Writer, Cookie Cookie)> SampleRemoved(this IDataWriter writer)
        {
            if (writer.Writer is not { } entity)
            {
                return Observable.Empty<(AnyDataWriter, Cookie)>();
            }
            return Observable.Create<(AnyDataWriter, Cookie)>(observer =>
            {
                // This stream carries the Cookie argument of the event rather than a status
                // object.
                SampleRemovedEventHandler handler = (w, cookie) =>
                {
                    observer.OnNext((w, cookie));
                };
                writer.Writer.SampleRemoved += handler;
                return () => entity.SampleRemoved -= handler;
            });
        }

        /// <summary>
        /// 데이터 작성자가 연결된 독자로부터 서비스 요청을 수락했을 때 발생
        /// </summary>
        /// <remarks>
        /// 이 이벤트는 요청/응답 패턴을 지원하기 위해 구성된 RTI Connext DDS 서비스와 함께 사용됩니다.
        /// </remarks>
        public static IObservable<(AnyDataWriter Writer, ServiceRequestAcceptedStatus Status)> ServiceRequestAccepted(this IDataWriter writer)
        {
            if (writer.Writer is not { } entity)
            {
                return Observable.Empty<(AnyDataWriter, ServiceRequestAcceptedStatus)>();
            }
            return Observable.Create<(AnyDataWriter, ServiceRequestAcceptedStatus)>(observer =>
            {
                ServiceRequestAcceptedEventHandler handler = (w, status) =>
                {
                    observer.OnNext((w, status));
                };
                // Attached per subscription and removed on dispose, exactly as in the other event
                // methods.
                writer.Writer.ServiceRequestAccepted += handler;
                return () => entity.ServiceRequestAccepted -= handler;
            });
        }


        /// <summary>
        /// 데이터 쓰기의 flush 작업을 수행합니다.
        /// </summary>
        public static void Flush(this IDataWriter writer, IDdsChannel? channel = null)
        {
            // With no writer, the channel is not flushed either, even when one is passed.
            if (writer.Writer == null)
            {
                return;
            }
            if (channel != null)
            {
                // The pipeline is flushed before the writer, and a null Pipeline is skipped.
                channel.Pipeline?.Flush();
            }
            writer.Writer.Flush();
        }

        /// <summary>
        /// 입력한 값을 채널 파이프라인과 데이터 작성자에 write 합니다.
        /// (이 매서드는 trigger를 하지 않습니다. flush를 하려면 <see cref="Flush"/> 를 호출 해야 합니다.)
        /// </summary>
        public static void Write(this IDataWriter writer, object? value, IDdsChannel? channel = null)
        {
            if (writer.Writer == null)
            {
                return;
            }
            if (channel != null && channel.Pipeline != null)
            {
                 // The pipeline write is started but not awaited, so the DDS write below runs
                 // without waiting for it. The two writes have no guaranteed order.
                 channel.Pipeline.WriteAsync(value!).SafeFireAndForget();
            }
            // The null-forgiving operator only silences the compiler; a null value is handed to
            // WriteUntyped as is.
            writer.Writer.WriteUntyped(value!);
        }


        /// <summary>
        /// 입력한 값 buffer에 write 합니다.
        /// (이 매서드는 trigger를 하지 않습니다. flush를 하려면 <see cref="Flush"/> 를 호출 해야 합니다.)
        /// </summary>
        public static void Write<TSample>(this IDataWriter writer, TSample value, IDdsChannel? channel = null)
            where TSample : class, IEquatable<TSample>
        {
            if (writer.Writer == null)
            {
                return;
            }
            if (channel != null && channel.Pipeline != null)
            {
                channel.Pipeline.WriteAsync(value!).SafeFireAndForget();
            }
            // Only a writer whose runtime type is DataWriter<TSample> gets the sample. Any other
            // writer type, or a null value, is skipped silently, even though the pipeline may
            // already have received the value.
            if (writer.Writer is DataWriter<TSample> typedWriter)
            {
                if (value != null)
                {
                    typedWriter.Write(value);
                }
            }
        }

        /// <summary>
        /// 입력한 값을 write 한 후 flush 합니다.
        /// </summary>
        public static void WriteAndFlush(this IDataWriter writer, object? value, IDdsChannel? channel = null)
        {
            // Write and Flush are called without the channel, so the pipeline receives the value
            // only once, through WriteAndFlushAsync below. That pipeline step runs even when
            // Writer is null.
            Write(writer, value);
            Flush(writer);
            if (channel != null)
            {
                channel.Pipeline?.WriteAndFlushAsync(value!).SafeFireAndForget();
            }
        }
    }
}
