/*
 * Drives Borderline with a fixed C_Map and a view that only counts Refresh calls, and checks its
 * drawing by reading single pixels from a 200 by 200 bitmap. Every test starts from the box
 * 100..110E, 30..40N inside limits 90..120E, 20..44N, except where EdgeGrabbed swaps in another
 * box built by Box. Mouse tests paint once before their first mouse call, as the host's Paint
 * handler would, then feed positions in degrees: hover colours the box blue, a grabbed edge
 * yellow, and drags are checked against the limits and the minimum span.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using basic.OPENGL.Entities;
using nmc.micaps3;
using Xunit;

namespace Satellite.Tests
{
    /// <summary>
    /// Borderline的绘制、悬停和拖动
    /// </summary>
    public class BorderlineTests
    {
        /// <summary>
        /// 记录刷新次数的视图
        /// </summary>
        class CountingView : UserControl
        {
            public int m_refreshCount;

            /// <summary>
            /// Refresh only counts, so nothing repaints; tests that check colours draw explicitly
            /// through PixelAfterDraw.
            /// </summary>
            public override void Refresh()
            {
                m_refreshCount++;
            }
        }

        // 10 pixels a degree around (105E, 35N) at pixel (100, 100): the box 100..110E, 30..40N has
        // its north edge on y = 50 from x = 50 to x = 150.
        readonly C_Map _map = new C_Map { centerLon = 105, centerLat = 35, m_pixelsPerDegree = 10, m_screenCenterX = 100, m_screenCenterY = 100 };
        readonly CountingView _view = new CountingView();
        /// <summary>
        /// Not readonly because EdgeGrabbed swaps in another box so that PixelAfterDraw draws the
        /// one under test; xUnit builds a new instance for each test, so every test starts from
        /// this box.
        /// </summary>
        Borderline _border = Box(100, 110, 40, 30);

        // Limits 90..120E, 20..44N, an edge half a degree to either side, a minimum span of 2 degrees.
        static Borderline Box(float lonW, float lonE, float latN, float latS)
        {
            Borderline border = new Borderline();
            border.Initialize(90, 120, 44, 20, 1, 2);
            border.m_currentLonW = lonW;
            border.m_currentLonE = lonE;
            border.m_currentLatN = latN;
            border.m_currentLatS = latS;
            return border;
        }

        // Paints as the host does and returns one pixel of the picture.
        int PixelAfterDraw(int x, int y)
        {
            using (Bitmap bitmap = new Bitmap(200, 200))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    _border.Draw(new GLGraphics(graphics), _map);
                }
                // Pixels nothing was painted on stay at 0, fully transparent, which is how a
                // hidden box is detected.
                return bitmap.GetPixel(x, y).ToArgb();
            }
        }

        [Fact]
        public void Draw_PaintsTheShownBoxWhereTheMapProjectsIt()
        {
            // (100, 50) lies on the north edge, but before any hover the box is not drawn.
            Assert.Equal(0, PixelAfterDraw(100, 50));

            // 40N is the north edge, so hovering there shows the box in blue.
            _border.MouseMove(105, 40, _view);
            Assert.Equal(Color.Blue.ToArgb(), PixelAfterDraw(100, 50));

            // With the centre moved to 100E the box spans x = 100 to 200, so x = 180 is on the
            // edge and x = 60 is now empty: Draw projects through the map's current values on each
            // call.
            _map.centerLon = 100;
            Assert.Equal(Color.Blue.ToArgb(), PixelAfterDraw(180, 50));
            Assert.Equal(0, PixelAfterDraw(60, 50));
        }

        [Fact]
        public void MouseMove_ShowsTheBoxOnAnEdgeAndHidesItOff_RefreshingOnChange()
        {
            PixelAfterDraw(0, 0);

            // Both points lie within half a degree of an edge, north then east; staying on edges
            // keeps the box shown, and only the first change triggers a refresh.
            _border.MouseMove(105, 40.4f, _view);
            _border.MouseMove(110.4f, 35, _view);
            Assert.True(_border.m_inShowing);
            Assert.Equal(1, _view.m_refreshCount);

            // The box centre is off every edge, which hides the box and refreshes a second time.
            _border.MouseMove(105, 35, _view);
            Assert.False(_border.m_inShowing);
            Assert.Equal(2, _view.m_refreshCount);
        }

        [Fact]
        public void MouseDown_StartsAndEndsTheResize()
        {
            bool needUpdateEdge;
            PixelAfterDraw(0, 0);

            // The first click on an edge starts the resize and reports no edge update yet.
            _border.MouseDown(105, 40, _view, out needUpdateEdge);
            Assert.False(needUpdateEdge);
            // During the resize the box is yellow and the north edge has followed to 42N, which
            // projects to y = 100 - (42 - 35) × 10 = 30.
            _border.MouseMove(105, 42, _view);
            Assert.Equal(Color.Yellow.ToArgb(), PixelAfterDraw(100, 30));

            // The second click ends the resize and reports that the edges changed.
            _border.MouseDown(105, 42, _view, out needUpdateEdge);
            Assert.True(needUpdateEdge);
            Assert.False(_border.m_inResizing);
        }

        [Fact]
        public void Drag_KeepsEachEdgeWithinItsLimitAndTheMinimumSpan()
        {
            // Each pair is the edge after passing the opposite edge, then after passing the limit:
            // the north edge stops at 32 = 30 + 2, the minimum span above the south edge, then at
            // the 44N limit; the other rows mirror this against 40N, 110E and 100E.
            Assert.Equal(new[] { 32f, 44f }, Drag(105, 40, new PointF(105, -90), new PointF(105, 90), () => _border.m_currentLatN));
            Assert.Equal(new[] { 42f, 20f }, Drag(105, 30, new PointF(105, 90), new PointF(105, -90), () => _border.m_currentLatS));
            Assert.Equal(new[] { 108f, 90f }, Drag(100, 35, new PointF(180, 35), new PointF(0, 35), () => _border.m_currentLonW));
            Assert.Equal(new[] { 92f, 120f }, Drag(110, 35, new PointF(0, 35), new PointF(180, 35), () => _border.m_currentLonE));
        }

        // Grabs the edge at (lon, lat), moves past the opposite edge, then past the limit, and lets
        // go; returns where the edge stood after each move.
        float[] Drag(float lon, float lat, PointF pastOpposite, PointF pastLimit, Func<float> edge)
        {
            bool needUpdateEdge;
            PixelAfterDraw(0, 0);
            // One click grabs the edge and the second, at the last position, lets it go.
            _border.MouseDown(lon, lat, _view, out needUpdateEdge);
            _border.MouseMove(pastOpposite.X, pastOpposite.Y, _view);
            float atSpan = edge();
            _border.MouseMove(pastLimit.X, pastLimit.Y, _view);
            _border.MouseDown(pastLimit.X, pastLimit.Y, _view, out needUpdateEdge);
            return new[] { atSpan, edge() };
        }

        [Fact]
        public void MouseDown_WhereEdgesOverlap_GrabsEOverWOverSOverN()
        {
            // The half-degree box puts (100.25, 35.25) within half a degree of all four edges;
            // (100.1, 30.1) touches west and south; 35.2, between edges at 35 and 35.4, touches
            // north and south.
            Assert.Equal("E", EdgeGrabbed(Box(100, 100.5f, 35.5f, 35), 100.25f, 35.25f));
            Assert.Equal("W", EdgeGrabbed(Box(100, 110, 40, 30), 100.1f, 30.1f));
            Assert.Equal("S", EdgeGrabbed(Box(100, 110, 35.4f, 35), 105, 35.2f));
        }

        // Grabs at (lon, lat), moves the mouse and returns the one edge that moved.
        string EdgeGrabbed(Borderline border, float lon, float lat)
        {
            bool needUpdateEdge;
            _border = border;
            PixelAfterDraw(0, 0);
            float[] before = { border.m_currentLatN, border.m_currentLatS, border.m_currentLonW, border.m_currentLonE };
            border.MouseDown(lon, lat, _view, out needUpdateEdge);
            // (50, -50) lies beyond the west and south limits, far from every edge, so whichever
            // edge was grabbed changes position.
            border.MouseMove(50, -50, _view);
            float[] after = { border.m_currentLatN, border.m_currentLatS, border.m_currentLonW, border.m_currentLonE };
            string moved = "";
            for (int i = 0; i < 4; i++)
            {
                // Letters are added in NSWE order, the order of the before and after arrays.
                moved += before[i] != after[i] ? "NSWE".Substring(i, 1) : "";
            }
            return moved;
        }
    }
}
