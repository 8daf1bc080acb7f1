// Stand-in for the HDF5DotNet assembly, which no registry here serves and which would not load
// under Mono. It holds only the members that NOMDataset calls and does the real work through
// Debian's libhdf5 (package libhdf5-103-1). Every negative return of libhdf5 throws.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace HDF5DotNet
{
    /// <summary>
    /// HDF5对象标识
    /// </summary>
    public abstract class H5Id
    {
        /// <summary>
        /// libhdf5的hid_t
        /// </summary>
        internal readonly long _id;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="id">libhdf5的hid_t</param>
        internal H5Id(long id)
        {
            _id = id;
        }
    }

    /// <summary>
    /// 已打开的文件
    /// </summary>
    public class H5FileId : H5Id
    {
        internal H5FileId(long id) : base(id)
        {
        }
    }

    /// <summary>
    /// 已打开的数据集
    /// </summary>
    public class H5DataSetId : H5Id
    {
        internal H5DataSetId(long id) : base(id)
        {
        }
    }

    /// <summary>
    /// 数据类型
    /// </summary>
    public class H5DataTypeId : H5Id
    {
        internal H5DataTypeId(long id) : base(id)
        {
        }

        /// <summary>
        /// libhdf5预定义的本机类型，如H5T_NATIVE_FLOAT
        /// </summary>
        /// <param name="type">类型</param>
        public H5DataTypeId(H5T.H5Type type) : base(H5Native.Global("H5T_" + type + "_g"))
        {
        }
    }

    /// <summary>
    /// 读写用的数组
    /// </summary>
    /// <typeparam name="T">元素类型</typeparam>
    public class H5Array<T>
    {
        /// <summary>
        /// 调用者提供的数组
        /// </summary>
        internal readonly T[] _array;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="array">调用者提供的数组</param>
        public H5Array(T[] array)
        {
            _array = array;
        }
    }

    /// <summary>
    /// 文件操作
    /// </summary>
    public static class H5F
    {
        /// <summary>
        /// 打开方式
        /// </summary>
        public enum OpenMode : uint
        {
            ACC_RDONLY = 0,
        }

        /// <summary>
        /// 打开文件
        /// </summary>
        /// <param name="fileName">文件全路径</param>
        /// <param name="mode">打开方式</param>
        /// <returns>文件标识</returns>
        public static H5FileId open(string fileName, OpenMode mode)
        {
            return new H5FileId(H5Native.Check(H5Native.H5Fopen(fileName, (uint)mode, 0), "H5Fopen"));
        }

        /// <summary>
        /// 关闭文件
        /// </summary>
        /// <param name="fileId">文件标识</param>
        public static void close(H5FileId fileId)
        {
            H5Native.Check(H5Native.H5Fclose(fileId._id), "H5Fclose");
        }
    }

    /// <summary>
    /// 数据集操作
    /// </summary>
    public static class H5D
    {
        /// <summary>
        /// 打开数据集
        /// </summary>
        /// <param name="fileId">文件标识</param>
        /// <param name="datasetName">dataset名称</param>
        /// <returns>数据集标识</returns>
        public static H5DataSetId open(H5FileId fileId, string datasetName)
        {
            return new H5DataSetId(H5Native.Check(H5Native.H5Dopen2(fileId._id, datasetName, 0), "H5Dopen2"));
        }

        /// <summary>
        /// 关闭数据集
        /// </summary>
        /// <param name="dataSetId">数据集标识</param>
        public static void close(H5DataSetId dataSetId)
        {
            H5Native.Check(H5Native.H5Dclose(dataSetId._id), "H5Dclose");
        }

        /// <summary>
        /// 把整个数据集读入数组，元素个数须与数组长度相同
        /// </summary>
        /// <param name="dataSetId">数据集标识</param>
        /// <param name="typeId">内存中的类型</param>
        /// <param name="data">目标数组</param>
        public static void read<T>(H5DataSetId dataSetId, H5DataTypeId typeId, H5Array<T> data)
        {
            GCHandle handle = GCHandle.Alloc(data._array, GCHandleType.Pinned);
            try
            {
                Read(dataSetId, typeId, data._array.Length, handle.AddrOfPinnedObject());
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>
        /// 读取只有一个元素的数据集，复合类型按成员名匹配
        /// </summary>
        /// <param name="dataSetId">数据集标识</param>
        /// <param name="typeId">内存中的类型</param>
        /// <param name="data">目标结构</param>
        public static void readScalar<T>(H5DataSetId dataSetId, H5DataTypeId typeId, ref T data)
        {
            int size = Math.Max(Marshal.SizeOf(typeof(T)), (int)H5Native.H5Tget_size(typeId._id));
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Read(dataSetId, typeId, 1, buffer);
                data = (T)Marshal.PtrToStructure(buffer, typeof(T));
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        // Reads the whole dataset. It throws before the read when the dataset holds another number
        // of elements than the buffer, so libhdf5 never writes past it.
        static void Read(H5DataSetId dataSetId, H5DataTypeId typeId, long count, IntPtr buffer)
        {
            long space = H5Native.Check(H5Native.H5Dget_space(dataSetId._id), "H5Dget_space");
            long points = H5Native.H5Sget_simple_extent_npoints(space);
            H5Native.H5Sclose(space);
            if (points != count)
            {
                throw new IOException("dataset holds " + points + " elements, the array " + count);
            }
            H5Native.Check(H5Native.H5Dread(dataSetId._id, typeId._id, 0, 0, 0, buffer), "H5Dread");
        }
    }

    /// <summary>
    /// 数据类型操作
    /// </summary>
    public static class H5T
    {
        /// <summary>
        /// 可创建的类型类别（H5T_class_t）
        /// </summary>
        public enum CreateClass
        {
            COMPOUND = 6,
        }

        /// <summary>
        /// 预定义的本机类型
        /// </summary>
        public enum H5Type
        {
            NATIVE_INT8,
            NATIVE_INT16,
            NATIVE_UINT16,
            NATIVE_FLOAT,
            NATIVE_DOUBLE,
        }

        /// <summary>
        /// 创建类型
        /// </summary>
        /// <param name="typeClass">类别</param>
        /// <param name="size">字节数</param>
        /// <returns>类型标识</returns>
        public static H5DataTypeId create(CreateClass typeClass, int size)
        {
            return new H5DataTypeId(H5Native.Check(H5Native.H5Tcreate((int)typeClass, (IntPtr)size), "H5Tcreate"));
        }

        /// <summary>
        /// 向复合类型加入成员
        /// </summary>
        /// <param name="typeId">复合类型</param>
        /// <param name="name">成员名</param>
        /// <param name="offset">字节偏移</param>
        /// <param name="memberType">成员类型</param>
        public static void insert(H5DataTypeId typeId, string name, int offset, H5Type memberType)
        {
            long member = new H5DataTypeId(memberType)._id;
            H5Native.Check(H5Native.H5Tinsert(typeId._id, name, (IntPtr)offset, member), "H5Tinsert");
        }

        /// <summary>
        /// 关闭类型
        /// </summary>
        /// <param name="typeId">类型标识</param>
        public static void close(H5DataTypeId typeId)
        {
            H5Native.Check(H5Native.H5Tclose(typeId._id), "H5Tclose");
        }
    }

    /// <summary>
    /// libhdf5的本机函数
    /// </summary>
    internal static class H5Native
    {
        const string LIB = "libhdf5_serial.so.103";

        static H5Native()
        {
            Check(H5open(), "H5open");
            // The callers report a failure by their return value, so libhdf5 prints no error stack.
            H5Eset_auto2(0, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// 负的返回值抛出异常
        /// </summary>
        /// <param name="ret">返回值</param>
        /// <param name="function">函数名</param>
        /// <returns>返回值</returns>
        internal static long Check(long ret, string function)
        {
            if (ret < 0)
            {
                throw new IOException(function + " failed");
            }
            return ret;
        }

        /// <summary>
        /// 读取libhdf5的全局标识，如H5T_NATIVE_FLOAT_g
        /// </summary>
        /// <param name="name">符号名</param>
        /// <returns>标识</returns>
        internal static long Global(string name)
        {
            return Marshal.ReadInt64(dlsym(dlopen(LIB, 2), name));
        }

        [DllImport("libdl.so.2")]
        static extern IntPtr dlopen(string fileName, int flags);
        [DllImport("libdl.so.2")]
        static extern IntPtr dlsym(IntPtr handle, string symbol);

        [DllImport(LIB)]
        static extern int H5open();
        [DllImport(LIB)]
        static extern int H5Eset_auto2(long stack, IntPtr func, IntPtr clientData);
        [DllImport(LIB)]
        internal static extern long H5Fopen(string name, uint flags, long accessList);
        [DllImport(LIB)]
        internal static extern int H5Fclose(long file);
        [DllImport(LIB)]
        internal static extern long H5Dopen2(long file, string name, long accessList);
        [DllImport(LIB)]
        internal static extern int H5Dclose(long dataSet);
        [DllImport(LIB)]
        internal static extern long H5Dget_space(long dataSet);
        [DllImport(LIB)]
        internal static extern int H5Dread(long dataSet, long memType, long memSpace, long fileSpace, long transferList, IntPtr buffer);
        [DllImport(LIB)]
        internal static extern long H5Sget_simple_extent_npoints(long space);
        [DllImport(LIB)]
        internal static extern int H5Sclose(long space);
        [DllImport(LIB)]
        internal static extern long H5Tcreate(int typeClass, IntPtr size);
        [DllImport(LIB)]
        internal static extern int H5Tinsert(long type, string name, IntPtr offset, long member);
        [DllImport(LIB)]
        internal static extern IntPtr H5Tget_size(long type);
        [DllImport(LIB)]
        internal static extern int H5Tclose(long type);
    }
}
