/*
 * Symbol extension settings set by field initializers: CX and CY start at -1, Scale at 1 and ID at
 * UInt32.MaxValue, while Paint stays null.
 */
using System;
using System.Windows;

namespace ElviLorPresentation
{
    public class SymbolExtensionOptions
    {
        public int CX = -1;
        public int CY = -1;
        public SymbolExtensionFlags Flags;
        public double Scale = 1;
        public UInt32 ID = UInt32.MaxValue;
        public EncPaint Paint;
        public bool IsShow = true;
    }
}
