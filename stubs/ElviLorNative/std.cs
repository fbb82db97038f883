// Stand-in for the native chart engine's C++ strings (std::string, std::wstring) that the chart
// control marshals text into. Each keeps its own zero-terminated copy of the assigned text.
using System;
using System.Runtime.InteropServices;

namespace std
{
    public unsafe struct @string
    {
        private byte* mText;

        public void assign(sbyte* text)
        {
            ReadOnlySpan<byte> source = MemoryMarshal.CreateReadOnlySpanFromNullTerminated((byte*)text);
            NativeMemory.Free(mText);
            mText = (byte*)NativeMemory.AllocZeroed((nuint)source.Length + 1);
            source.CopyTo(new Span<byte>(mText, source.Length));
        }
    }

    public unsafe struct @wstring
    {
        private char* mText;

        public void assign(char* text)
        {
            ReadOnlySpan<char> source = MemoryMarshal.CreateReadOnlySpanFromNullTerminated(text);
            NativeMemory.Free(mText);
            mText = (char*)NativeMemory.AllocZeroed((nuint)(source.Length + 1) * sizeof(char));
            source.CopyTo(new Span<char>(mText, source.Length));
        }
    }
}
