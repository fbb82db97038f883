/*
 * Turns data-reader status events and sample arrival into Rx observables, and builds query
 * conditions for a reader. When the wrapper holds no reader, each method returns an empty
 * sequence, or null for conditions. Otherwise every subscriber gets its own event handler, which
 * is detached when the subscription is disposed. DataAvailable takes the samples, clones them if
 * asked, and pushes each one to the observer and to an optional channel pipeline. The buffered and
 * throttled variants add Rx operators on top of that stream.
 */
using System.Reactive.Linq;
using Rti.Dds.Core.Status;
using Rti.Dds.Subscription;

namespace ElviLor.Enc.Net.Extensions;

public static class DataReaderEventExtensions
{
	public static IObservable<(AnyDataReader Reader, SubscriptionMatchedStatus)> SubscriptionMatched(
		this IDataReader reader)
	{
		// A missing reader yields a sequence that completes at once with no values, rather than
		// throwing.
		if (reader.Reader is not { } entity) return Observable.Empty<(AnyDataReader, SubscriptionMatchedStatus)>();

		// Observable.Create runs this for each subscriber, and the returned action removes that
		// subscriber's handler on dispose; only OnNext is ever called, so the sequence never ends
		// by itself.
		return Observable.Create<(AnyDataReader, SubscriptionMatchedStatus)>(observer =>
		{
			SubscriptionMatchedEventHandler handler = (r, status) => { observer.OnNext((r, status)); };

			reader.Reader.SubscriptionMatched += handler;
			return () => { entity.SubscriptionMatched -= handler; };
		});
	}

	public static IObservable<(AnyDataReader Reader, RequestedDeadlineMissedStatus)> RequestedDeadlineMissed(
		this IDataReader reader)
	{
		if (reader.Reader is not { } entity) return Observable.Empty<(AnyDataReader, RequestedDeadlineMissedStatus)>();

		return Observable.Create<(AnyDataReader, RequestedDeadlineMissedStatus)>(observer =>
		{
			RequestedDeadlineMissedEventHandler handler = (r, status) => { observer.OnNext((r, status)); };

			reader.Reader.RequestedDeadlineMissed += handler;
			return () => { entity.RequestedDeadlineMissed -= handler; };
		});
	}

	public static IObservable<(AnyDataReader Reader, RequestedIncompatibleQosStatus)> RequestedIncompatibleQos(
		this IDataReader reader)
	{
		if (reader.Reader is not { } entity) return Observable.Empty<(AnyDataReader, RequestedIncompatibleQosStatus)>();

		return Observable.Create<(AnyDataReader, RequestedIncompatibleQosStatus)>(observer =>
		{
			RequestedIncompatibleQosEventHandler handler = (r, status) => { observer.OnNext((r, status)); };

			reader.Reader.RequestedIncompatibleQos += handler;
			return () => { entity.RequestedIncompatibleQos -= handler; };
		});
	}

	public static IObservable<(AnyDataReader Reader, SampleLostStatus)> SampleLost(this IDataReader reader)
	{
		if (reader.Reader is not { } entity) return Observable.Empty<(AnyDataReader, SampleLostStatus)>();

		return Observable.Create<(AnyDataReader, SampleLostStatus)>(observer =>
		{
			SampleLostEventHandler handler = (r, status) => { observer.OnNext((r, status)); };

			reader.Reader.SampleLost += handler;
			return () => { entity.SampleLost -= handler; };
		});
	}

	public static IObservable<(AnyDataReader Reader, SampleRejectedStatus)> SampleRejected(this IDataReader reader)
	{
		if (reader.Reader is not { } entity) return Observable.Empty<(AnyDataReader, SampleRejectedStatus)>();

		return Observable.Create<(AnyDataReader, SampleRejectedStatus)>(observer =>
		{
			SampleRejectedEventHandler handler = (r, status) => { observer.OnNext((r, status)); };

			reader.Reader.SampleRejected += handler;
			return () => { entity.SampleRejected -= handler; };
		});
	}

	/// <summary>
	/// Gives null without a reader; otherwise the expression and parameters become a Filter, and
	/// the condition is created on the reader with the given data state.
	/// </summary>
	public static QueryCondition? CreateQueryCondition(this IDataReader reader, string expression,
		Omg.Dds.Subscription.DataState state, params string[] parameters)
	{
		if (reader.Reader is null) return null;

		var filter = new Filter(expression, parameters);
		return reader.Reader.CreateQueryCondition(filter, state);
	}

	public static QueryCondition? CreateQueryCondition(this IDataReader reader, string expression,
		Omg.Dds.Subscription.DataState state, IEnumerable<string> parameters)
	{
		if (reader.Reader is null) return null;

		var filter = new Filter(expression, parameters);
		return reader.Reader.CreateQueryCondition(filter, state);
	}

