/*
 * Holds one nominal satellite dataset read from an HDF5 file: header values (nadir longitude and
 * scan time), five calibration tables and five 2288×2288 per-pixel index grids. H5ReadFile reads
 * the header and then each table and grid by dataset name, and stops at the first failure; every
 * read opens and closes the file itself. Lookups go from pixel to index to value. GetIndex methods
 * return the stored count at a pixel, or -1 outside the grid, and GetValue methods map that count
 * through the channel's calibration table. Their float overloads interpolate four neighbours with
 * Interp_2Line_4Point and return -1 when any neighbour is invalid.
 */
using System;


using HDF5DotNet;


namespace Satellite
{
    /// <summary>
    /// 标称数据集
    /// </summary>
    public class NOMDataset
    {
        /// <summary>
        /// 通道编号
        /// </summary>
        public enum CHANNEL
        {
            /// <summary>
            /// Channel numbers 0 to 4, with the four infrared channels first and visible last.
            /// </summary>
            红外1 = 0,
            红外2 = 1,
            红外3 = 2,
            红外4 = 3,
            可见光 = 4,
        }

        /// <summary>
        /// 标称数据单信息
        /// </summary>
        public struct INFO
        {
            /// <summary>
            /// H5ReadNOMFileInfo fills only nadirLon and scanTime; ToString reads both.
            /// </summary>
            public string satelliteName;		//卫星名，如："FY-2C"
            public string nomType;				//数据类型，如："可用格点数据"
            public DateTime scanTime;			//扫描时间
            public float nadirLon;              //星下点经度
        }

        /// <summary>
        /// 标称数据尺寸
        /// </summary>
        public enum SIZE : int
        {
            /// <summary>
            /// Calibration table lengths: infrared indices are valid from 0 to 1023 and visible
            /// indices from 0 to 63, which are the same bounds GetValue checks.
            /// </summary>
            CAL_IR_SIZE     = 1024,
            CAL_VIS_SIZE    =   64,

            /// <summary>
            /// Grid sizes. No array in this class is allocated at the 1KM size; InRect1KM only
            /// checks coordinates against it.
            /// </summary>
            WIDTH_5KM   = 2288,
            HEIGHT_5KM  = 2288,

            WIDTH_1KM   = 9152,
            HEIGHT_1KM  = 9152,
        }

        
        /// <summary>
        /// 文件头
        /// </summary>
        private struct HDF5_FILEINFO
        {
            /// <summary>
            /// Field order matches the compound type built in H5ReadNOMFileInfo and TestNOMFormat:
            /// a float at offset 0, then five UInt16 values at offsets 4, 6, 8, 10 and 12.
            /// </summary>
            public float nadirLon;     // 编码时使用的中央经度（默认值105）
            public UInt16 year;			   // 对应的始扫描时间--年
            public UInt16 month;			   // 对应的始扫描时间--月
            public UInt16 day;			   // 对应的始扫描时间--日
            public UInt16 hour;			   // 对应的始扫描时间--时
            public UInt16 minute;		   // 对应的始扫描时间--分
        }

        /// <summary>
        /// NOM文件包含的信息
        /// </summary>
        public INFO m_nomInfo;

        /// <summary>
        /// 红外1通道的定标值
        /// 大小NOMDataset.SIZE.CAL_IR_SIZE=1024
        /// </summary>
        public float[] m_cal_ir1;

        /// <summary>
        /// 红外2通道的定标值
        /// 大小NOMDataset.SIZE.CAL_IR_SIZE=1024
        /// </summary>
        public float[] m_cal_ir2;

        /// <summary>
        /// 红外3通道的定标值
        /// 大小NOMDataset.SIZE.CAL_IR_SIZE=1024
        /// </summary>
        public float[] m_cal_ir3;

        /// <summary>
        /// 红外4通道的定标值
        /// 大小NOMDataset.SIZE.CAL_IR_SIZE=1024
        /// </summary>
        public float[] m_cal_ir4;

        /// <summary>
        /// 可见光通道的定标值
        /// 大小NOMDataset.SIZE.CAL_VIS_SIZE=64
        /// </summary>
        public float[] m_cal_vis;

        /// <summary>
        /// 红外1通道索引
        /// 大小NOMDataset.SIZE.WIDTH_5KM * NOMDataset.SIZE.HEIGHT_5KM
        /// </summary>
        public short[] m_idx_ir1;

        /// <summary>
        /// 红外2通道索引
        /// 大小NOMDataset.SIZE.WIDTH_5KM * NOMDataset.SIZE.HEIGHT_5KM
        /// </summary>
        public short[] m_idx_ir2;

        /// <summary>
        /// 红外3通道索引
        /// 大小NOMDataset.SIZE.WIDTH_5KM * NOMDataset.SIZE.HEIGHT_5KM
        /// </summary>
        public short[] m_idx_ir3;

