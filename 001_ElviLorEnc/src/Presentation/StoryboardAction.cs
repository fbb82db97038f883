/*
 * Storyboard commands: begin, stop, pause or resume; None is zero, the default.
 */
namespace ElviLor.Enc.Presentation;

public enum StoryboardAction
{
    None = 0,

    Begin,

    Stop,

    Pause,

    Resume
}
