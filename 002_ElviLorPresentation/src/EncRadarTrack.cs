/*
 * Radar track with no position fields of its own; it uses only the base defaults.
 */
namespace ElviLorPresentation
{
    public class EncRadarTrack : EncRadarTrackBase
    {       
        public EncRadarTrack() : base()
        {
           
        }

    }
}