        /// <summary>
        /// 红外4通道索引
        /// 大小NOMDataset.SIZE.WIDTH_5KM * NOMDataset.SIZE.HEIGHT_5KM
        /// </summary>
        public short[] m_idx_ir4;

        /// <summary>
        /// 可见光通道索引
        /// 大小NOMDataset.SIZE.WIDTH_5KM * NOMDataset.SIZE.HEIGHT_5KM
        /// </summary>
        public sbyte[] m_idx_vis5km;

        /// <summary>
        /// 构造函数
        /// </summary>
        public NOMDataset()
        {
            // Table sizes come from SIZE, and reads go into these arrays, so each dataset must
            // hold at least that many elements.
            m_cal_ir1 = new float[(int)SIZE.CAL_IR_SIZE];
            m_cal_ir2 = new float[(int)SIZE.CAL_IR_SIZE];
            m_cal_ir3 = new float[(int)SIZE.CAL_IR_SIZE];
            m_cal_ir4 = new float[(int)SIZE.CAL_IR_SIZE];
            m_cal_vis = new float[(int)SIZE.CAL_VIS_SIZE];

            // Each grid holds 2288 × 2288 = 5,234,944 elements; every short grid takes about 10
            // MB.
            m_idx_ir1 = new short[(int)SIZE.WIDTH_5KM * (int)SIZE.HEIGHT_5KM];
            m_idx_ir2 = new short[(int)SIZE.WIDTH_5KM * (int)SIZE.HEIGHT_5KM];
            m_idx_ir3 = new short[(int)SIZE.WIDTH_5KM * (int)SIZE.HEIGHT_5KM];
            m_idx_ir4 = new short[(int)SIZE.WIDTH_5KM * (int)SIZE.HEIGHT_5KM];
            m_idx_vis5km = new sbyte[(int)SIZE.WIDTH_5KM * (int)SIZE.HEIGHT_5KM];
        }


        public override string ToString()
        {
            string satelliteFlag;
            // Chooses a label when nadirLon lies within 1 degree of one of three longitudes; the
            // windows do not overlap. Example: nadirLon 105.0 is 0.5 from 104.5 and gets the first
            // label. Any other value gets the unknown text.
            if (Math.Abs(m_nomInfo.nadirLon - 104.5f) < 1.0f)
            {
                satelliteFlag = "FY2C ";
            }
            else if (Math.Abs(m_nomInfo.nadirLon - 86.5f) < 1.0f)
            {
                satelliteFlag = "FY2D ";
            }
            else if (Math.Abs(m_nomInfo.nadirLon - 140.0f) < 1.0f)
            {
                satelliteFlag = "MTSAT ";
            }
            else
            {
                satelliteFlag = "未知卫星";
            }

            // The "f" format is the current culture's long date with short time.
            string timeFlag = m_nomInfo.scanTime.ToString("f");
            string header = satelliteFlag + timeFlag + "标称数据集";
            return header;
        }

        /// <summary>
        /// 读取HDF5格式标称数据集信息
        /// </summary>
        /// <param name="fileName">Input:文件全路径</param>
        /// <returns>bool</returns>
        public bool H5ReadNOMFileInfo(string fileName)
        {
            // Handles start as null so the finally block closes only the ones that were opened, in
            // reverse order of opening.
            H5FileId fileID = null;
            H5DataSetId fileInfoID = null;
            H5DataTypeId fileInfoDatatypeID = null;
            try
            {
                // The handles opened so far are closed in the finally block, also when a step
                // throws and the catch returns false.
                HDF5_FILEINFO fileInfo = new HDF5_FILEINFO();
                fileID = H5F.open(fileName, H5F.OpenMode.ACC_RDONLY);
                fileInfoID = H5D.open(fileID, "NomFileInfo");
                // 14 bytes = one 4-byte float plus five 2-byte unsigned integers; the names and
                // offsets must match the file's NomFileInfo members.
                fileInfoDatatypeID = H5T.create(H5T.CreateClass.COMPOUND, 14);
                H5T.insert(fileInfoDatatypeID, "NOMCenterLon", 0, H5T.H5Type.NATIVE_FLOAT);
                H5T.insert(fileInfoDatatypeID, "StartYear", 4, H5T.H5Type.NATIVE_UINT16);
                H5T.insert(fileInfoDatatypeID, "StartMonth", 6, H5T.H5Type.NATIVE_UINT16);
                H5T.insert(fileInfoDatatypeID, "StartDay", 8, H5T.H5Type.NATIVE_UINT16);
                H5T.insert(fileInfoDatatypeID, "StartHour", 10, H5T.H5Type.NATIVE_UINT16);
                H5T.insert(fileInfoDatatypeID, "StartMinute", 12, H5T.H5Type.NATIVE_UINT16);
                // Reads the single compound record into fileInfo using the field offsets above.
                H5D.readScalar(fileInfoID, fileInfoDatatypeID, ref fileInfo);

                // nadirLon is stored before the date is built, so if the DateTime constructor then
                // throws, the new longitude stays even though the method returns false.
                m_nomInfo.nadirLon = fileInfo.nadirLon;
                // Seconds are set to 0. Out-of-range fields such as month 0 make the DateTime
                // constructor throw, which the catch turns into false.
                m_nomInfo.scanTime = new DateTime(fileInfo.year, fileInfo.month, fileInfo.day, fileInfo.hour, fileInfo.minute, 0);            
            }
            catch
            {
                // Any exception from opening, type building or reading gives false; the exception
                // itself is dropped.
                return false;
            }
            finally
            {
                if (fileInfoDatatypeID != null)
                {
                    H5T.close(fileInfoDatatypeID);
                }
                if (fileInfoID != null)
                {
                    H5D.close(fileInfoID);
                }
                if (fileID != null)
                {
                    H5F.close(fileID);
                }
            }

            return true;
        }


