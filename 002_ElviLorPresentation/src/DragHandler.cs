/*
 * Pans charts by dragging with the middle button. A press records each chart's pointer position in
 * movePosDict. The first move with the button held calls DragBegin from that recorded point, later
 * moves call DragMove with the current position, and release or leaving the chart calls DragEnd.
 * In sync mode every ElviLor in sources is driven by the one pointer, each using the position
 * measured against itself; otherwise only the sending chart moves. isDragging is a single flag
 * shared by all charts.
 */
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows;

namespace ElviLorPresentation
{
    /// <summary>
    /// Pans charts with the middle button; in sync mode one drag moves every attached ElviLor
    /// together.
    /// </summary>
    public class DragHandler : ElviLorPresentation.HandlerBase
    {
        //마우스 이벤트 핸들러
        private MouseEventHandler OnMouseLeaveHandler;
        /// <summary>
        /// The delegates are created once in the constructor and reused for every chart that is
        /// attached and detached.
        /// </summary>
        private MouseEventHandler OnMouseMoveHandler;
        private MouseButtonEventHandler OnMouseDownHandler;
        private MouseButtonEventHandler OnMouseUpHandler;
        //이동하는 포인트 값을 차트와 매핑시켜주는 사전
        private Dictionary<ElviLor, Point> movePosDict;
        //드래그 여부
        private bool isDragging;
        //차트를 벗어나도 드래그를 유지할지 여부
        private bool isLeavingAllowed;
        public DragHandler()
            : base()
        {
            // Filled by OnMouseDown, read when a drag begins, and cleared only when the pointer
            // leaves while leaving is not allowed; a new press overwrites a chart's entry.
            movePosDict = new Dictionary<ElviLor, Point>();
            OnMouseMoveHandler = OnMouseMove;
            OnMouseLeaveHandler = OnMouseLeave;
            OnMouseDownHandler = OnMouseDown;
            OnMouseUpHandler = OnMouseUp;
        }
        /// <summary>
        /// When true, leaving the chart keeps the drag and its press points; when false, leaving
        /// ends the drag.
        /// </summary>
        public bool IsLeavingAllowed
        {
            get { return isLeavingAllowed; }
            set { isLeavingAllowed = value; }
        }
        /// <summary>
        /// 차트의 마우스 이벤트 연결
        /// </summary>
        /// <param name="chart"></param>
        protected override void OnInit(object chart)
        {
            // Only an object whose exact type is ElviLor is hooked; OnRelease uses the same test,
            // so hooking and unhooking stay paired.
            if (chart.GetType() != typeof(ElviLor)) return;

            ElviLor elvilor = (ElviLor)chart;
            elvilor.MouseMove += OnMouseMoveHandler;
            elvilor.MouseLeave += OnMouseLeaveHandler;
            elvilor.MouseDown += OnMouseDownHandler;
            elvilor.MouseUp += OnMouseUpHandler;
        }

        /// <summary>
        /// 차트의 마우스 이벤트 해제
        /// </summary>
        /// <param name="chart"></param>
        protected override void OnRelease(object chart)
        {
            // Unhooks the same four events that OnInit hooked, using the same stored delegates.
            if (chart.GetType() != typeof(ElviLor)) return;

            ElviLor elvilor = (ElviLor)chart;
            elvilor.MouseMove -= OnMouseMoveHandler;
            elvilor.MouseLeave -= OnMouseLeaveHandler;
            elvilor.MouseDown -= OnMouseDownHandler;
            elvilor.MouseUp -= OnMouseUpHandler;
        }

        /// <summary>
        /// 마우스가 차트영역에서 벗어날 때
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            // Ends the drag on leave unless leaving is allowed; the press points are dropped, so the
            // next move with the button held begins a new drag where the pointer is.
            if (isLeavingAllowed != true)
            {
                if (IsSyncMode)
                {
                    foreach (object source in sources)
                    {
                        // isDragging is checked inside the loop, so when no drag is in progress no
                        // chart gets DragEnd.
                        if (isDragging && source.GetType() == typeof(ElviLor))
                        {
                            ((ElviLor)source).Context.DragEnd();
                        }
                    }
                }
                else
                {
                    ElviLor chart = (ElviLor)sender;
                    if (isDragging)
                    {
                        chart.Context.DragEnd();
                    }
                }
                isDragging = false;
                movePosDict.Clear();
            }
        }

