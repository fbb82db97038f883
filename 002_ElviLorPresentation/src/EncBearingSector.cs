/*
 * Holds the parameters of a sector at a bearing and distance: outer and inner radius and start and
 * sweep angles, all zero by default, with Unit set to metres.
 */
namespace ElviLorPresentation
{
    public class EncBearingSector : EncObject
    {
        public double Radius;
        public double InnerRadius;
        public double StartAngle;
        public double SweepAngle;
        public double Bearing;
        public double Distance;
        public UnitType Unit;

        public EncBearingSector()
        {
            this.Radius = 0;
            this.InnerRadius = 0;
            this.StartAngle = 0;
            this.SweepAngle = 0;
            this.Bearing = 0;
            this.Distance = 0;
            this.Unit = UnitType.M;
        }
    }

}
