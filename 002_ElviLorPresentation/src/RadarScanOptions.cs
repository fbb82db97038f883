/*
 * Holds radar settings. RadarScanOptions defaults to three sector scans shown while scanning.
 * Every radar object starts with range 10 in kilometres, cycle 2500 and trail 0.5; the pinned
 * variant adds a longitude and latitude that start at 0.
 */
using System;

namespace ElviLorPresentation
{
    public class RadarScanOptions
    {
        public RadarScanType ScanType;
        public int ScanCount;
        public bool IsScanningVisible;

        public RadarScanOptions()
        {
            this.ScanType = RadarScanType.Sector;
            this.ScanCount = 3;
            this.IsScanningVisible = true;
        }
    }

    public abstract class EncRadarObjectBase : EncObject
    {
        public double Range = 10;
        public UnitType Unit = UnitType.Km;
        public double Cycle = 2500;
        /// <summary>
        /// The float literal 0.5f is exact, so the double field holds exactly 0.5.
        /// </summary>
        public double Trail = 0.5f;

        private EncLayer mLayer;
    }

    public class EncRadarObject : EncRadarObjectBase
    {
        
    }

    public class EncPinnedRadarObject : EncRadarObjectBase
    {
        public double Longitude;
        public double Latitude;
        public EncPinnedRadarObject()
        {
            this.Longitude = 0;
            this.Latitude = 0;
        }
    };

}
