// Plain stand-in for the host program's map (nmc.micaps3.C_Map), with only the members that
// Borderline uses. It projects by a plain equidistant lon/lat grid, whatever projType says.
namespace nmc.micaps3
{
    /// <summary>
    /// 地图投影
    /// </summary>
    public class C_Map
    {
        /// <summary>
        /// 投影类型
        /// </summary>
        public int projType;

        /// <summary>
        /// 投影中心经度
        /// </summary>
        public float centerLon;

        /// <summary>
        /// 投影中心纬度
        /// </summary>
        public float centerLat;

        /// <summary>
        /// 每度的像素数
        /// </summary>
        public float m_pixelsPerDegree = 1.0f;

        /// <summary>
        /// 投影中心在视图中的横坐标
        /// </summary>
        public float m_screenCenterX;

        /// <summary>
        /// 投影中心在视图中的纵坐标
        /// </summary>
        public float m_screenCenterY;

        /// <summary>
        /// 经纬度转换为视图像素坐标
        /// </summary>
        /// <param name="lon">经度</param>
        /// <param name="lat">纬度</param>
        /// <param name="x">Output:横坐标</param>
        /// <param name="y">Output:纵坐标，向下增大</param>
        public void MemTY(float lon, float lat, ref float x, ref float y)
        {
            x = m_screenCenterX + (lon - centerLon) * m_pixelsPerDegree;
            y = m_screenCenterY - (lat - centerLat) * m_pixelsPerDegree;
        }
    }
}
