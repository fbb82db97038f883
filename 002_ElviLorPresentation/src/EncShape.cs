/*
 * Describes a shape file to display. The file-name encoding starts as
 * System.Text.Encoding.Default, the EPSG code as null, the name field as -1, and the weight as
 * 5000; shapes are shown by default.
 */
using System.Text;
using System.Windows.Media;

namespace ElviLorPresentation
{
    public class EncShape : EncObject
    {
        /// <summary>
        /// A System.Text.Encoding for the file name, separate from the TextEncoding in the Encoding
        /// field.
        /// </summary>
        public Encoding FileNameEncoding;
        public string FileName;
        public string ESPGCode;
        public int NameField;
        public TextEncoding Encoding;
        public short LongLatFlags;
        public Color TextColor;
        public bool IsShow;
        public int SimplyfyLLWeight;

        public EncShape()
        {
            this.FileNameEncoding = System.Text.Encoding.Default;
            this.FileName = "";
            this.ESPGCode = null;
            this.NameField = -1;
            this.Encoding = TextEncoding.UTF8;
            this.LongLatFlags = 0;
            this.TextColor = Colors.Black;
            this.IsShow = true;
            this.SimplyfyLLWeight = 5000;
        }
    }
}
