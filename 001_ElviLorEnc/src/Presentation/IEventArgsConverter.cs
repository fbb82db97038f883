/*
 * Converts an event value, with an extra parameter, into an object.
 */
namespace ElviLor.Enc.Presentation {
    using System;

    public interface IEventArgsConverter {
        object Convert(object value, object parameter);
    }
}
