using System;
using System.Windows;
using System.Windows.Input;

namespace ElviLorPresentation
{
    /// <summary>
    /// The zoom handler.
    /// </summary>
    public class ZoomHandler : HandlerBase
    {
        private MouseWheelEventHandler OnMouseWheelHandler;

        /// <summary>
        /// Initializes a new instance of the <see cref="ZoomHandler"/> class.
        /// </summary>
        public ZoomHandler()
            : base()
        {
            // The delegate is cached so that OnRelease removes the same instance that OnInit
            // added.
            this.OnMouseWheelHandler = new MouseWheelEventHandler(OnMouseWheel);
        }

        /// <summary>
        /// The OnInit.
        /// </summary>
        /// <param name="source"> The source.</param>
        protected override void OnInit(object source)
        {
            // Only an ElviLor is handled. The exact type is compared, so a subclass of ElviLor is
            // ignored as well.
            if (source.GetType() != typeof(ElviLor))
            {
                return;
            }

            ((ElviLor)source).MouseWheel += this.OnMouseWheelHandler;
        }

        /// <summary>
        /// The OnRelease.
        /// </summary>
        /// <param name="source"> The source.</param>
        protected override void OnRelease(object source)
        {
            if (source.GetType() != typeof(ElviLor))
            {
                return;
            }

            ((ElviLor)source).MouseWheel -= this.OnMouseWheelHandler;
        }

        /// <summary>
        /// The OnMouseWheel.
        /// </summary>
        /// <param name="sender"> The sender.</param>
        /// <param name="e"> The e.</param>
        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e != null)
            {
                // In sync mode every registered chart zooms by one step together; otherwise only
                // the chart that was scrolled zooms.
                if (this.IsSyncMode == true)
                {
                    // if sync mode is true, every source chart is zoomed
                    foreach (object source in this.sources)
                    {
                        // Sources that are not exactly an ElviLor are skipped.
                        if (source.GetType() != typeof(ElviLor))
                            continue;

                        ElviLor eChart = (ElviLor)source;

                        // A positive Delta (wheel away from the user) zooms in one step. A zero or
                        // negative Delta zooms out one step.
                        if (e.Delta > 0)
                            eChart.Context.ZoomIn(1);
                        else
                            eChart.Context.ZoomOut(1);

                    }
                }
                else
                {
                    // The sender is the ElviLor that OnInit subscribed to.
                    ElviLor eChart = (ElviLor)sender;

                    if (e.Delta > 0)
                        eChart.Context.ZoomIn(1);
                    else
                        eChart.Context.ZoomOut(1);
                }
            }
        }
    }
}
