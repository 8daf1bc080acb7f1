/*
 * Keeps a longitude/latitude rectangle selected on a projected map, draws its four edges while the
 * mouse hovers over them, and lets the user drag one edge at a time. MouseMove either clamps the
 * edge being dragged against the limits and minimum span given to Initialize, or shows and hides
 * the edges by testing the mouse against four geographic hit rectangles. MouseDown starts a drag
 * on an edge or ends the current one. Draw calls UpdateBorderline, which rebuilds the degree
 * samples and hit rectangles only when m_borderChanged is set, and reprojects them to screen
 * points only when the border, projection type or map center changed. Callers set the m_current
 * bounds and call Initialize first; the hit rectangles stay empty until the first Draw, so
 * hovering and dragging cannot begin before it.
 */
using System;
using System.Collections.Generic;

using System.Drawing;
using System.Drawing.Imaging;

using nmc.micaps3;
using System.Windows.Forms;
using basic.OPENGL.Entities;

// 此支持类实现了地图投影内标称数据区域边界的绘制和交互
namespace Satellite
{
    /// <summary>
    /// 标称数据边界线管理类
    /// </summary>
    public class Borderline
    {
        /// <summary>
        /// 拖动方向枚举
        /// </summary>
        enum Direction
        {
            /// <summary>
            /// Says which edge a drag moves: MouseDown stores it in _currentMoveDirection and
            /// MouseMove reads it to choose which bound to change.
            /// </summary>
            N = 0,
            S = 1,
            W = 2,
            E = 3,
        }

        /// <summary>
        /// 正在显示，或已显示
        /// </summary>
        public bool m_inShowing;

        /// <summary>
        /// 边线刷新控制，刷新相关经纬度等信息
        /// </summary>
        public bool m_borderChanged;

        /// <summary>
        /// 标称数据选取框的经纬度边界
        /// </summary>
        public float m_currentLonW;

        /// <summary>
        /// 标称数据选取框的经纬度边界
        /// </summary>
        public float m_currentLonE;

        /// <summary>
        /// 标称数据选取框的经纬度边界
        /// </summary>
        public float m_currentLatN;

        /// <summary>
        /// 标称数据选取框的经纬度边界
        /// </summary>
        public float m_currentLatS;

        /// <summary>
        /// 正在拖动调整边界
        /// </summary>
        public bool m_inResizing;

        /// <summary>
        /// 当前工作的拖动方向标记
        /// </summary>
        Direction _currentMoveDirection;

        /// <summary>
        /// 当前投影中心经度
        /// </summary>
        float _currentCenterLon;
        /// <summary>
        /// 当前投影中心纬度
        /// </summary>
        float _currentCenterLat;
        /// <summary>
        /// 当前投影类型
        /// </summary>
        int _currentProjectionType;

        /// <summary>
        /// 标称数据支持的最大边界
        /// </summary>
        float _limitLonW;
        /// <summary>
        /// 标称数据支持的最大边界
        /// </summary>
        float _limitLonE;
        /// <summary>
        /// 标称数据支持的最大边界
        /// </summary>
        float _limitLatN;
        /// <summary>
        /// 标称数据支持的最大边界
        /// </summary>
        float _limitLatS;

        /// <summary>
        /// 边界显示的地理半宽
        /// </summary>
        float _borderlineGeoWidth;
        /// <summary>
        /// 边界最小范围,拖动控制边界值
        /// </summary>
        float _minGeoSpan;

        /// <summary>
        /// 边界线经线，包含所有整数经线
        /// </summary>
        List<float> _lstLon;
        /// <summary>
        /// 边界线纬线，包含所有整数纬线
        /// </summary>
        List<float> _lstLat;

        /// <summary>
        /// 经线北边线组成的点
        /// </summary>
        List<PointF> _lstPointN;
        /// <summary>
        /// 经线南边线组成的点
        /// </summary>
        List<PointF> _lstPointS;
        /// <summary>
        /// 纬线西边线组成的点
        /// </summary>
        List<PointF> _lstPointW;
        /// <summary>
        /// 纬线东边线组成的点
        /// </summary>
        List<PointF> _lstPointE;

        /// <summary>
        /// 边界北半边框的地理范围，用于鼠标判定
        /// </summary>
        RectangleF _rectGeoN;
        /// <summary>
        /// 边界南半边框的地理范围，用于鼠标判定
        /// </summary>
        RectangleF _rectGeoS;
        /// <summary>
        /// 边界西半边框的地理范围，用于鼠标判定
        /// </summary>
        RectangleF _rectGeoW;
        /// <summary>
        /// 边界东半边框的地理范围，用于鼠标判定
        /// </summary>
        RectangleF _rectGeoE;

