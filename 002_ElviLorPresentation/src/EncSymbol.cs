/*
 * Symbol object whose constructor sets defaults: an empty symbol name, longitude 127 and latitude
 * 34, surface track type and zero motion values.
 */
namespace ElviLorPresentation
{
    public class EncSymbol : EncObject
    {
        public EncSymbol()
        {
            this.Symbol = "";
            this.Longitude = 127;
            this.Latitude = 34;
            this.TrackType = TrackType.Surface;
            this.Speed = 0;
            this.Course = 0;
            this.Heading = 0;
            // Width and height start at -1 rather than 0.
            this.Width = -1;
            this.Height = -1;
            this.RotateWithHeading = false;
        }

        public string Symbol;
        public double Longitude;
        public double Latitude;
        public TrackType TrackType;
        public float Speed;
        public float Course;
        public float Heading;
        public int Width;
        public int Height;
        public bool RotateWithHeading;
    }
}
