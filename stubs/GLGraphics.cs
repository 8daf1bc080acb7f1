// Plain stand-in for the host program's OpenGL renderer (basic.OPENGL.Entities), with only the
// members that Borderline uses. It draws through System.Drawing instead.
using System.Drawing;
using System.Drawing.Drawing2D;

namespace basic.OPENGL.Entities
{
    /// <summary>
    /// 线型
    /// </summary>
    public enum LineType
    {
        Real,
    }

    /// <summary>
    /// 绘图路径
    /// </summary>
    public class GLGraphicsPath
    {
        /// <summary>
        /// 路径
        /// </summary>
        internal readonly GraphicsPath _path = new GraphicsPath();

        /// <summary>
        /// 加入折线
        /// </summary>
        /// <param name="points">折线的点</param>
        public void AddLines(PointF[] points)
        {
            _path.AddLines(points);
        }
    }

    /// <summary>
    /// 绘图对象
    /// </summary>
    public class GLGraphics
    {
        /// <summary>
        /// 绘图目标
        /// </summary>
        readonly Graphics _graphics;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="graphics">绘图目标，如Paint事件或Bitmap的Graphics</param>
        public GLGraphics(Graphics graphics)
        {
            _graphics = graphics;
        }

        /// <summary>
        /// 绘制路径
        /// </summary>
        /// <param name="pen">画笔</param>
        /// <param name="path">路径</param>
        /// <param name="lineType">线型，只有实线</param>
        public void DrawPath(Pen pen, GLGraphicsPath path, LineType lineType)
        {
            _graphics.DrawPath(pen, path._path);
        }
    }
}
