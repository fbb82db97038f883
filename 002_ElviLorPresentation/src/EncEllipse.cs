/*
 * Holds an ellipse at a longitude and latitude, with vertical and horizontal radii in Unit (metres
 * by default) and a rotation angle, all zero by default.
 */
namespace ElviLorPresentation
{
    public class EncEllipse : EncObject
    {
        public double Longitude;
        public double Latitude;
        public double VerticalRadius;
        public double HorizontalRadius;
        public UnitType Unit;
        public float RotateAngle;

        public EncEllipse()
        {
            Longitude = 0;
            Latitude = 0;
            VerticalRadius = 0;
            HorizontalRadius = 0;
            Unit = UnitType.M;
            RotateAngle = 0;
        }
    }
}