	/// <summary>
	/// DataState.Any leaves the expression as the only thing restricting which samples match.
	/// </summary>
	public static QueryCondition? CreateQueryCondition(this IDataReader reader, string expression,
		params string[] parameters)
	{
		return CreateQueryCondition(reader, expression, Omg.Dds.Subscription.DataState.Any, parameters);
	}

	/// <summary>
	/// Null samples are dropped; a kept sample reaches the observer first and the channel pipeline
	/// second.
	/// </summary>
	private static void ProcessSample<TSample>(TSample? sample, IObserver<TSample> observer, IChannel? channel)
		where TSample : class, IEquatable<TSample>
	{
		if (sample is null)
			return;

		observer.OnNext(sample);

		if (channel != null) channel.Pipeline?.FireChannelRead(sample);
	}

	public static IObservable<T> DataAvailable<T>(this IDataReader reader, IChannel? channel = null,
		bool isNewSample = true,
		QueryCondition? condition = null,
		CancellationToken token = default)
		where T : class, IEquatable<T>, new()
	{
		if (reader.Reader is not DataReader<T> typedReader)
			return Observable.Empty<T>();

		return Observable.Create<T>(observer =>
		{
			// Runs on every data-available notification. Take removes the matching samples from
			// the reader's cache, so each sample is delivered once.
			DataAvailableEventHandler handler = r =>
			{
				try
				{
					// After cancellation, later notifications return without taking samples, but
					// the handler stays attached until disposal.
					if (token.IsCancellationRequested) return;

					Selector<T> selector = typedReader.Select();
					// With a condition, only matching samples are taken; the rest stay in the
					// reader's cache.
					if (condition != null) selector = selector.WithCondition(condition);

					using (var loans = selector.Take())
					{
						// ValidData skips entries whose info carries no data.
						foreach (var sample in loans.ValidData())
							if (sample != null)
							{
								// The loaned samples go back to the reader when the using block
								// disposes the loan, so by default each one is cloned before it
								// leaves; with isNewSample false the loaned object itself is
								// handed out.
								var writeSample = isNewSample ? sample.Clone() : sample;
								if (writeSample != null)
									ProcessSample(writeSample, observer, channel);
							}

						// Fires once per notification after all samples, even when none were
						// taken.
						channel?.Pipeline?.FireChannelReadComplete();
					}
				}
				catch (OperationCanceledException) when (token.IsCancellationRequested)
				{
					// do nothing
				}
				catch (Exception ex)
				{
					// Any other failure ends this subscriber's sequence with the error.
					observer.OnError(ex);
				}
			};

			reader.Reader.DataAvailable += handler;
			return System.Reactive.Disposables.Disposable.Create(() => { typedReader.DataAvailable -= handler; });
		});
	}

	/// <summary>
	/// Buffer gathers values over each bufferTime window. Empty windows are dropped, and each batch
	/// is flattened back, so values arrive in bursts at window ends in their original order.
	/// </summary>
	public static IObservable<T> DataAvailableBuffered<T>(this IDataReader reader,
		TimeSpan bufferTime,
		IChannel? channel = null,
		bool isNewSample = true,
		QueryCondition? condition = null,
		CancellationToken token = default)
		where T : class, IEquatable<T>, new()
	{
		return DataAvailable<T>(reader, channel, isNewSample, condition, token)
			.Buffer(bufferTime)
			.Where(buffer => buffer.Any())
			.SelectMany(buffer => buffer);
	}

	/// <summary>
	/// Throttle emits a value only after throttleTime passes with no newer one; for example,
	/// samples at 0, 50 and 80 ms with 100 ms yield only the 80 ms sample, at 180 ms.
	/// </summary>
	public static IObservable<T> DataAvailableThrottled<T>(this IDataReader reader,
		TimeSpan throttleTime,
		IChannel? channel = null,
		bool isNewSample = true,
		QueryCondition? condition = null,
		CancellationToken token = default)
		where T : class, IEquatable<T>, new()
	{
		return DataAvailable<T>(reader, channel, isNewSample, condition, token)
			.Throttle(throttleTime);
	}

	/// <summary>
	/// Each batch is flattened at one instant, so Throttle keeps only its last sample. With
	/// bufferTime 1 s and throttleTime 200 ms, that is the last sample of each non-empty window,
	/// 200 ms after the window closes.
	/// </summary>
	public static IObservable<T> DataAvailableBufferedAndThrottled<T>(this IDataReader reader,
		TimeSpan bufferTime,
		TimeSpan throttleTime,
		IChannel? channel = null,
		bool isNewSample = true,
		QueryCondition? condition = null,
		CancellationToken token = default)
		where T : class, IEquatable<T>, new()
	{
		return DataAvailable<T>(reader, channel, isNewSample, condition, token)
			.Buffer(bufferTime)
			.Where(buffer => buffer.Any())
			.SelectMany(buffer => buffer)
			.Throttle(throttleTime);
	}
}
