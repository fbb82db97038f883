namespace ElviLorPresentation
{
    /// <summary>
    /// Defines the <see cref="EncImageStreamRect" />
    /// </summary>
    public class EncImageStreamRect : EncImageStreamBase
    {
        /// <summary>
        /// Defines the L
        /// </summary>
        public double L;

        /// <summary>
        /// Defines the T
        /// </summary>
        public double T;

        /// <summary>
        /// Defines the R
        /// </summary>
        public double R;

        /// <summary>
        /// Defines the B
        /// </summary>
        public double B;

        /// <summary>
        /// Initializes a new instance of the <see cref="EncImageStreamRect"/> class.
        /// </summary>
        public EncImageStreamRect()
        {
            // All four sides start at 0, so the rectangle is empty until it is assigned.
            this.L = 0;
            this.T = 0;
            this.R = 0;
            this.B = 0;
        }
    }
}
