internal unsafe partial class Module1
{
    internal static int BytesPerPixel(global::ElviLorPresentation.ImageType type)
    {
        switch (type)
        {
            case global::ElviLorPresentation.ImageType.bgra:
            case global::ElviLorPresentation.ImageType.rgba:
            case global::ElviLorPresentation.ImageType.abgr:
            case global::ElviLorPresentation.ImageType.argb:
                return 4;
            case global::ElviLorPresentation.ImageType.bgr:
            case global::ElviLorPresentation.ImageType.rgb:
                return 3;
            // Unknown formats are treated as four bytes per pixel.
            default:
                return 4;
        }
    }

    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool MarshalAs(string s, std.@string* os)
    {
        if (s == null)
        {
            return false;
        }

        // The text is copied into an unmanaged ANSI buffer that is freed right after the native
        // string takes its copy.
        global::System.IntPtr lpString = global::System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(s);
        sbyte* lpstr = (sbyte*)lpString.ToPointer();
        AssignString(os, lpstr);
        global::System.IntPtr ptrToFree = new global::System.IntPtr((void*)lpstr);
        global::System.Runtime.InteropServices.Marshal.FreeHGlobal(ptrToFree);
        return true;
    }

    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool MarshalAs(string s, std.wstring* os)
    {
        if (s == null)
        {
            return false;
        }

        global::System.IntPtr lpString = global::System.Runtime.InteropServices.Marshal.StringToHGlobalUni(s);
        char* lpstrw = (char*)lpString.ToPointer();
        AssignWString(os, lpstrw);
        global::System.IntPtr ptrToFree = new global::System.IntPtr((void*)lpstrw);
        global::System.Runtime.InteropServices.Marshal.FreeHGlobal(ptrToFree);
        return true;
    }

    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool MarshalAs(string s, std.@string* os, global::ElviLorPresentation.TextEncoding encoding)
    {
        // Values outside 0 to 2 fall through to UTF-8, the same as UTF8 itself.
        int x = (short)encoding;
        if (x == 0)
        {
            return MarshalAs(s, os, global::System.Text.Encoding.UTF8);
        }
        else
        {
            if (x == 1)
            {
                return MarshalAs(s, os, global::System.Text.Encoding.Unicode);
            }
            else
            {
                if (x == 2)
                {
                    return MarshalAs(s, os, global::System.Text.Encoding.ASCII);
                }
            }
        }

        return MarshalAs(s, os, global::System.Text.Encoding.UTF8);
    }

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

    internal static uint ColorToInt(global::System.Windows.Media.Color color, double opacity)
    {
        // Out-of-range opacity is treated as fully opaque rather than clamped, so 1.5 and -0.2
        // both keep the original alpha.
        if (opacity < 0.0 || opacity > 1.0)
        {
            opacity = 1.0;
        }
        // The product is truncated, not rounded; alpha 255 at opacity 0.5 becomes 127.
        color.A = (byte)(((uint)((uint)(color.A) * opacity)) & 0xFF);
        return ColorToInt(color);
    }

    internal static uint ColorToInt(global::System.Windows.Media.Color color)
    {
        int result = 0;
        // A fully transparent colour always packs to 0, whatever its RGB channels hold.
        if (color.A != 0)
        {
            // Packs as 0xAARRGGBB; for example A=0x80, R=0x11, G=0x22, B=0x33 gives 0x80112233.
            result = ((((color.R | ((int)(color.A) << 8)) << 8) | color.G) << 8) | color.B;
        }
        return (uint)(result);
    }

    internal static global::System.Windows.Media.Color IntToColor(uint color)
    {
        // Reverses ColorToInt, except that 0 comes back as transparent black even if the packed
        // colour had other channels.
        return global::System.Windows.Media.Color.FromArgb((byte)(color >> 24), (byte)(color >> 16), (byte)(color >> 8), (byte)(color));
    }
}
