using System;
using System.Windows;
using System.Windows.Input;

namespace ElviLorPresentation
{
    /// <summary>
    /// Moves the chart to the point where the mouse is released on an ElviLor source.
    /// </summary>
    public class ClickHandler : HandlerBase
    {
        private MouseButtonEventHandler OnMouseUpHandler;

        /// <summary>
        /// If the delegate cannot be created the handler disposes itself, and the exception still
        /// propagates.
        /// </summary>
        public ClickHandler()
        {
            bool initialized = false;
            try
            {
                OnMouseUpHandler = new MouseButtonEventHandler(OnMouseUp);
                initialized = true;
            }
            finally
            {
                if (!initialized)
                {
                    this.Dispose(true);
                }
            }
        }

        protected override void OnInit(object source)
        {
            // An exact type check, so subclasses of ElviLor are not hooked.
            if (source.GetType() == typeof(ElviLor))
            {
                ElviLor chart = (ElviLor)source;
                chart.MouseUp += OnMouseUpHandler;
            }
        }

        protected override void OnRelease(object source)
        {
            if (source.GetType() == typeof(ElviLor))
            {
                ElviLor chart = (ElviLor)source;
                chart.MouseUp -= OnMouseUpHandler;
            }
        }

        /// <summary>
        /// A hard cast, so a sender that is not an ElviLor throws instead of being null; the null
        /// test therefore never rejects anything.
        /// </summary>
        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            ElviLor chart = (ElviLor)sender;
            if (chart != null && chart.Context != null)
            {
                Point position = e.GetPosition(chart);
                // Coordinates are truncated to whole pixels; for example 10.7 and 5.2 become 10
                // and 5.
                chart.Context.MoveXY((int)position.X, (int)position.Y);
            }
        }
    }

}
