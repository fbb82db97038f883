/*
 * Four option holders for range circles and range sectors, each a base set paired with an
 * extension set. RangeCircleOptions takes its defaults from field initializers, and the other
 * three take theirs from constructors.
 */
using System;

namespace ElviLorPresentation
{
    public class RangeCircleOptions
    {
        public RangeCircleOptions()
        {
            
        }

        /// <summary>
        /// Defaults: Count 8, Distance 40 in kilometres, and position fields at longitude 127 and
        /// latitude 57.
        /// </summary>
        public RangeCircleMode Mode = RangeCircleMode.POSITION;
        public Int16 Count = 8;
        public double Distance = 40;
        public UnitType Unit = UnitType.Km;
        public double Longtitude = 127;
        public double Latitude = 57;
        public bool IsText = true;
        public UInt32 ID = UInt32.MaxValue;
        public EncPaint Color = new EncPaint();
        public bool IsShow = true;

    }

    public class RangeCircleExtensionOptions
    {
        public RangeCircleExtensionOptions()
        {
            this.ID = UInt32.MaxValue;
            // Start 0 and Sweep 360 span a whole circle; with AngleInteval 15 that is 360 / 15 =
            // 24 intervals.
            this.Start = 0.0f;
            this.Sweep = 360;
            this.AngleInteval = 15;
            this.InnerRadius = 0.0f;
            this.TextDisplayAngle = 180;
            this.IsBearingTextVisible = true;
            this.IsDistanceTextVisible = true;
            this.IsTextInside = true;
            // IsGraduateVisible is an Int16, not a bool, and defaults to 0.
            this.IsGraduateVisible = 0;
            this.IsRotationVisible = true;
            this.IsRangeTextInside = false;
            this.IsShow = true;
        }

        public UInt32 ID;
        public float Start;
        public float Sweep;

        public int AngleInteval;
        public float InnerRadius;

        public double TextDisplayAngle; //0 ~ 180

        public bool IsBearingTextVisible;
        public bool IsDistanceTextVisible;

        public bool IsTextInside;

        public Int16 IsGraduateVisible;

        public bool IsRotationVisible;
        public bool IsRangeTextInside;

        public bool IsShow;
        /// <summary>
        /// The constructor does not set Paint, so it stays null until a caller assigns it, unlike
        /// Color in the two base option classes.
        /// </summary>
        public EncPaint Paint;
    }


    public class RangeSectorOptions
    {
        public RangeSectorOptions()
        {
            // Default sector: Count 8 over StartAngle 0 and SweepAngle 360, Distance 40 in
            // kilometres, with IsOwnship true.
            Count = 8;
            StartAngle = 0;
            SweepAngle = 360;
            Distance = 40;
            Unit = UnitType.Km;
            Longtitude = 127;
            Latitude = 57;
            IsOwnship = true;
            IsText = true;
            ID = UInt32.MaxValue;
            Color = new EncPaint();
            IsShow = true;
        }

        public Int16 Count;
        public double StartAngle;
        public double SweepAngle;
        public double Distance;
        public UnitType Unit;
        
        public double Longtitude;
        public double Latitude;
        public bool IsOwnship;
        public bool IsText;
        public UInt32 ID;
        public EncPaint Color;
        public bool IsShow;
    }

    public class RangeSectorExtensionOptions
    {
        public RangeSectorExtensionOptions()
        {
            ID = UInt32.MaxValue;
            AngleInteval = 15;
            InnerRadius = 0.0f;
            IsTextVisible = true;
            IsShow = true;
            // Paint is also left null here, and TextDisplayAngle, noted as ranging from 0 to 180,
            // starts at its upper end.
            TextDisplayAngle = 180; //0 ~ 180
        }
        public UInt32 ID;
        public int AngleInteval;
        public float InnerRadius;
        public bool IsTextVisible;
        public bool IsShow;
        public double TextDisplayAngle; //0 ~ 180
        public EncPaint Paint;
    }
}
