/*
 * Declares an empty interface and two empty classes, one of them an EventArgs.
 */
namespace ElviLor.Enc.Presentation;

public interface IModule { }

public class ModuleDescriptor { }

public class ModuleStateChangedEventArgs : EventArgs { }
