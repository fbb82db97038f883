/*
 * Plain holder of settings for a distance or area measurement. The constructor gives every field a
 * default, and callers change the public fields directly before passing the object on.
 */
namespace ElviLorPresentation
{
    public class DistanceAreaCalcOptions
    {
        public DistanceAreaCalcOptions()
        {
            this.Paint = new EncPaint();
            this.UnitType = ElviLorPresentation.UnitType.NM;
            // TextSize starts at zero rather than a point size, and the text color starts as
            // opaque white.
            this.TextSize = 0;
            this.TextColor = System.Windows.Media.Color.FromRgb(255, 255, 255);
            this.IsArea = false;
            this.DrawCircle = false;
            this.DrawTextBorder = false;
            this.ShowBearing = true;
            this.ZeroBearing = 0;
            this.IsRelativeBearing = false;
        }
        public EncPaint Paint;
        public UnitType UnitType;
        public System.Windows.Media.Color TextColor;
        public int TextSize;
        public bool IsArea;
        public bool DrawCircle;
        public bool DrawTextBorder;
        public bool ShowBearing;
        public double ZeroBearing;
        public bool IsRelativeBearing;
    }

}