        /// <summary>
        /// 构造函数
        /// </summary>
        public Borderline()
        {
            // Starting as changed makes the first Draw build the samples, the hit rectangles and
            // the screen points.
            m_borderChanged = true;
            m_inShowing = false;
            m_inResizing = false;

            // These values lie outside any degree range and no map projection type is -1, so
            // UpdateBorderline's comparison always finds a change on its first run.
            _currentCenterLon = 999f;
            _currentCenterLat = 999f;
            _currentProjectionType = -1;

            _lstLon = new List<float>();
            _lstLat = new List<float>();

            _rectGeoN = new RectangleF();
            _rectGeoS = new RectangleF();
            _rectGeoW = new RectangleF();
            _rectGeoE = new RectangleF();

            _lstPointN = new List<PointF>();
            _lstPointS = new List<PointF>();
            _lstPointW = new List<PointF>();
            _lstPointE = new List<PointF>();
        }

        /// <summary>
        /// 初始化方法
        /// </summary>
        /// <param name="limitLonW">支持的最大边界：西半球</param>
        /// <param name="limitLonE">支持的最大边界：东半球</param>
        /// <param name="limitLatN">支持的最大边界：北纬</param>
        /// <param name="limitLatS">支持的最大边界：南纬</param>
        /// <param name="borderlineGeoWidth">显示边线的半宽度（用于拖动）</param>
        /// <param name="minGeoSpan">最小标称数据显示范围</param>
        public void Initialize(float limitLonW, float limitLonE, float limitLatN, float limitLatS,
            float borderlineGeoWidth, float minGeoSpan)
        {
            // Only stores the values and checks none of them; the limits clamp drags in MouseMove
            // but are never applied to the m_current bounds. UpdateBorderline uses
            // borderlineGeoWidth as the full width of each hit rectangle, centred on its edge.
            _limitLonW = limitLonW;
            _limitLonE = limitLonE;
            _limitLatN = limitLatN;
            _limitLatS = limitLatS;
            _borderlineGeoWidth = borderlineGeoWidth;
            _minGeoSpan = minGeoSpan;
        }

