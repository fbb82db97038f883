/*
 * Bearing track object with a reference-point shape. Its two constructors set the same defaults
 * and differ only in how they handle position.
 */
namespace ElviLorPresentation
{

    public class EncBearingTrack : EncObject
    {

        public enum RefPointShapeType : short
        {
            O = 0,
            X = 1,
            PLUS = 2,
            RECT = 3,
            TRIANGLE = 4,
            INV_TRIANGLE = 5,
        }

        /// <summary>
        /// Positioned form: stores the given longitude and latitude and sets IsFixedPos to true.
        /// </summary>
        public EncBearingTrack(double lon, double lat)
        {
            this.Text = 98;
            this.TextSize = 0;
            this.TextColor = System.Windows.Media.Colors.Black;
            this.Bearing = 0;
            this.Radius = 0;
            this.Unit = UnitType.M;
            this.IsFixedPos = true;
            this.Longitude = lon;
            this.Latitude = lat;
            this.RefPointShape = RefPointShapeType.X;
            this.RefPointShapeSize = 20;
        }

        /// <summary>
        /// Unpositioned form: longitude and latitude start at zero and IsFixedPos is false, so the
        /// two forms can be told apart by that flag.
        /// </summary>
        public EncBearingTrack()
        {

            this.Text = 98;
            this.TextSize = 0;
            this.TextColor = System.Windows.Media.Colors.Black;
            this.Bearing = 0;
            this.Radius = 0;
            this.Unit = UnitType.M;
            this.IsFixedPos = false;
            this.Longitude = 0;
            this.Latitude = 0;
            this.RefPointShape = RefPointShapeType.X;
            this.RefPointShapeSize = 20;
        }

        /// <summary>
        /// Text is a signed byte, so it holds values from -128 to 127; both constructors set it to
        /// 98.
        /// </summary>
        public sbyte Text;

        public int TextSize;

       public System.Windows.Media.Color TextColor;

        public double Bearing;
        public double Radius;

        public UnitType Unit;

        public bool IsFixedPos;

        public double Longitude;

        public double Latitude;

        public RefPointShapeType RefPointShape;

        public double RefPointShapeSize;





    }

}
