/*
 * Reads a nominal satellite data file named on the command line and prints its description. For
 * one pixel it prints each channel's index and value, plus a value at a half-pixel offset. It then
 * opens a 640 by 640 window in which a Borderline box around the nadir longitude is drawn and can
 * be hovered and dragged. Mouse positions reach Borderline as longitude and latitude, converted by
 * Lon and Lat from the same C_Map that Draw projects with. It returns 2 without arguments, 1 when
 * the file fails the format test or the read, and 0 once the window closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using basic.OPENGL.Entities;
using nmc.micaps3;

namespace Satellite.Example
{
    /// <summary>
    /// 示例：做宿主程序的那一部分，读取标称数据文件，再在地图上显示并拖动它的区域边界
    /// </summary>
    static class Program
    {
        /// <summary>
        /// 用法：Example.exe 标称数据文件 [x y]
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: Example.exe NOM-file [x y]");
                return 2;
            }
            if (!NOMDataset.TestNOMFormat(args[0]))
            {
                Console.WriteLine(args[0] + " is not a nominal data file");
                return 1;
            }
            NOMDataset nom = new NOMDataset();
            if (!nom.H5ReadFile(args[0]))
            {
                Console.WriteLine(args[0] + " could not be read");
                return 1;
            }

            // The pixel comes from the second and third arguments only when both are given; with
            // just two arguments the x given is ignored and the grid centre is used. int.Parse
            // throws on text that is not an integer.
            int x = args.Length > 2 ? int.Parse(args[1]) : (int)NOMDataset.SIZE.WIDTH_5KM / 2;
            int y = args.Length > 2 ? int.Parse(args[2]) : (int)NOMDataset.SIZE.HEIGHT_5KM / 2;
            // A half-pixel offset makes the float overloads blend neighbouring pixels: pixel (10,
            // 20) is sampled again at (10.5, 20.5).
            float xNext = x + 0.5f, yNext = y + 0.5f;
            Console.WriteLine(nom);
            Console.WriteLine("pixel ({0}, {1}): index, value; value interpolated at ({2}, {3})", x, y, xNext, yNext);
            Console.WriteLine("IR1 {0}, {1}; {2}", nom.GetIndexIR1(x, y), nom.GetValueIR1(x, y), nom.GetValueIR1(xNext, yNext));
            Console.WriteLine("IR2 {0}, {1}; {2}", nom.GetIndexIR2(x, y), nom.GetValueIR2(x, y), nom.GetValueIR2(xNext, yNext));
            Console.WriteLine("IR3 {0}, {1}; {2}", nom.GetIndexIR3(x, y), nom.GetValueIR3(x, y), nom.GetValueIR3(xNext, yNext));
            Console.WriteLine("IR4 {0}, {1}; {2}", nom.GetIndexIR4(x, y), nom.GetValueIR4(x, y), nom.GetValueIR4(xNext, yNext));
            Console.WriteLine("VIS {0}, {1}; {2}", nom.GetIndexVIS(x, y), nom.GetValueVIS(x, y), nom.GetValueVIS(xNext, yNext));

            // The map: 4 pixels a degree around the nadir point, drawn at the middle of the view.
            float nadirLon = nom.m_nomInfo.nadirLon;
            // With these values MemTY puts the nadir at (320, 320), and a longitude 30 degrees
            // east of it at x = 320 + 30 × 4 = 440, so the 640-pixel view spans 80 degrees to
            // either side.
            C_Map map = new C_Map { centerLon = nadirLon, centerLat = 0, m_pixelsPerDegree = 4, m_screenCenterX = 320, m_screenCenterY = 320 };
            Borderline border = new Borderline();
            // Limits of 60 degrees either side of the nadir longitude and from 60N to 60S; the
            // current box set next starts inside them at 30 degrees either side and 40N to 40S.
            border.Initialize(nadirLon - 60, nadirLon + 60, 60, -60, 2, 5);
            border.m_currentLonW = nadirLon - 30;
            border.m_currentLonE = nadirLon + 30;
            border.m_currentLatN = 40;
            border.m_currentLatS = -40;

            UserControl view = new UserControl { Dock = DockStyle.Fill };
            // A new GLGraphics wraps each paint's Graphics, which belongs to that one Paint event.
            view.Paint += (sender, e) => border.Draw(new GLGraphics(e.Graphics), map);
            // Borderline works in degrees, so pixels go through Lon and Lat first; the view is
            // passed so Borderline can refresh it.
            view.MouseMove += (sender, e) => border.MouseMove(Lon(map, e.X), Lat(map, e.Y), view);
            view.MouseDown += (sender, e) =>
            {
                bool needUpdateEdge;
                border.MouseDown(Lon(map, e.X), Lat(map, e.Y), view, out needUpdateEdge);
                // needUpdateEdge is set on the click that ends a drag, so the box is printed once
                // per finished resize rather than on each move.
                if (needUpdateEdge)
                {
                    Console.WriteLine("box W {0} E {1} N {2} S {3}", border.m_currentLonW, border.m_currentLonE,
                        border.m_currentLatN, border.m_currentLatS);
                }
            };
            Form window = new Form { Text = nom.ToString(), ClientSize = new Size(640, 640) };
            window.Controls.Add(view);
            // Run blocks until the window closes; only then does Main return 0.
            Application.Run(window);
            return 0;
        }

        // The inverse of the map's MemTY: the longitude of a view pixel column.
        static float Lon(C_Map map, int x)
        {
            // m_screenCenterX and m_pixelsPerDegree are floats, so the division keeps fractions: x
            // = 442 with centre 320 and 4 pixels a degree gives centerLon + 30.5.
            return map.centerLon + (x - map.m_screenCenterX) / map.m_pixelsPerDegree;
        }

        // The inverse of the map's MemTY: the latitude of a view pixel row.
        static float Lat(C_Map map, int y)
        {
            // Subtracts because rows grow downwards: y = 160 gives centerLat + 40.
            return map.centerLat - (y - map.m_screenCenterY) / map.m_pixelsPerDegree;
        }
    }
}
