using System.Windows;

namespace ElviLorPresentation
{
    /// <summary>
    /// Each member's underlying short value is read by the string marshalling code, so reordering
    /// members changes which encoding is chosen.
    /// </summary>
    public enum ImageType : short
    {
        bgra,
        rgba,
        bgr,
        rgb,
        argb,
        abgr
    }
    public enum TextEncoding : short
    {
        UTF8,
        unicode,
        ascii
    }
}
