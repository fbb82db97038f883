/*
 * Holds a text label placed at an X and Y offset in Unit. The constructor gives black UTF-8 text
 * at the MIDDLE position, with size 0, no background and zero offsets.
 */
using System.Text;
using System.Windows.Media;

namespace ElviLorPresentation
{
    public class EncOffsetText : EncObject
    {
        public string Text;
        public int Size;
        public Color TextColor;
        public TextEncoding Encoding;
        public TextPosition Position;
        public bool IsBackground;
        public double OffsetX;
        public double OffsetY;
        public UnitType Unit;

        public EncOffsetText()
        {
            this.Text = "";
            this.Size = 0;
            this.TextColor = Colors.Black;
            this.Encoding = TextEncoding.UTF8;
            this.Position = TextPosition.MIDDLE;
            this.IsBackground = false;
            this.OffsetX = 0;
            this.OffsetY = 0;
            this.Unit = UnitType.M;
        }
    }
}
