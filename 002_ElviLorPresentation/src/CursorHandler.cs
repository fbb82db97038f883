using System.Windows;
using System.Windows.Input;
using System.ComponentModel;

namespace ElviLorPresentation
{
    /// <summary>
    /// Publishes the geographic position under the mouse as a string through CursorValue, so
    /// bindings refresh on each move.
    /// </summary>
    public class CursorHandler : ElviLorPresentation.HandlerBase, INotifyPropertyChanged
    {
        //변경점을 통보하기 위한 delegate
        private PropertyChangedEventHandler propertyChanged;
        //마우스가 움직일 때 발생되는 이벤트 핸들러
        private MouseEventHandler OnMouseMoveHandler;
        //위치의 값
        private string m_CursorValue;
        public CursorHandler()
            : base()
        {
            //마우스 움직임 핸들러 초기화
            OnMouseMoveHandler = OnMouseMove;
        }

        /// <summary>
        /// 변경점 통보를 위한 이벤트 핸들러
        /// </summary>
        public virtual event PropertyChangedEventHandler PropertyChanged
        {
            // Synchronized add and remove serialize subscription changes on this instance.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { propertyChanged += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { propertyChanged -= value; }
        }

        /// <summary>
        /// 변경점 통보 이벤트를 발생시킨다.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void raise_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = propertyChanged;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// 차트 변경점을 알려준다.
        /// </summary>
        /// <param name="info"></param>
        public void OnPropertyChanged(string info)
        {
            raise_PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// 초기화
        /// </summary>
        /// <param name="source"></param>
        protected override void OnInit(object source)
        {
            // Exact type comparison, so a subclass of ElviLor is not hooked; OnRelease must use
            // the same test or a handler is left attached.
            if (source.GetType() == typeof(ElviLor))
            {
                ((ElviLor)source).MouseMove += OnMouseMoveHandler;
            }
        }

        protected override void OnRelease(object source)
        {
            if (source.GetType() == typeof(ElviLor))
            {
                ((ElviLor)source).MouseMove -= OnMouseMoveHandler;
            }
        }


        /// <summary>
        /// 마우스 움직임 이벤트 핸들러
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            ElviLor chart = (ElviLor)sender;
            if (chart != null && chart.Context != null)
            {
                Point ptMouse = e.GetPosition(chart);

                Point ptLonLat = new Point();
                float nX = (float)ptMouse.X;
                float nY = (float)ptMouse.Y;
                // CursorValue is only updated when the conversion succeeds; outside the chart's
                // valid area the last value stays.
                if (chart.Context.XY2LL(nX, nY, out ptLonLat))
                {
                    CursorValue = ptLonLat.ToString();
                }
            }
        }

        public string CursorValue
        {
            get { return m_CursorValue; }
            set
            {
                // Change notification is raised on every set, even if the value is unchanged.
                m_CursorValue = value;
                raise_PropertyChanged(this, new PropertyChangedEventArgs("CursorValue"));
            }
        }
    }
}
