/*
 * Radar track pinned to a fixed geographic position, which starts at longitude and latitude zero.
 */
namespace ElviLorPresentation
{
    public class EncPinnedRadarTrack : EncRadarTrackBase
    {

        public double Longitude;

        public double Latitude;


        public EncPinnedRadarTrack() : base()
        {
            Longitude = 0.0;
            Latitude = 0.0;
        }

    }
}
