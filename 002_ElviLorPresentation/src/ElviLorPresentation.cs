/*
 * Declares the pixel channel orders and text encodings that Module1 maps to byte widths and string
 * conversions.
 */
using System.Windows;

namespace ElviLorPresentation
{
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
