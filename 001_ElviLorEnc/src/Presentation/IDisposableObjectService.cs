/*
 * Disposable registry of disposable objects, added and removed by instance, checked by Guid.
 */
namespace ElviLor.Enc.Presentation {
    using System;

    public interface IDisposableObjectService : IDisposable {
        void Add(IDisposableObject disposable);
        bool Exists(Guid guid);
        void Remove(IDisposableObject disposable);
    }
}
