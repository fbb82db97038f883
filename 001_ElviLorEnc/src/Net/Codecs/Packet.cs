/*
 * Base classes for packet objects with a sequential, byte-packed layout. The one-parameter level
 * creates a header instance at construction. The two-parameter level counts two packets equal when
 * they share a runtime type, have equal headers and EqualsOverride agrees.
 */
using System;
using System.Runtime.InteropServices;

namespace ElviLor.Enc.Net.Codecs;

[Serializable]
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public abstract class Packet
{
    protected Packet()
    {
    }

    protected abstract void OnInitializeHeader();
}

[Serializable]
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public abstract class Packet<THeader> : Packet where THeader : new()
{
    public THeader HEADER;

    protected Packet() : base()
    {
        this.HEADER = new THeader();
    }

    /// <summary>
    /// Runs the subclass's OnInitializeHeader; constructors do not call it, so the caller must.
    /// </summary>
    public void InitializeHeader()
    {
        OnInitializeHeader();
    }
}

[Serializable]
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public abstract class Packet<THeader, TPacket> : Packet<THeader>, IEquatable<Packet<THeader, TPacket>>
    where THeader : new() where TPacket : Packet
{
    protected Packet()
    {
    }

    public virtual bool CopyTo(ref TPacket packet)
    {
        return true;
    }

    protected virtual bool EqualsOverride(Packet<THeader, TPacket> other)
    {
        return true;
    }

    public bool Equals(Packet<THeader, TPacket> other)
    {
        // Null on either side, or a null header on either side, gives false.
        if ((other == null) || (this.HEADER == null) || (other.HEADER == null)) { return false; }
        // A different runtime type gives false even when the headers are equal.
        if (GetType() != other.GetType()) { return false; }
        return this.HEADER.Equals(other.HEADER) && EqualsOverride(other);
    }

    public override bool Equals(object obj) =>
        obj is Packet<THeader, TPacket> other && Equals(other);

    /// <summary>
    /// The hash mixes the runtime type and the header, the same two values Equals requires to
    /// match.
    /// </summary>
    public override int GetHashCode() =>
        HashCode.Combine(GetType(), HEADER);
}
