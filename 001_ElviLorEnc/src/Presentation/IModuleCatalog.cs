/*
 * Enumerable module collection; each AddModule overload, by instance, Type or generic argument,
 * returns the catalog for chaining.
 */
namespace ElviLor.Enc.Presentation {
    using System;
    using System.Collections;
    using System.Collections.Generic;

    public interface IModuleCatalog : IEnumerable<IModule> {
        IModuleCatalog AddModule(IModule module);
        IModuleCatalog AddModule(Type moduleType);
        IModuleCatalog AddModule<TModule>() where TModule : IModule;
    }
}
