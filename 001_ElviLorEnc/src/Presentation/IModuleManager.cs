namespace ElviLor.Enc.Presentation;

public interface IModuleManager
{
    event EventHandler<ModuleStateChangedEventArgs>? ModuleStateChanged;

    IReadOnlyCollection<ModuleDescriptor> Modules { get; }

    /// <summary>
    /// Returns false when the module fails or is unknown.
    /// </summary>
    Task<bool> InitializeModuleAsync(string moduleName);

    /// <summary>
    /// Adds a new module to the manager, and if the manager is initialized, initializes the module immediately.
    /// </summary>
    Task<bool> AddModuleAsync(IModule module);
}
