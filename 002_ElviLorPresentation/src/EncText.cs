using System.Text;
using System.Windows.Media;

namespace ElviLorPresentation
{
    /// <summary>
    /// Defines the <see cref="EncText" />
    /// </summary>
    public class EncText : EncObject
    {
        /// <summary>
        /// Defines the Text
        /// </summary>
        public string Text;

        /// <summary>
        /// Defines the TextColor
        /// </summary>
        public Color TextColor;

        /// <summary>
        /// Defines the Encoding
        /// </summary>
        public TextEncoding Encoding;

        /// <summary>
        /// Defines the Position
        /// </summary>
        public TextPosition Position;

        /// <summary>
        /// Defines the Size
        /// </summary>
        public int Size;

        /// <summary>
        /// Defines the Longitude
        /// </summary>
        public double Longitude;

        /// <summary>
        /// Defines the Latitude
        /// </summary>
        public double Latitude;

        /// <summary>
        /// Defines the IsBackground
        /// </summary>
        public bool IsBackground;

        /// <summary>
        /// Initializes a new instance of the <see cref="EncText"/> class.
        /// </summary>
        public EncText()
        {
            // Defaults are empty UTF-8 text in black, in the middle, with size 0, at 0,0, and with
            // no background.
            this.Text = "";
            this.TextColor = Colors.Black;
            this.Encoding = TextEncoding.UTF8;
            this.Position = TextPosition.MIDDLE;
            this.Size = 0;
            this.Longitude = 0;
            this.Latitude = 0;
            this.IsBackground = false;
        }
    }
}
