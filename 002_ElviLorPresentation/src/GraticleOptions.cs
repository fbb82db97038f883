/*
 * Two option holders for a grid. GridOptions sets its display switches through field initializers
 * and gets its paint in the constructor, while GridExtOptions sets coordinate and graduation
 * defaults in its constructor.
 */
using System;

namespace ElviLorPresentation
{
    public class GridOptions
    {
        public GridOptions()
        {
            this.Color = new EncPaint();
        }
        public UInt32 ID = UInt32.MaxValue;
        public int TextSize = 12;
        public bool IsFull = true;
        public bool IsText = true;
        public bool IsDMS = true;
        public bool IsShow = true;
        public EncPaint Color;
    }

    public class GridExtOptions
    {
        public GridExtOptions()
        {
            // Defaults: WGS84 coordinates, zone and block shown, precision 5, and graduation marks
            // shown with count 5 and size 8.
            this.CoordType = ElviLorPresentation.CoordType.WGS84;
            this.ShowDecimal = true;
            this.ShowZone = true;
            this.ShowBlock = true;

            this.Precision = 5;

            this.ShowGraduate = true;
            this.GradiateCount = 5;
            this.GradiateSize = 8;
        }
        public CoordType CoordType;
        public bool ShowDecimal;
        public bool ShowZone;
        public bool ShowBlock;
        public int Precision;
        public bool ShowGraduate;
        public int GradiateCount;
        public int GradiateSize;

    }
}
