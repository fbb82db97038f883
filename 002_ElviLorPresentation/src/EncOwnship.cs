/*
 * Holds own-ship position, motion and symbol data. The constructor starts at longitude 127,
 * latitude 34 rather than zero, with Width and Height at -1 and rotation with heading off.
 */
namespace ElviLorPresentation
{
    public class EncOwnship : EncObject
    {       
        public double Longitude;
        public double Latitude;
        public float Speed;
        public float Course;
        public float Heading;
        public string Symbol;
        public int Width;
        public int Height;
        public bool RotateWithHeading;

        public EncOwnship()
        {            
            this.Longitude = 127;
            this.Latitude = 34;
            this.Speed = 0;
            this.Course = 0;
            this.Heading = 0;
            this.Symbol = "";
            this.Width = -1;
            this.Height = -1;
            this.RotateWithHeading = false;
        }
    }
}
