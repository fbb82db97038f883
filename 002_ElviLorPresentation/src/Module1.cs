/*
 * Converts managed strings into native string objects, native character pointers back into managed
 * strings, and WPF Color values to and from packed 32-bit ARGB integers. For a string, a temporary
 * unmanaged copy is made through Marshal, passed to AssignString or AssignWString, then freed. A
 * null string returns false and nothing is assigned. ColorToInt puts alpha in the top byte, and
 * IntToColor reads that same layout back.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Media;
using ElviLorPresentation;

internal unsafe partial class Module1
{
    /// <summary>
    /// Any unlisted value falls back to 4 bytes, the same as the alpha formats.
    /// </summary>
    internal static int BytesPerPixel(ImageType type)
    {
        switch (type)
        {
            case ImageType.bgra:
            case ImageType.rgba:
            case ImageType.abgr:
            case ImageType.argb:
                return 4;
            case ImageType.bgr:
            case ImageType.rgb:
                return 3;
            default:
                return 4;
        }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool MarshalAs(string s, std.@string* os)
    {
        if (s == null)
        {
            return false;
        }

        IntPtr lpString = Marshal.StringToHGlobalAnsi(s);
        sbyte* lpstr = (sbyte*)lpString.ToPointer();
        AssignString(os, lpstr);
        // After this call lpstr is invalid, so os must not still point into that buffer.
        Marshal.FreeHGlobal(lpString);
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool MarshalAs(string s, std.wstring* os)
    {
        if (s == null)
        {
            return false;
        }

        IntPtr lpString = Marshal.StringToHGlobalUni(s);
        char* lpstrw = (char*)lpString.ToPointer();
        AssignWString(os, lpstrw);
        Marshal.FreeHGlobal(lpString);
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool MarshalAs(string s, std.@string* os, TextEncoding encoding)
    {
        // Any other value falls through to UTF-8, the same as UTF8 itself.
        if (encoding == TextEncoding.UTF8)
        {
            return MarshalAs(s, os, Encoding.UTF8);
        }
        else
        {
            if (encoding == TextEncoding.unicode)
            {
                return MarshalAs(s, os, Encoding.Unicode);
            }
            else
            {
                if (encoding == TextEncoding.ascii)
                {
                    return MarshalAs(s, os, Encoding.ASCII);
                }
            }
        }

        return MarshalAs(s, os, Encoding.UTF8);
    }

    /// <summary>
    /// A null pointer gives null; otherwise characters are read up to the first zero terminator.
    /// </summary>
    internal static string MarshalAs(sbyte* str)
    {
        string s;
        if (str == null)
        {
            s = null;
        }
        else
        {
            s = new string(str);
        }
        return s;
    }

    internal static string MarshalAs(char* str)
    {
        string s;
        if (str == null)
        {
            s = null;
        }
        else
        {
            s = new string(str);
        }
        return s;
    }

    internal static uint ColorToInt(Color color, double opacity)
    {
        // An opacity outside 0 to 1 counts as 1, so alpha is kept; for example, A=200 with opacity
        // 0.5 gives 100.
        if (opacity < 0.0 || opacity > 1.0)
        {
            opacity = 1.0;
        }
        color.A = (byte)((uint)(color.A * opacity) & 0xFF);
        return ColorToInt(color);
    }

    internal static uint ColorToInt(Color color)
    {
        int result = 0;
        // A fully transparent colour always packs to 0, whatever its RGB values.
        if (color.A != 0)
        {
            // For example, A=FF, R=12, G=34, B=56 packs to 0xFF123456; the int goes negative here,
            // and the uint cast restores the bits.
            result = ((((color.R | (color.A << 8)) << 8) | color.G) << 8) | color.B;
        }
        return (uint)result;
    }

    internal static Color IntToColor(uint color)
    {
        // Undoes ColorToInt, but a colour packed with alpha 0 comes back as transparent black.
        return Color.FromArgb((byte)(color >> 24), (byte)(color >> 16), (byte)(color >> 8), (byte)color);
    }
}
