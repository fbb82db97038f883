/*
 * Display states for content; Content is zero, so it is the default value.
 */
namespace ElviLor.Enc.Presentation;

public enum ContentState
{
    Content = 0,

    Loading,

    Empty,

    Error
}
