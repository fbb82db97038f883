/*
 * Display choice for a radar track, image or line, stored as a uint.
 */
namespace ElviLorPresentation
{
    public enum RadarDisplayType : uint
    {
        Image = 0,

        Line = 1,
    }
}
