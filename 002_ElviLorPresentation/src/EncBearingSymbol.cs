/*
 * Data holder for a symbol: its name, size, track type, speed, course, heading, maximum range,
 * bearing and longitude and latitude, plus a reference-point marker whose shape comes from the
 * nested enum. The constructor gives every field a default.
 */
using System.Windows;

namespace ElviLorPresentation
{
    public class EncBearingSymbol : EncObject
    {
        public enum ReferencePointExtension : short
        {
            O,
            X,
            PlUS,
            RECT,
            TRIANGLE,
            INV_TRIANGLE,
        }

        public string Symbol;
        public int Width;
        public int Height;
        public TrackType TrackType;
        public float Speed;
        public float Course;
        public float Heading;
        public double MaxRange;
        public UnitType Unit;
        public bool IsFixedPos;
        public double Bearing;
        public double Longitude;
        public double Latitude;
        public double ReferencePointSize;
        public ReferencePointExtension ReferencePointExt;

        public EncBearingSymbol() 
        {
            this.Symbol = "";
            // Width and Height start at -1 rather than 0; EncOwnship uses the same starting value.
            this.Width = -1;
            this.Height = -1;
            this.TrackType = TrackType.Surface;
            this.Speed = 0;
            this.Course = 0;
            this.Heading = 0;
            this.MaxRange = 0;
            this.Unit = UnitType.M;
            this.IsFixedPos = false;
            this.Bearing = 0;
            this.Longitude = 0;
            this.Latitude = 0;
            // The reference-point marker defaults to size 20 with the X shape.
            this.ReferencePointSize = 20;
            this.ReferencePointExt = ReferencePointExtension.X;
        }      
    }
}
