/*
 * Disposable object carrying a settable Guid identity.
 */
namespace ElviLor.Enc.Presentation {
    using System;

    public interface IDisposableObject : IDisposable {
        Guid Guid { get; set; }
    }
}
