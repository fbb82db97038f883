/*
 * Describes an image stream placed by bearing and distance in Unit, metres by default; the
 * constructor sets the size, bearing and distance to zero.
 */
namespace ElviLorPresentation
{
    public class EncBearingImageStream : EncImageStreamBase                                     
    {
        public int Width;
        public int Height;
        public UnitType Unit;
        public double Bearing;
        public double Distance;

        public EncBearingImageStream()
        {
            this.Width = 0;
            this.Height = 0;
            this.Unit = UnitType.M;
            this.Bearing = 0;
            this.Distance = 0;
        }
    }
}
