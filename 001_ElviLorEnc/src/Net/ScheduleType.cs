/*
 * Three schedule kinds with implicit values: Aperiodic 0, Periodic 1, Defered 2.
 */
namespace ElviLor.Enc.Net {
    public enum ScheduleType { Aperiodic, Periodic, Defered }
}
