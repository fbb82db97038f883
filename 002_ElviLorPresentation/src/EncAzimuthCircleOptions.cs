/*
 * Two option holders for an azimuth circle, one for its drawing and one for its placement. Each is
 * filled with defaults by its constructor and changed through public fields.
 */
using System;
using System.Windows;

namespace ElviLorPresentation
{
    public class AzimuthCircleOptions
    {
        public AzimuthCircleOptions()
        {
            this.AAC = 30;
            this.Grad = 0;
            // ID starts at UInt32.MaxValue, the largest value the type can hold, and keeps it
            // until a caller sets one.
            this.ID = UInt32.MaxValue;
            this.IsText = true;
            this.IsShow = true;
            this.Color = new EncPaint();
        }
        public short AAC;
        public short Grad;
        public UInt32 ID;
        public bool IsText;
        public bool IsShow;
        public EncPaint Color;
    }

    public class AzimuthCircleExtensionOptions
    {
        public AzimuthCircleExtensionOptions()
        {
            this.ID = UInt32.MaxValue;
            this.Radius = 100;
            this.UnitType = ElviLorPresentation.UnitType.NM;
            this.IsOwnshipPosition = false;
            this.RotationMode = ElviLorPresentation.RotationMode.None;
        }

        public UInt32 ID;
        public double Radius;

        public UnitType UnitType;

        public bool IsOwnshipPosition;

        public RotationMode RotationMode;
    }
}
