/*
 * Disposable, Guid-tagged view model initialized from a service provider.
 */
namespace ElviLor.Enc.Presentation {
    using System;

    public interface IWpfViewModel : IDisposableObject {
        void InitializeDependency(IServiceProvider containerProvider);
    }
}
