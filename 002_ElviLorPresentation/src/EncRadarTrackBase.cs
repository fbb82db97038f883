/*
 * Holds the radar settings shared by the pinned and unpinned tracks and fills them with defaults.
 * Build attaches a track to the layer it is given. The layer is kept privately, and this class
 * does not expose it.
 */
using System;
using System.Windows.Media;

namespace ElviLorPresentation
{
    public abstract class EncRadarTrackBase : EncObject
    {

        //********************************************************//
        //                                                        //
        //                        Native                          //
        //                                                        //
        //********************************************************//		

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        internal unsafe override bool Build(EncLayer layer, void** outObj)
        {
            // A null layer makes Build return false and leaves any stored layer unchanged. outObj
            // is never written here.
            if (layer == null)
            {
                return false;
            }
            this.mLayer = layer;
            return true;
        }


        //********************************************************//
        //                                                        //
        //                         Variables                      //
        //                                                        //
        //********************************************************//		


        public double Range; // Range

        public UnitType Unit; // Unit

        public double Cycle; // Cycle (ms)

        /// <summary>
        /// Trail length is in minutes, so the default of 0.5 gives 30 seconds.
        /// </summary>
        public double Trail; // 트레일(분)

        public RadarDisplayType DisplayType; // Display Type

        public Color TrailColor;

        private EncLayer mLayer;

        public EncRadarTrackBase()
        {
            // The default of 10 is read in Km because Unit is set to Km on the next line.
            Range = 10.0;  // Range Km
            Unit = UnitType.Km;
            // 2500 ms gives one radar cycle every 2.5 seconds.
            Cycle = 2500.0; // 2.5 초
            Trail = 0.5; // 30 초
            DisplayType = RadarDisplayType.Line;
            TrailColor = Colors.Red;
        }

    }
    
       
}
