internal unsafe partial class Module1
{
    internal static void AssignString(std.@string* os, sbyte* s)
    {
        os->assign(s);
    }

    internal static void AssignWString(std.wstring* os, char* s)
    {
        os->assign(s);
    }

    /// <summary>
    /// The text is encoded with the given encoding and a 0 terminator before it is assigned.
    /// </summary>
    internal static bool MarshalAs(string s, std.@string* os, System.Text.Encoding encoding)
    {
        if (s == null)
        {
            return false;
        }

        byte[] bytes = encoding.GetBytes(s + "\0");
        fixed (byte* text = bytes)
        {
            AssignString(os, (sbyte*)text);
        }
        return true;
    }
}
