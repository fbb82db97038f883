/*
 * Holds a symbol's name, size and raw pixel bytes as plain fields, unchecked.
 */
using System.Windows;

namespace ElviLorPresentation
{
    public class SymbolData
    {
        public string Name;
        public Size Size;
        public byte[] Bgra;
    }
}