        /// <summary>
        /// 鼠标移动事件
        /// </summary>
        /// <param name="lon">鼠标所在经度</param>
        /// <param name="lat">鼠标所在纬度</param>
        /// <param name="viewArea">显示区域</param>
        public void MouseMove(float lon, float lat, UserControl viewArea)
        {
            // While dragging, the mouse position goes straight into the bound being moved, clamped
            // so the box stays inside the limits and at least _minGeoSpan wide or tall.
            if (m_inResizing)
            {
                // 转换为地理坐标的拖动
                if (_currentMoveDirection == Direction.N)
                {
                    // The lower bound is tested first, so if the south edge plus the span already
                    // lies beyond _limitLatN, the span wins. Example: S=20, span=5, mouse lat 22
                    // gives N=25.
                    if (lat < m_currentLatS + _minGeoSpan)
                    {
                        lat = m_currentLatS + _minGeoSpan;
                    }
                    else if (lat > _limitLatN)
                    {
                        lat = _limitLatN;
                    }
                    m_currentLatN = lat;
                }
                else if (_currentMoveDirection == Direction.S)
                {
                    // The limit is tested before the span, so a mouse below _limitLatS is put on
                    // the limit even when that leaves less than _minGeoSpan to the north edge.
                    if (lat < _limitLatS)
                    {
                        lat = _limitLatS;
                    }
                    else if (lat > m_currentLatN - _minGeoSpan)
                    {
                        lat = m_currentLatN - _minGeoSpan;
                    }
                    m_currentLatS = lat;
                }
                else if (_currentMoveDirection == Direction.W)
                {
                    // Same scheme as the south edge: the limit comes first, then the east edge
                    // minus the span caps the value.
                    if (lon < _limitLonW)
                    {
                        lon = _limitLonW;
                    }
                    else if (lon > m_currentLonE - _minGeoSpan)
                    {
                        lon = m_currentLonE - _minGeoSpan;
                    }
                    m_currentLonW = lon;
                }
                else if (_currentMoveDirection == Direction.E)
                {
                    // Same scheme as the north edge: the west edge plus the span is the floor,
                    // tested before _limitLonE.
                    if (lon < m_currentLonW + _minGeoSpan)
                    {
                        lon = m_currentLonW + _minGeoSpan;
                    }
                    else if (lon > _limitLonE)
                    {
                        lon = _limitLonE;
                    }
                    m_currentLonE = lon;
                }

                // Each drag step keeps the edges visible and marks the border changed, so the next
                // Draw recomputes samples, hit rectangles and screen points for the new bounds.
                m_inShowing = true;
                m_borderChanged = true;
                viewArea.Refresh();
            }
            else
            {
                // Tests against the rectangles from the last UpdateBorderline, so hover follows
                // the border as it was last drawn.
                bool mouseN = _rectGeoN.Contains(lon, lat);
                bool mouseS = _rectGeoS.Contains(lon, lat);
                bool mouseW = _rectGeoW.Contains(lon, lat);
                bool mouseE = _rectGeoE.Contains(lon, lat);
                bool mouseOnBorder = mouseN || mouseS || mouseW || mouseE;

                // Refresh is called only when hover state flips, not on every mouse move.
                if (m_inShowing)
                {
                    if (!mouseOnBorder)
                    {
                        m_inShowing = false;
                        viewArea.Refresh();
                    }
                }
                else
                {
                    if (mouseOnBorder)
                    {
                        m_inShowing = true;
                        viewArea.Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// 鼠标按下事件
        /// </summary>
        /// <param name="lon">鼠标所在经度</param>
        /// <param name="lat">鼠标所在纬度</param>
        /// <param name="viewArea">显示区域</param>
        /// <param name="needUpdateEdge">是否需要更新地图边界框</param>
        public void MouseDown(float lon, float lat, UserControl viewArea, out bool needUpdateEdge)
        {
            // A drag starts with one click and ends with the next, not on press and release, so
            // this event handles both.
            needUpdateEdge = false;

            // Any click during a drag ends it, wherever it lands, and tells the caller through
            // needUpdateEdge that the bounds are final.
            if (m_inResizing)
            {
                m_inResizing = false;
                needUpdateEdge = true;
            }
            else
            {
                bool mouseN = _rectGeoN.Contains(lon, lat);
                bool mouseS = _rectGeoS.Contains(lon, lat);
                bool mouseW = _rectGeoW.Contains(lon, lat);
                bool mouseE = _rectGeoE.Contains(lon, lat);

                if (mouseN || mouseS || mouseW || mouseE)
                {
                    m_inResizing = true;
                    // Near a corner two rectangles can overlap; the checks run in order and the
                    // last match wins, so E beats W, W beats S and S beats N. Example: a click in
                    // the north-east corner drags the east edge.
                    if (mouseN)
                    {
                        _currentMoveDirection = Direction.N;
                    }
                    if (mouseS)
                    {
                        _currentMoveDirection = Direction.S;
                    }
                    if (mouseW)
                    {
                        _currentMoveDirection = Direction.W;
                    }
                    if (mouseE)
                    {
                        _currentMoveDirection = Direction.E;
                    }
                    // Repaints at once so the edges switch to the drag colour.
                    viewArea.Refresh();
                }
            }
        }

        /// <summary>
        /// 绘制标称数据区域边界
        /// </summary>
        /// <param name="pDC">绘图对象</param>
        /// <param name="map">地图投影</param>
        public void Draw(GLGraphics pDC, C_Map map)
        {
            // Runs before the visibility test so the hit rectangles stay current even while the
            // edges are hidden.
            UpdateBorderline(map);

            if (m_inShowing)
            {
                GLGraphicsPath pathN = new GLGraphicsPath();
                GLGraphicsPath pathS = new GLGraphicsPath();
                GLGraphicsPath pathW = new GLGraphicsPath();
                GLGraphicsPath pathE = new GLGraphicsPath();
                // Each edge is a polyline through points sampled every whole degree, so under
                // curved projections it follows the meridian or parallel.
                pathN.AddLines(_lstPointN.ToArray());
                pathS.AddLines(_lstPointS.ToArray());
                pathW.AddLines(_lstPointW.ToArray());
                pathE.AddLines(_lstPointE.ToArray());

                Pen p;
                if (m_inResizing)
                {
                    // Yellow marks an active drag and blue marks hover. A new Pen is created on
                    // every draw and is disposed after it.
                    p = new Pen(Color.Yellow, 5.0f);
                }
                else
                {
                    p = new Pen(Color.Blue, 5.0f);
                }
                pDC.DrawPath(p, pathN, LineType.Real);
                pDC.DrawPath(p, pathS, LineType.Real);
                pDC.DrawPath(p, pathW, LineType.Real);
                pDC.DrawPath(p, pathE, LineType.Real);
                p.Dispose();
            }
        }

        #region private
        // 更新有关边界线的信息以备鼠标判定和绘制
        protected void UpdateBorderline(C_Map map)
        {
            // 构造边框绘制时需要的经纬度点信息
            if (m_borderChanged)
            {
                // Both sample lists are rebuilt from scratch whenever the bounds change.
                _lstLon.Clear();
                _lstLat.Clear();

                float degreeMin, degreeMax, lat, lon;

                // 获取边界线的经线点集
                degreeMin = (float)Math.Ceiling(m_currentLonW);
                degreeMax = (float)Math.Floor(m_currentLonE);
                // Example: W=100.3, E=102.7 gives degreeMin 101 and degreeMax 102, so the list is
                // 100.3, 101, 102, 102.7. With W=100.3, E=100.8, degreeMin 101 exceeds degreeMax
                // 100, and only the two end points are used.
                if (degreeMin > degreeMax)
                {
                    _lstLon.Add(m_currentLonW);
                    _lstLon.Add(m_currentLonE);
                }
                else
                {
                    // An end point is added only when it is not a whole degree, so no point
                    // appears twice.
                    if (m_currentLonW < degreeMin)
                    {
                        _lstLon.Add(m_currentLonW);
                    }

                    // The + 0.5 makes the whole-number float loop include degreeMax despite float
                    // comparison.
                    for (lon = degreeMin; lon < degreeMax + 0.5; lon++)
                    {
                        _lstLon.Add(lon);
                    }

                    if (degreeMax < m_currentLonE)
                    {
                        _lstLon.Add(m_currentLonE);
                    }
                }
                // The north and south rectangles span the full longitude range and reach half of
                // _borderlineGeoWidth either side of their edge latitude; y is the lower latitude
                // here.
                _rectGeoN = new RectangleF(m_currentLonW,
                    m_currentLatN - _borderlineGeoWidth / 2.0f, 
                    m_currentLonE - m_currentLonW, 
                    _borderlineGeoWidth);
                _rectGeoS = new RectangleF(m_currentLonW, 
                    m_currentLatS - _borderlineGeoWidth / 2.0f, 
                    m_currentLonE - m_currentLonW, 
                    _borderlineGeoWidth);

                // 获取边界线的纬线点集
                degreeMin = (float)Math.Ceiling(m_currentLatS);
                // Latitude uses the same whole-degree sampling as longitude.
                degreeMax = (float)Math.Floor(m_currentLatN);
                // Example: S=20.0, N=25.5 gives 20 through 25 with no extra start point, then 25.5
                // at the end.
                if (degreeMin > degreeMax)
                {
                    _lstLat.Add(m_currentLatS);
                    _lstLat.Add(m_currentLatN);
                }
                else
                {
                    if (m_currentLatS < degreeMin)
                    {
                        _lstLat.Add(m_currentLatS);
                    }

                    for (lat = degreeMin; lat < degreeMax + 0.5; lat++)
                    {
                        _lstLat.Add(lat);
                    }

                    if (degreeMax < m_currentLatN)
                    {
                        _lstLat.Add(m_currentLatN);
                    }
                }
                // The west and east rectangles cover the full latitude range, centred on their
                // edge longitude.
                _rectGeoW = new RectangleF(m_currentLonW - _borderlineGeoWidth / 2.0f,
                    m_currentLatS,
                    _borderlineGeoWidth,
                    m_currentLatN - m_currentLatS);
                _rectGeoE = new RectangleF(m_currentLonE - _borderlineGeoWidth / 2.0f,
                    m_currentLatS,
                    _borderlineGeoWidth,
                    m_currentLatN - m_currentLatS);
            }

            // The second stage reprojects the samples when the border changed or the map's
            // projection type or center differs from the cached one. The double.Epsilon tolerance
            // makes the center comparison effectively exact.
            if (m_borderChanged || 
                (_currentProjectionType != map.projType) ||
                (Math.Abs(_currentCenterLat - map.centerLat) > double.Epsilon) ||
                (Math.Abs(_currentCenterLon - map.centerLon) > double.Epsilon))
            {
                // Caching the map state here is what lets later Draw calls skip the reprojection.
                _currentCenterLat = map.centerLat;
                _currentCenterLon = map.centerLon;
                _currentProjectionType = map.projType;

                _lstPointN.Clear();
                _lstPointS.Clear();
                _lstPointW.Clear();
                _lstPointE.Clear();

                float x = 0.0f, y = 0.0f;
                // 根据投影信息计算点的屏幕位置
                for (int i = 0; i < _lstLon.Count; i++)
                {
                    // The north and south edges share the longitude samples, each at its own
                    // latitude; MemTY's x and y outputs become the points drawn.
                    map.MemTY(_lstLon[i], m_currentLatN, ref x, ref y);
                    _lstPointN.Add(new PointF(x, y));

                    map.MemTY(_lstLon[i], m_currentLatS, ref x, ref y);
                    _lstPointS.Add(new PointF(x, y));
                }

                for (int i = 0; i < _lstLat.Count; i++)
                {
                    // The west and east edges share the latitude samples, each at its own
                    // longitude.
                    map.MemTY(m_currentLonW, _lstLat[i], ref x, ref y);
                    _lstPointW.Add(new PointF(x, y));

                    map.MemTY(m_currentLonE, _lstLat[i], ref x, ref y);
                    _lstPointE.Add(new PointF(x, y));
                }
            }

            // Cleared only after both stages, so later Draw calls skip the rebuild until MouseMove
            // sets the flag again.
            m_borderChanged = false;
        }
        #endregion
    }
}
