/*
 * Pairs a content value with a recipient and an optional sender endpoint. Disposing the envelope
 * disposes the content when it is IDisposable.
 */
using System;
using System.Net;

namespace ElviLor.Enc.Net.Codecs;

/// <summary>
/// IAddressedEnvelope의 구현체
/// </summary>
public class DefaultAddressedEnvelope<T>(T content, EndPoint recipient) : IAddressedEnvelope<T>
{
    public DefaultAddressedEnvelope(T content, EndPoint sender, EndPoint recipient)
        : this(content, recipient)
    {
        Sender = sender;
    }

    public T Content { get; } = content;

    public EndPoint Sender { get; }

    public EndPoint Recipient { get; } = recipient;

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only the Dispose() path passes true; with false nothing is released.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposing)
        {
            return;
        }

        if (Content is IDisposable disposable)
        {
            disposable.Dispose();
        }
    }
}
