/*
 * Holds a text label placed by bearing and distance in Unit. The constructor gives black UTF-8
 * text at the MIDDLE position, with size 0, no background and empty text.
 */
using System.Text;
using System.Windows.Media;

namespace ElviLorPresentation
{
    public class EncBearingText : EncObject
    {
        public double Bearing;
        public double Distance;
        public UnitType Unit;
        public string Text;
        public Color TextColor;
        public TextEncoding Encoding;        
        public TextPosition Position;
        public int Size;
        public bool IsBackground;

        public EncBearingText()
        {
            this.Bearing = 0;
            this.Distance = 0;
            this.Unit = UnitType.M;
            this.Text = "";
            this.TextColor = Colors.Black;
            this.Encoding = TextEncoding.UTF8;
            this.Position = TextPosition.MIDDLE;
            this.Size = 0;
            this.IsBackground = false;
        }
    }
}
