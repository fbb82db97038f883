/*
 * Internal registry whose Register returns the registry, so registrations can be chained.
 */
namespace ElviLor.Enc.Presentation {
    interface IMappingRegistry {
        IMappingRegistry Register(IMappingConfiguration configuration);
    }
}