        /// <summary>
        /// 마우스 이동 시
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // Moves without the middle button held are ignored, so a plain hover neither begins
            // nor continues a drag.
            if (e.MiddleButton == MouseButtonState.Pressed)
            {
                if (IsSyncMode)
                {
                    // The first held move only begins the drag on every chart; no DragMove is sent
                    // until the next move event.
                    if (isDragging == false)
                    {
                        isDragging = true;
                        foreach (object source in sources)
                        {
                            if (source.GetType() != typeof(ElviLor)) continue;

                            ElviLor chart = (ElviLor)source;
                            // A chart with no recorded press point begins at the current position.
                            if (movePosDict.ContainsKey(chart))
                            {
                                Point ptMove = movePosDict[chart];
                                chart.Context.DragBegin(ptMove);
                            }
                            else
                            {
                                chart.Context.DragBegin(e.GetPosition(chart));
                            }
                        }
                    }
                    else
                    {
                        foreach (object source in sources)
                        {
                            if (source.GetType() != typeof(ElviLor)) continue;

                            ElviLor chart = (ElviLor)source;
                            // GetPosition is taken against each chart, so charts placed
                            // differently each get a point in their own coordinates.
                            Point pt = e.GetPosition(chart);
                            chart.Context.DragMove(pt);
                        }
                    }
                }
                else
                {
                    // Outside sync mode the sender is the chart to pan; it is cast directly
                    // because only ElviLor senders were hooked.
                    ElviLor chart = (ElviLor)sender;
                    if (isDragging == false)
                    {
                        isDragging = true;

                        // Begins from the press point recorded in OnMouseDown when there is one,
                        // otherwise from where the pointer is now.
                        if (movePosDict.ContainsKey(chart))
                        {
                            Point ptMove = movePosDict[chart];
                            chart.Context.DragBegin(ptMove);
                        }
                        else
                        {
                            chart.Context.DragBegin(e.GetPosition(chart));
                        }
                    }
                    else
                    {
                        Point pt = e.GetPosition(chart);
                        chart.Context.DragMove(pt);
                    }
                }
            }
        }

        /// <summary>
        /// 마우스 버튼이 눌렸을 때
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            //중간 버튼만 처리
            if (e.ChangedButton == MouseButton.Middle)
            {
                // In sync mode one press records a point for every ElviLor in sources, each
                // measured against that chart.
                if (IsSyncMode)
                {
                    foreach (object source in sources)
                    {
                        if (source.GetType() != typeof(ElviLor)) continue;

                        ElviLor chart = (ElviLor)source;
                        Point pt = e.GetPosition(chart);
                        movePosDict[chart] = pt;
                    }
                }
                else
                {
                    ElviLor chart = (ElviLor)sender;
                    Point pt = e.GetPosition(chart);
                    movePosDict[chart] = pt;
                }
            }
        }

        /// <summary>
        /// 마우스 버튼이 놓였을 때
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // A release with no move in between finds isDragging false and does nothing, so
            // DragEnd is only sent after a DragBegin.
            if (e.ChangedButton == MouseButton.Middle && isDragging)
            {
                // The flag is cleared before the DragEnd calls, and the press points stay in the
                // dictionary until the next press overwrites them.
                isDragging = false;
                if (isSyncMode)
                {
                    foreach (object source in sources)
                    {
                        if (source.GetType() != typeof(ElviLor)) continue;

                        ElviLor chart = (ElviLor)source;
                        chart.Context.DragEnd();
                    }
                }
                else
                {
                    ElviLor chart = (ElviLor)sender;
                    chart.Context.DragEnd();
                }
            }
        }
       
    }
}
