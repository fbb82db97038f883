using System;
using System.Windows.Media;

namespace ElviLorPresentation
{
    /// <summary>
    /// Defines the <see cref="TrackOptions" />
    /// </summary>
    public class TrackOptions
    {
        /// <summary>
        /// Defines the View
        /// </summary>
        public TrackDisplayType View;

        /// <summary>
        /// Defines the Type
        /// </summary>
        public TrackType Type;

        /// <summary>
        /// Defines the DueTime
        /// </summary>
        public uint DueTime;

        /// <summary>
        /// Defines the Count
        /// </summary>
        public short Count;

        /// <summary>
        /// Defines the Color
        /// </summary>
        public EncPaint Color;

        /// <summary>
        /// Defines the IsShow
        /// </summary>
        public bool IsShow;

        /// <summary>
        /// Defines the IsAutoRemoving
        /// </summary>
        public bool IsAutoRemoving;

        /// <summary>
        /// Initializes a new instance of the <see cref="TrackOptions"/> class.
        /// </summary>
        public TrackOptions()
        {
            // By default the track is a point view for the Air type, with a due time of 1000, a
            // count of 10, no paint, and hidden.
            this.View = TrackDisplayType.Point;
            this.Type = TrackType.Air;
            this.DueTime = 1000;
            this.Count = 10;
            // A null Color means no paint is assigned, so whoever consumes these options has to
            // supply the colour.
            this.Color = null;
            this.IsShow = false;
            this.IsAutoRemoving = false;
        }
    }

    /// <summary>
    /// Defines the <see cref="TrackLineOptions" />
    /// </summary>
    public class TrackLineOptions
    {
        /// <summary>
        /// Defines the TrackType
        /// </summary>
        public TrackType TrackType;

        /// <summary>
        /// Defines the LineType
        /// </summary>
        public TrackLineType LineType;

        /// <summary>
        /// Defines the Repeat
        /// </summary>
        public int Repeat;

        /// <summary>
        /// Defines the Color
        /// </summary>
        public Color Color;

        /// <summary>
        /// Defines the StrokeWidth
        /// </summary>
        public double StrokeWidth;

        /// <summary>
        /// Defines the isArrow
        /// </summary>
        public bool isArrow;

        /// <summary>
        /// Defines the isOpp
        /// </summary>
        public bool isOpp;

        /// <summary>
        /// Defines the isAbove
        /// </summary>
        public bool isAbove;

        /// <summary>
        /// Defines the isCircleVisible
        /// </summary>
        public bool isCircleVisible;

        /// <summary>
        /// Defines the isShow
        /// </summary>
        public bool isShow;

        /// <summary>
        /// Initializes a new instance of the <see cref="TrackLineOptions"/> class.
        /// </summary>
        public TrackLineOptions()
        {
            // By default the line is a black Speed line for Surface tracks, with width 1, shown,
            // and with no arrow, circle, or other flags set.
            this.TrackType = TrackType.Surface;
            this.LineType = TrackLineType.Speed;
            this.Repeat = 1;
            this.Color = Colors.Black;
            this.StrokeWidth = 1.0;
            this.isArrow = false;
            this.isOpp = false;
            this.isAbove = false;
            this.isCircleVisible = false;
            this.isShow = true;
        }
    }

}