        /// <summary>
        /// 测试是否为标称数据文件
        /// </summary>
        /// <param name="fileName">Input:文件全路径</param>
        /// <returns>bool是否为标称数据格式文件</returns>
        public static bool TestNOMFormat(string fileName)
        {
            // Performs the same steps as H5ReadNOMFileInfo but keeps nothing. True means the file
            // opened, NomFileInfo exists and the compound read succeeded. It is static so it can
            // be called before any dataset object exists.
            H5FileId fileID = null;
            H5DataSetId fileInfoID = null;
            H5DataTypeId fileInfoDatatypeID = null;
            try
            {
                HDF5_FILEINFO fileInfo = new HDF5_FILEINFO();
                fileID = H5F.open(fileName, H5F.OpenMode.ACC_RDONLY);
                fileInfoID = H5D.open(fileID, "NomFileInfo");
                fileInfoDatatypeID = H5T.create(H5T.CreateClass.COMPOUND, 14);
                H5T.insert(fileInfoDatatypeID, "NOMCenterLon", 0, H5T.H5Type.NATIVE_FLOAT);
                H5T.insert(fileInfoDatatypeID, "StartYear", 4, H5T.H5Type.NATIVE_UINT16);
                H5T.insert(fileInfoDatatypeID, "StartMonth", 6, H5T.H5Type.NATIVE_UINT16);
                H5T.insert(fileInfoDatatypeID, "StartDay", 8, H5T.H5Type.NATIVE_UINT16);
                H5T.insert(fileInfoDatatypeID, "StartHour", 10, H5T.H5Type.NATIVE_UINT16);
                H5T.insert(fileInfoDatatypeID, "StartMinute", 12, H5T.H5Type.NATIVE_UINT16);
                H5D.readScalar(fileInfoID, fileInfoDatatypeID, ref fileInfo);
            }
            catch
            {
                return false;
            }
            finally
            {
                if (fileInfoDatatypeID != null)
                {
                    H5T.close(fileInfoDatatypeID);
                }
                if (fileInfoID != null)
                {
                    H5D.close(fileInfoID);
                }
                if (fileID != null)
                {
                    H5F.close(fileID);
                }
            }

            return true;
        }


