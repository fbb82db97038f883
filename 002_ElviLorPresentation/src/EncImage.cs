/*
 * Holds an image to place on the chart at a longitude and latitude; width and height start at -1,
 * and chart rotation is ignored by default.
 */
namespace ElviLorPresentation
{
    public class EncImage : EncObject
    {
        public string Image;

        public int Width;

        public int Height;

        public double Longitude;

        public double Latitude;

        public bool IgnoreChartRotation;

        public EncImage()
        {
            this.Image = "";
            this.Width = -1;
            this.Height = -1;
            this.Longitude = 0;
            this.Latitude = 0;
            this.IgnoreChartRotation = true;
        }
    }
}
