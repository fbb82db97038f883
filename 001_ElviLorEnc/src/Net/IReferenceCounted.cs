namespace ElviLor.Enc.Net;

/// <summary>
/// An object that holds its resources until every reference taken with <see cref="Retain"/> has
/// been given back with <see cref="Release"/> (or <see cref="IDisposable.Dispose"/>).
/// </summary>
public interface IReferenceCounted : IDisposable
{
    /// <summary>Current number of references; 0 once released.</summary>
    int ReferenceCount { get; }

    /// <summary>Takes one more reference and returns the new count.</summary>
    int Retain();

    /// <summary>Gives back one reference; true when the count reached 0 and the object was freed.</summary>
    bool Release();
}
