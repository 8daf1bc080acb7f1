// Test helper: writes NOM files and other HDF5 files through libhdf5, with its own DllImports,
// into a temporary folder that is deleted afterwards.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Satellite.Tests
{
    /// <summary>
    /// 测试用HDF5文件，以及从完整NOM文件读入的数据集
    /// </summary>
    public sealed class NomFiles : IDisposable
    {
        /// <summary>
        /// The same shared object that H5Native names, so writer and reader share one libhdf5
        /// instance and OpenObjects sees objects the reader left open.
        /// </summary>
        const string LIB = "libhdf5_serial.so.103";
        /// <summary>
        /// Every index grid is SIDE × SIDE, stored row by row: element i is x = i % SIDE, y = i /
        /// SIDE.
        /// </summary>
        const int SIDE = 2288;

        /// <summary>
        /// 临时目录
        /// </summary>
        public readonly string m_dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        /// <summary>
        /// 完整的NOM文件：星下点104.5，2026-06-15 08:30
        /// </summary>
        public readonly string m_fullFile;

        /// <summary>
        /// 从m_fullFile读入的数据集
        /// </summary>
        public readonly NOMDataset m_dataset = new NOMDataset();

        /// <summary>
        /// 构造函数
        /// </summary>
        public NomFiles()
        {
            // The directory must exist before WriteNom writes the full file into it; that file is
            // then read once into m_dataset for the tests that share it.
            Directory.CreateDirectory(m_dir);
            m_fullFile = WriteNom(104.5f, 6, true, null);
            m_dataset.H5ReadFile(m_fullFile);
        }

        /// <summary>
        /// 删除临时目录
        /// </summary>
        public void Dispose()
        {
            // Recursive, so every file written into the folder goes with it.
            Directory.Delete(m_dir, true);
        }

        /// <summary>
        /// 通道(0..3为IR1..IR4，4为VIS)在(x, y)处写入的索引
        /// </summary>
        public static int Index(int channel, int x, int y)
        {
            // IR indices fall in 0..999, inside the 1024-entry tables, and differ by channel
            // through the 100 × channel term: IR2 at (10, 2) is 116. VIS indices fall in 0..59,
            // inside 64 entries and within sbyte.
            return channel < 4 ? (x + 3 * y + 100 * channel) % 1000 : (x + y + 5) % 60;
        }

        /// <summary>
        /// 通道定标表中索引处的值
        /// </summary>
        public static float Cal(int channel, int index)
        {
            // The channel sits in the ten-thousands and the index below it, so Cal(4, 63) = 50063
            // shows which table a value came from.
            return 10000 * (channel + 1) + index;
        }

        /// <summary>
        /// 写入NOM文件：文件头，full时还有定标表和索引网格，不写名为skip的dataset
        /// </summary>
        public string WriteNom(float nadirLon, int month, bool full, string skip)
        {
            // A fresh name on every call, so files never collide within the folder.
            string path = Path.Combine(m_dir, Guid.NewGuid().ToString("N") + ".hdf");
            long file = H5Fcreate(path, 2, 0, 0);
            // Header layout: a float at byte 0, then five ushorts at 4, 6, 8, 10 and 12, 14 bytes
            // in all, matching the compound type's member offsets.
            byte[] header = new byte[14];
            BitConverter.GetBytes(nadirLon).CopyTo(header, 0);
            ushort[] time = { 2026, (ushort)month, 15, 8, 30 };
            string[] names = { "NOMCenterLon", "StartYear", "StartMonth", "StartDay", "StartHour", "StartMinute" };
            // Class 6 is COMPOUND, as in H5T.CreateClass; the member names are what a reader
            // matches fields by.
            long headerType = H5Tcreate(6, (IntPtr)14);
            H5Tinsert(headerType, names[0], (IntPtr)0, Native("FLOAT"));
            for (int i = 0; i < time.Length; i++)
            {
                BitConverter.GetBytes(time[i]).CopyTo(header, 4 + 2 * i);
                H5Tinsert(headerType, names[i + 1], (IntPtr)(4 + 2 * i), Native("UINT16"));
            }
            // No dimensions makes a scalar dataset holding the one header record.
            Write(file, "NomFileInfo", headerType, header, new ulong[0]);
            // Without full only the header is written, which the header and naming tests need.
            for (int c = 0; full && c < 5; c++)
            {
                string channel = c < 4 ? "IR" + (c + 1) : "VIS";
                float[] cal = new float[c < 4 ? 1024 : 64];
                short[] index = new short[SIDE * SIDE];
                for (int i = 0; i < cal.Length; i++)
                {
                    cal[i] = Cal(c, i);
                }
                for (int i = 0; i < index.Length; i++)
                {
                    index[i] = (short)Index(c, i % SIDE, i / SIDE);
                }
                // Indices at and just past the ends of the tables: IR 1023 and 1024, VIS 63, 64 and -5.
                index[20 * SIDE + 20] = 1024;
                index[21 * SIDE + 21] = 64;
                index[22 * SIDE + 22] = -5;
                index[23 * SIDE + 23] = 1023;
                index[24 * SIDE + 24] = 63;
                ulong[] grid = { SIDE, SIDE };
                // skip leaves one dataset out, so a read that needs it must fail; the tables hold
                // 1024 IR or 64 VIS floats.
                Write(file, "CALChannel" + channel, Native("FLOAT"), cal, new[] { (ulong)cal.Length }, skip);
                if (c < 4)
                {
                    Write(file, "NOMChannel" + channel, Native("INT16"), index, grid, skip);
                }
                else
                {
                    // The VIS grid is stored as 8-bit; every formula and planted value, including
                    // 64 and -5, fits in sbyte.
                    Write(file, "NOMChannel" + channel, Native("INT8"), Array.ConvertAll(index, i => (sbyte)i), grid, skip);
                }
            }
            H5Fclose(file);
            return path;
        }

        /// <summary>
        /// 写入只有一个double数组"Doubles"的HDF5文件
        /// </summary>
        public string WriteDoubles(double[] data)
        {
            string path = Path.Combine(m_dir, Guid.NewGuid().ToString("N") + ".hdf");
            long file = H5Fcreate(path, 2, 0, 0);
            Write(file, "Doubles", Native("DOUBLE"), data, new[] { (ulong)data.Length });
            H5Fclose(file);
            return path;
        }

        /// <summary>
        /// libhdf5中所有文件打开着的对象数
        /// </summary>
        public static long OpenObjects()
        {
            // The count comes back pointer-sized and is widened to long.
            return (long)H5Fget_obj_count(0x1F, 0x1F);
        }

        // Writes one dataset of the given dimensions (none: scalar), unless its name is skip.
        static void Write<T>(long file, string name, long type, T[] data, ulong[] dims, string skip = null)
        {
            // skip defaults to null and names are never null, so only an explicit skip drops a
            // dataset.
            if (name == skip)
            {
                return;
            }
            // The rank is dims.Length; zero dimensions give a scalar space.
            long space = H5Screate_simple(dims.Length, dims, IntPtr.Zero);
            long dataSet = H5Dcreate2(file, name, type, space, 0, 0, 0);
            // Pinned so the collector cannot move the array while libhdf5 reads from its address.
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            int written = H5Dwrite(dataSet, type, 0, 0, 0, handle.AddrOfPinnedObject());
            handle.Free();
            H5Dclose(dataSet);
            H5Sclose(space);
            // Checked only after the dataset and space are closed, so a failed write still
            // releases both.
            if (written < 0)
            {
                throw new IOException("writing " + name + " failed");
            }
        }

        // libhdf5's predefined native type, such as H5T_NATIVE_FLOAT.
        static long Native(string type)
        {
            // H5open runs first because libhdf5 fills its H5T_NATIVE_*_g globals during
            // initialisation; "FLOAT" reads H5T_NATIVE_FLOAT_g.
            H5open();
            return Marshal.ReadInt64(dlsym(dlopen(LIB, 2), "H5T_NATIVE_" + type + "_g"));
        }

        [DllImport("libdl.so.2")]
        static extern IntPtr dlopen(string fileName, int flags);
        [DllImport("libdl.so.2")]
        static extern IntPtr dlsym(IntPtr handle, string symbol);
        [DllImport(LIB)]
        static extern int H5open();
        [DllImport(LIB)]
        static extern long H5Fcreate(string name, uint flags, long createList, long accessList);
        [DllImport(LIB)]
        static extern int H5Fclose(long file);
        [DllImport(LIB)]
        static extern long H5Screate_simple(int rank, ulong[] dims, IntPtr maxDims);
        [DllImport(LIB)]
        static extern int H5Sclose(long space);
        [DllImport(LIB)]
        static extern long H5Tcreate(int typeClass, IntPtr size);
        [DllImport(LIB)]
        static extern int H5Tinsert(long type, string name, IntPtr offset, long member);
        [DllImport(LIB)]
        static extern long H5Dcreate2(long file, string name, long type, long space, long linkList, long createList, long accessList);
        [DllImport(LIB)]
        static extern int H5Dwrite(long dataSet, long memType, long memSpace, long fileSpace, long transferList, IntPtr buffer);
        [DllImport(LIB)]
        static extern int H5Dclose(long dataSet);
        [DllImport(LIB)]
        static extern IntPtr H5Fget_obj_count(long file, uint types);
    }
}