        /// <summary>
        /// 读取HDF5格式标称数据集文件
        /// </summary>
        /// <param name="fileName">Input:文件全路径</param>
        /// <returns>bool</returns>
        public bool H5ReadFile(string fileName)
        {
            bool isSuccess;
            // Header first, then five tables, then five grids. A failure returns false at once,
            // and whatever was read before it stays in the object.
            isSuccess = H5ReadNOMFileInfo(fileName);
            if (!isSuccess)
            {
                return false;
            }

            isSuccess = H5ReadArray(fileName, "CALChannelIR1", ref m_cal_ir1);
            if (!isSuccess)
            {
                return false;
            }
            isSuccess = H5ReadArray(fileName, "CALChannelIR2", ref m_cal_ir2);
            if (!isSuccess)
            {
                return false;
            }
            isSuccess = H5ReadArray(fileName, "CALChannelIR3", ref m_cal_ir3);
            if (!isSuccess)
            {
                return false;
            }
            isSuccess = H5ReadArray(fileName, "CALChannelIR4", ref m_cal_ir4);
            if (!isSuccess)
            {
                return false;
            }
            isSuccess = H5ReadArray(fileName, "CALChannelVIS", ref m_cal_vis);

            if (!isSuccess)
            {
                return false;
            }
            isSuccess = H5ReadArray(fileName, "NOMChannelIR1", ref m_idx_ir1);
            if (!isSuccess)
            {
                return false;
            }
            isSuccess = H5ReadArray(fileName, "NOMChannelIR2", ref m_idx_ir2);
            if (!isSuccess)
            {
                return false;
            }
            isSuccess = H5ReadArray(fileName, "NOMChannelIR3", ref m_idx_ir3);
            if (!isSuccess)
            {
                return false;
            }
            isSuccess = H5ReadArray(fileName, "NOMChannelIR4", ref m_idx_ir4);
            if (!isSuccess)
            {
                return false;
            }
            // The visible grid uses the sbyte overload, so its dataset is read as 8-bit signed
            // values.
            isSuccess = H5ReadArray(fileName, "NOMChannelVIS", ref m_idx_vis5km);
            if (!isSuccess)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// 读取standard HDF5格式中的数组数据，double型
        /// </summary>
        /// <param name="fileName">Input:文件全路径</param>
        /// <param name="datasetName">Input:dataset名称</param>
        /// <param name="data">Input/Output:定标数组</param>
        /// <returns>bool</returns>
        public bool H5ReadArray(string fileName, string datasetName, ref double[] data)
        {
            // The caller allocates data with the dataset's size; the reference is never
            // reassigned, and HDF5 converts the stored type to native double on read.
            H5FileId fileID = null;
            H5DataSetId dataID = null;
            try
            {
                fileID = H5F.open(fileName, H5F.OpenMode.ACC_RDONLY);
                dataID = H5D.open(fileID, datasetName);
                H5D.read(dataID, new H5DataTypeId(H5T.H5Type.NATIVE_DOUBLE), new H5Array<double>(data));
            }
            catch
            {
                return false;
            }
            finally
            {
                // The dataset is closed before the file, and only handles that were opened get
                // closed, also when the read throws.
                if (dataID != null)
                {
                    H5D.close(dataID);
                }
                if (fileID != null)
                {
                    H5F.close(fileID);
                }
            }

            return true;
        }


        /// <summary>
        /// 读取standard HDF5格式中的数组数据，float型
        /// </summary>
        /// <param name="fileName">Input:文件全路径</param>
        /// <param name="datasetName">Input:dataset名称</param>
        /// <param name="data">Input/Output:定标数组</param>
        /// <returns>bool</returns>
        public bool H5ReadArray(string fileName, string datasetName, ref float[] data)
        {
            // Same pattern as the double overload, reading as native 32-bit float; H5ReadFile uses
            // it for the calibration tables.
            H5FileId fileID = null;
            H5DataSetId dataID = null;
            try
            {
                fileID = H5F.open(fileName, H5F.OpenMode.ACC_RDONLY);
                dataID = H5D.open(fileID, datasetName);
                H5D.read(dataID, new H5DataTypeId(H5T.H5Type.NATIVE_FLOAT), new H5Array<float>(data));
            }
            catch
            {
                return false;
            }
            finally
            {
                if (dataID != null)
                {
                    H5D.close(dataID);
                }
                if (fileID != null)
                {
                    H5F.close(fileID);
                }
            }

            return true;
        }


        /// <summary>
        /// 读取standard HDF5格式中的数组数据，short型
        /// </summary>
        /// <param name="fileName">Input:文件全路径</param>
        /// <param name="datasetName">Input:dataset名称</param>
        /// <param name="data">Input/Output:定标数组</param>
        /// <returns>bool</returns>
        public bool H5ReadArray(string fileName, string datasetName, ref short[] data)
        {
            // Same pattern, reading as native 16-bit integers; H5ReadFile uses it for the infrared
            // index grids.
            H5FileId fileID = null;
            H5DataSetId dataID = null;
            try
            {
                fileID = H5F.open(fileName, H5F.OpenMode.ACC_RDONLY);
                dataID = H5D.open(fileID, datasetName);
                H5D.read(dataID, new H5DataTypeId(H5T.H5Type.NATIVE_INT16), new H5Array<short>(data));
            }
            catch
            {
                return false;
            }
            finally
            {
                if (dataID != null)
                {
                    H5D.close(dataID);
                }
                if (fileID != null)
                {
                    H5F.close(fileID);
                }
            }

            return true;
        }


        /// <summary>
        /// 读取standard HDF5格式中的数组数据，sbyte型
        /// </summary>
        /// <param name="fileName">Input:文件全路径</param>
        /// <param name="datasetName">Input:dataset名称</param>
        /// <param name="data">Input/Output:定标数组</param>
        /// <returns>bool</returns>
        public bool H5ReadArray(string fileName, string datasetName, ref sbyte[] data)
        {
            // Same pattern, reading as native 8-bit signed integers for the visible index grid.
            H5FileId fileID = null;
            H5DataSetId dataID = null;
            try
            {
                fileID = H5F.open(fileName, H5F.OpenMode.ACC_RDONLY);
                dataID = H5D.open(fileID, datasetName);
                H5D.read(dataID, new H5DataTypeId(H5T.H5Type.NATIVE_INT8), new H5Array<sbyte>(data));
            }
            catch
            {
                return false;
            }
            finally
            {
                if (dataID != null)
                {
                    H5D.close(dataID);
                }
                if (fileID != null)
                {
                    H5F.close(fileID);
                }
            }

            return true;
        }


        /// <summary>
        /// 判断坐标是否在5KM热通道数据范围
        /// </summary>
        /// <param name="x">Input:横坐标</param>
        /// <param name="y">Input:纵坐标</param>
        /// <returns>bool</returns>
        public bool InRect5KM(int x, int y)
        {
            // Valid coordinates run from 0 to 2287 inclusive on both axes.
            if ((x < 0) || (x > ((int)SIZE.WIDTH_5KM - 1)) || (y < 0) || (y > ((int)SIZE.HEIGHT_5KM - 1)))
            {
                return false;
            }

            return true;
        }
 
        
        /// <summary>
        /// 判断坐标是否在1KM热通道数据范围
        /// </summary>
        /// <param name="x">Input:横坐标</param>
        /// <param name="y">Input:纵坐标</param>
        /// <returns>bool</returns>
        public bool InRect1KM(int x, int y)
        {
            // Valid coordinates run from 0 to 9151 inclusive.
            if ((x < 0) || (x > ((int)SIZE.WIDTH_1KM - 1)) || (y < 0) || (y > ((int)SIZE.HEIGHT_1KM - 1)))
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// 4个近邻计算IR1通道的索引（双线性插值）
        /// </summary>
        /// <param name="x">Input，浮点的横坐标</param>
        /// <param name="y">Input，浮点的纵坐标</param>
        /// <returns>结果索引，核心区域外为-1</returns>
        public short GetIndexIR1(float x, float y)
        {
            // Casting to int truncates toward zero. Example: x=10.25, y=20.75 gives x1=10, x2=11,
            // a=0.25, y1=20, y2=21, b=0.75. For x between -1 and 0, x1 is 0 and a is negative.
            int x1 = (int)x, x2 = x1 + 1;
            int y1 = (int)y, y2 = y1 + 1;
            float a = x - x1;
            float b = y - y1;
            float f1 = GetIndexIR1(x1, y1);
            float f2 = GetIndexIR1(x2, y1);
            float f3 = GetIndexIR1(x1, y2);
            float f4 = GetIndexIR1(x2, y2);
            // Index 0 is valid; only negative results mean invalid, whether from outside the grid
            // or a negative value stored in it.
            if ((f1 < 0.0) || (f2 < 0.0) || (f3 < 0.0) || (f4 < 0.0))
            {
                return -1;
            }
            float fr = Interp_2Line_4Point(a, b, f1, f2, f3, f4);
            // Adding 0.5 before the truncating cast rounds non-negative results to the nearest
            // whole number. Example: 37.6 becomes 38.
            return (short)(fr + 0.5);
        }
        
        /// <summary>
        /// 获取IR1通道在点(x, y)处的值
        /// </summary>
        /// <param name="x">横坐标</param>
        /// <param name="y">纵坐标</param>
        /// <returns>计算返回的索引值，超出有效区域时为-1</returns>
        public short GetIndexIR1(int x, int y)
        {
            if (!InRect5KM(x, y))
            {
                return -1;
            }

            // Row-major layout: pixel (5, 2) is element 2 × 2288 + 5 = 4581.
            return m_idx_ir1[y * (int)SIZE.WIDTH_5KM + x];
        }

 
        /// <summary>
        /// 4个近邻计算IR1通道的真实值（双线性插值）
        /// </summary>
        /// <param name="x">浮点的横坐标</param>
        /// <param name="y">浮点的纵坐标</param>
        /// <returns>真实值，核心区域外为-1.0</returns>
        public float GetValueIR1(float x, float y)
        {
            // Interpolates the four calibrated values, not the indices, so the result can differ
            // from calibrating an interpolated index.
            int x1 = (int)x, x2 = x1 + 1;
            int y1 = (int)y, y2 = y1 + 1;
            float a = x - x1;
            float b = y - y1;
            float f1 = GetValueIR1(x1, y1);
            float f2 = GetValueIR1(x2, y1);
            float f3 = GetValueIR1(x1, y2);
            float f4 = GetValueIR1(x2, y2);
            // A negative calibrated value is treated as invalid as well, since -1 is the only
            // error signal.
            if ((f1 < 0.0) || (f2 < 0.0) || (f3 < 0.0) || (f4 < 0.0))
            {
                return -1.0f;
            }
            float fr = Interp_2Line_4Point(a, b, f1, f2, f3, f4);
            return fr;
        }
        
        /// <summary>
        /// 获取IR1通道在点(x, y)处的真实值
        /// </summary>
        /// <param name="x">横坐标</param>
        /// <param name="y">纵坐标</param>
        /// <returns>计算返回的索引值，超出有效区域时为-1.0</returns>
        public float GetValueIR1(int x, int y)
        {
            short index = GetIndexIR1(x, y);
            // Any index outside 0 to 1023, including the -1 for pixels outside the grid, returns
            // -1 instead of reading the table.
            if ((index >= 0) && (index <= 1023))
            {
                return m_cal_ir1[index];
            }

            return -1;
        }


        /// <summary>
        /// 4个近邻计算IR2通道的索引（双线性插值）
        /// </summary>
        /// <param name="x">Input，浮点的横坐标</param>
        /// <param name="y">Input，浮点的纵坐标</param>
        /// <returns>结果索引，核心区域外为-1</returns>
        public short GetIndexIR2(float x, float y)
        {
            // Same truncation and neighbour scheme as IR1, applied to the second infrared grid.
            int x1 = (int)x, x2 = x1 + 1;
            int y1 = (int)y, y2 = y1 + 1;
            float a = x - x1;
            float b = y - y1;
            float f1 = GetIndexIR2(x1, y1);
            float f2 = GetIndexIR2(x2, y1);
            float f3 = GetIndexIR2(x1, y2);
            float f4 = GetIndexIR2(x2, y2);
            // As for IR1, any negative neighbour makes the whole result -1.
            if ((f1 < 0.0) || (f2 < 0.0) || (f3 < 0.0) || (f4 < 0.0))
            {
                return -1;
            }
            float fr = Interp_2Line_4Point(a, b, f1, f2, f3, f4);
            return (short)(fr + 0.5);
        }

        /// <summary>
        /// 获取IR2通道在点(x, y)处的值
        /// </summary>
        /// <param name="x">横坐标</param>
        /// <param name="y">纵坐标</param>
        /// <returns>计算返回的索引值，超出有效区域时为-1</returns>
        public short GetIndexIR2(int x, int y)
        {
            if (!InRect5KM(x, y))
            {
                return -1;
            }

            // Row-major lookup into m_idx_ir2 with the 5KM width as stride.
            return m_idx_ir2[y * (int)SIZE.WIDTH_5KM + x];
        }

     
        /// <summary>
        /// 4个近邻计算IR2通道的真实值（双线性插值）
        /// </summary>
        /// <param name="x">浮点的横坐标</param>
        /// <param name="y">浮点的纵坐标</param>
        /// <returns>真实值，核心区域外为-1.0</returns>
        public float GetValueIR2(float x, float y)
        {
            // Calibrated interpolation for the second infrared channel, built from the integer
            // GetValueIR2.
            int x1 = (int)x, x2 = x1 + 1;
            int y1 = (int)y, y2 = y1 + 1;
            float a = x - x1;
            float b = y - y1;
            float f1 = GetValueIR2(x1, y1);
            float f2 = GetValueIR2(x2, y1);
            float f3 = GetValueIR2(x1, y2);
            float f4 = GetValueIR2(x2, y2);
            if ((f1 < 0.0) || (f2 < 0.0) || (f3 < 0.0) || (f4 < 0.0))
            {
                return -1.0f;
            }
            float fr = Interp_2Line_4Point(a, b, f1, f2, f3, f4);
            return fr;
        }

        /// <summary>
        /// 获取IR2通道在点(x, y)处的真实值
        /// </summary>
        /// <param name="x">横坐标</param>
        /// <param name="y">纵坐标</param>
        /// <returns>计算返回的索引值，超出有效区域时为-1.0</returns>
        public float GetValueIR2(int x, int y)
        {
            short index = GetIndexIR2(x, y);
            // The range check matches the 1024-entry m_cal_ir2 table.
            if ((index >= 0) && (index <= 1023))
            {
                return m_cal_ir2[index];
            }

            return -1;
        }


        /// <summary>
        /// 4个近邻计算IR3通道的索引（双线性插值）
        /// </summary>
        /// <param name="x">Input，浮点的横坐标</param>
        /// <param name="y">Input，浮点的纵坐标</param>
        /// <returns>结果索引，核心区域外为-1</returns>
        public short GetIndexIR3(float x, float y)
        {
            // Same neighbour scheme for the third infrared grid.
            int x1 = (int)x, x2 = x1 + 1;
            int y1 = (int)y, y2 = y1 + 1;
            float a = x - x1;
            float b = y - y1;
            float f1 = GetIndexIR3(x1, y1);
            float f2 = GetIndexIR3(x2, y1);
            float f3 = GetIndexIR3(x1, y2);
            float f4 = GetIndexIR3(x2, y2);
            if ((f1 < 0.0) || (f2 < 0.0) || (f3 < 0.0) || (f4 < 0.0))
            {
                return -1;
            }
            float fr = Interp_2Line_4Point(a, b, f1, f2, f3, f4);
            // Rounds like IR1, with 0.5 added before truncation.
            return (short)(fr + 0.5);
        }

        /// <summary>
        /// 获取IR3通道在点(x, y)处的值
        /// </summary>
        /// <param name="x">横坐标</param>
        /// <param name="y">纵坐标</param>
        /// <returns>计算返回的索引值，超出有效区域时为-1</returns>
        public short GetIndexIR3(int x, int y)
        {
            if (!InRect5KM(x, y))
            {
                return -1;
            }

            // Row-major lookup into m_idx_ir3.
            return m_idx_ir3[y * (int)SIZE.WIDTH_5KM + x];
        }

     
        /// <summary>
        /// 4个近邻计算IR3通道的真实值（双线性插值）
        /// </summary>
        /// <param name="x">浮点的横坐标</param>
        /// <param name="y">浮点的纵坐标</param>
        /// <returns>真实值，核心区域外为-1.0</returns>
        public float GetValueIR3(float x, float y)
        {
            // Calibrated interpolation for the third infrared channel.
            int x1 = (int)x, x2 = x1 + 1;
            int y1 = (int)y, y2 = y1 + 1;
            float a = x - x1;
            float b = y - y1;
            float f1 = GetValueIR3(x1, y1);
            float f2 = GetValueIR3(x2, y1);
            float f3 = GetValueIR3(x1, y2);
            float f4 = GetValueIR3(x2, y2);
            if ((f1 < 0.0) || (f2 < 0.0) || (f3 < 0.0) || (f4 < 0.0))
            {
                return -1.0f;
            }
            float fr = Interp_2Line_4Point(a, b, f1, f2, f3, f4);
            return fr;
        }

        /// <summary>
        /// 获取IR3通道在点(x, y)处的真实值
        /// </summary>
        /// <param name="x">横坐标</param>
        /// <param name="y">纵坐标</param>
        /// <returns>计算返回的索引值，超出有效区域时为-1.0</returns>
        public float GetValueIR3(int x, int y)
        {
            short index = GetIndexIR3(x, y);
            // The range check matches the 1024-entry m_cal_ir3 table.
            if ((index >= 0) && (index <= 1023))
            {
                return m_cal_ir3[index];
            }

            return -1;
        }


        /// <summary>
        /// 4个近邻计算IR4通道的索引（双线性插值）
        /// </summary>
        /// <param name="x">Input，浮点的横坐标</param>
        /// <param name="y">Input，浮点的纵坐标</param>
        /// <returns>结果索引，核心区域外为-1</returns>
        public short GetIndexIR4(float x, float y)
        {
            // Same neighbour scheme for the fourth infrared grid.
            int x1 = (int)x, x2 = x1 + 1;
            int y1 = (int)y, y2 = y1 + 1;
            float a = x - x1;
            float b = y - y1;
            float f1 = GetIndexIR4(x1, y1);
            float f2 = GetIndexIR4(x2, y1);
            float f3 = GetIndexIR4(x1, y2);
            float f4 = GetIndexIR4(x2, y2);
            if ((f1 < 0.0) || (f2 < 0.0) || (f3 < 0.0) || (f4 < 0.0))
            {
                return -1;
            }
            float fr = Interp_2Line_4Point(a, b, f1, f2, f3, f4);
            // Rounds like IR1, with 0.5 added before truncation.
            return (short)(fr + 0.5);
        }

        /// <summary>
        /// 获取IR4通道在点(x, y)处的值
        /// </summary>
        /// <param name="x">横坐标</param>
        /// <param name="y">纵坐标</param>
        /// <returns>计算返回的索引值，超出有效区域时为-1</returns>
        public short GetIndexIR4(int x, int y)
        {
            if (!InRect5KM(x, y))
            {
                return -1;
            }

            // Row-major lookup into m_idx_ir4.
            return m_idx_ir4[y * (int)SIZE.WIDTH_5KM + x];
        }

     
        /// <summary>
        /// 4个近邻计算IR4通道的真实值（双线性插值）
        /// </summary>
        /// <param name="x">浮点的横坐标</param>
        /// <param name="y">浮点的纵坐标</param>
        /// <returns>真实值，核心区域外为-1.0</returns>
        public float GetValueIR4(float x, float y)
        {
            // Calibrated interpolation for the fourth infrared channel.
            int x1 = (int)x, x2 = x1 + 1;
            int y1 = (int)y, y2 = y1 + 1;
            float a = x - x1;
            float b = y - y1;
            float f1 = GetValueIR4(x1, y1);
            float f2 = GetValueIR4(x2, y1);
            float f3 = GetValueIR4(x1, y2);
            float f4 = GetValueIR4(x2, y2);
            if ((f1 < 0.0) || (f2 < 0.0) || (f3 < 0.0) || (f4 < 0.0))
            {
                return -1.0f;
            }
            float fr = Interp_2Line_4Point(a, b, f1, f2, f3, f4);
            return fr;
        }

        /// <summary>
        /// 获取IR4通道在点(x, y)处的真实值
        /// </summary>
        /// <param name="x">横坐标</param>
        /// <param name="y">纵坐标</param>
        /// <returns>计算返回的索引值，超出有效区域时为-1.0</returns>
        public float GetValueIR4(int x, int y)
        {
            short index = GetIndexIR4(x, y);
            // The range check matches the 1024-entry m_cal_ir4 table.
            if ((index >= 0) && (index <= 1023))
            {
                return m_cal_ir4[index];
            }

            return -1;
        }


        /// <summary>
        /// 4个近邻计算VIS通道的索引（双线性插值）
        /// </summary>
        /// <param name="x">Input，浮点的横坐标</param>
        /// <param name="y">Input，浮点的纵坐标</param>
        /// <returns>结果索引，核心区域外为-1</returns>
        public sbyte GetIndexVIS(float x, float y)
        {
            // Same neighbour scheme on the visible grid, with 8-bit signed indices.
            int x1 = (int)x, x2 = x1 + 1;
            int y1 = (int)y, y2 = y1 + 1;
            float a = x - x1;
            float b = y - y1;
            float f1 = GetIndexVIS(x1, y1);
            float f2 = GetIndexVIS(x2, y1);
            float f3 = GetIndexVIS(x1, y2);
            float f4 = GetIndexVIS(x2, y2);
            if ((f1 < 0.0) || (f2 < 0.0) || (f3 < 0.0) || (f4 < 0.0))
            {
                return -1;
            }
            float fr = Interp_2Line_4Point(a, b, f1, f2, f3, f4);
            // The rounded result is cast to sbyte; valid neighbours are 0 to 63 once GetValueVIS
            // checks them, but this method does not check that range.
            return (sbyte)(fr + 0.5);
        }
        
        /// <summary>
        /// 获取VIS通道在点(x, y)处的值
        /// </summary>
        /// <param name="x">横坐标</param>
        /// <param name="y">纵坐标</param>
        /// <returns>计算返回的索引值，超出有效区域时为-1</returns>
        public sbyte GetIndexVIS(int x, int y)
        {
            if (!InRect5KM(x, y))
            {
                return -1;
            }

            // Row-major lookup into m_idx_vis5km, which has the same 2288 stride as the infrared
            // grids.
            return m_idx_vis5km[y * (int)SIZE.WIDTH_5KM + x];
        }

 
        /// <summary>
        /// 4个近邻计算VIS通道的真实值（双线性插值）
        /// </summary>
        /// <param name="x">浮点的横坐标</param>
        /// <param name="y">浮点的纵坐标</param>
        /// <returns>真实值，核心区域外为-1.0</returns>
        public float GetValueVIS(float x, float y)
        {
            // Calibrated interpolation for the visible channel, built from the integer
            // GetValueVIS.
            int x1 = (int)x, x2 = x1 + 1;
            int y1 = (int)y, y2 = y1 + 1;
            float a = x - x1;
            float b = y - y1;
            float f1 = GetValueVIS(x1, y1);
            float f2 = GetValueVIS(x2, y1);
            float f3 = GetValueVIS(x1, y2);
            float f4 = GetValueVIS(x2, y2);
            if ((f1 < 0.0) || (f2 < 0.0) || (f3 < 0.0) || (f4 < 0.0))
            {
                return -1.0f;
            }
            float fr = Interp_2Line_4Point(a, b, f1, f2, f3, f4);
            return fr;
        }
        
        /// <summary>
        /// 获取VIS通道在点(x, y)处的真实值
        /// </summary>
        /// <param name="x">横坐标</param>
        /// <param name="y">纵坐标</param>
        /// <returns>计算返回的索引值，超出有效区域时为-1.0</returns>
        public float GetValueVIS(int x, int y)
        {
            sbyte index = GetIndexVIS(x, y);
            // Only 0 to 63 index the 64-entry m_cal_vis table; other values, including -1, return
            // -1.
            if ((index >= 0) && (index <= 63))
            {
                return m_cal_vis[index];
            }

            return -1;
        }


        /// <summary>
        /// 经过4点的线性插值
        /// </summary>
        /// <param name="a">x位置</param>
        /// <param name="b">y位置</param>
        /// <param name="f1">点的值</param>
        /// <param name="f2">点的值</param>
        /// <param name="f3">点的值</param>
        /// <param name="f4">点的值</param>
        /// <returns>插值结果</returns>
        public static float Interp_2Line_4Point(float a, float b, float f1, float f2, float f3, float f4)
        {
            // f1 lies at (x1,y1), f2 at (x2,y1), f3 at (x1,y2) and f4 at (x2,y2), with weights
            // (1-a)(1-b), a(1-b), (1-a)b and ab that sum to 1. Example: a=0.25, b=0.5 and values
            // 10, 20, 30, 40 give 3.75+2.5+11.25+5 = 22.5.
            float k1 = 1 - a;
            float k2 = 1 - b;
            float fr = f1 * k1 * k2 + f2 * a * k2 + f3 * k1 * b + f4 * a * b;
            return fr;
        }

    }
}
