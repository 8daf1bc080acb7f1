/*
 * Checks NOMDataset against HDF5 files written by the shared NomFiles fixture, whose Index and Cal
 * formulas give every expected index and calibrated value. The constructor gathers the five
 * channels' GetIndex and GetValue overloads into arrays ordered IR1..IR4 then VIS, so one loop
 * checks every channel at the same positions. Tests cover a full read, reads that must fail,
 * format detection that leaves no HDF5 object open, and satellite naming. Further tests cover
 * results of -1 outside the grid or table, and blending of four neighbours at a fractional
 * position.
 */
using System;
using System.IO;
using Xunit;

namespace Satellite.Tests
{
    /// <summary>
    /// NOMDataset的读取、命名、取值和插值
    /// </summary>
    public class NOMDatasetTests : IClassFixture<NomFiles>
    {
        /// <summary>
        /// IClassFixture gives all tests in this class one shared NomFiles, so the full file is
        /// written and read only once.
        /// </summary>
        readonly NomFiles _files;
        readonly Func<int, int, int>[] _indexAt;
        readonly Func<int, int, float>[] _valueAt;
        readonly Func<float, float, int>[] _indexNear;
        readonly Func<float, float, float>[] _valueNear;

        public NOMDatasetTests(NomFiles files)
        {
            _files = files;
            NOMDataset nom = files.m_dataset;
            // Element c of each array is channel c of NomFiles.Index and Cal: 0..3 for IR1..IR4, 4
            // for VIS; the int and float overloads are kept apart because the float ones blend
            // neighbours.
            _indexAt = new Func<int, int, int>[] { (x, y) => nom.GetIndexIR1(x, y), (x, y) => nom.GetIndexIR2(x, y),
                (x, y) => nom.GetIndexIR3(x, y), (x, y) => nom.GetIndexIR4(x, y), (x, y) => nom.GetIndexVIS(x, y) };
            _valueAt = new Func<int, int, float>[] { (x, y) => nom.GetValueIR1(x, y), (x, y) => nom.GetValueIR2(x, y),
                (x, y) => nom.GetValueIR3(x, y), (x, y) => nom.GetValueIR4(x, y), (x, y) => nom.GetValueVIS(x, y) };
            _indexNear = new Func<float, float, int>[] { (x, y) => nom.GetIndexIR1(x, y), (x, y) => nom.GetIndexIR2(x, y),
                (x, y) => nom.GetIndexIR3(x, y), (x, y) => nom.GetIndexIR4(x, y), (x, y) => nom.GetIndexVIS(x, y) };
            _valueNear = new Func<float, float, float>[] { (x, y) => nom.GetValueIR1(x, y), (x, y) => nom.GetValueIR2(x, y),
                (x, y) => nom.GetValueIR3(x, y), (x, y) => nom.GetValueIR4(x, y), (x, y) => nom.GetValueVIS(x, y) };
        }

        [Fact]
        public void H5ReadFile_ReadsHeaderTablesAndGrids()
        {
            NOMDataset nom = new NOMDataset();

            Assert.True(nom.H5ReadFile(_files.m_fullFile));
            Assert.Equal(104.5f, nom.m_nomInfo.nadirLon);
            Assert.Equal(new DateTime(2026, 6, 15, 8, 30, 0), nom.m_nomInfo.scanTime);
            // Cal(4, 63) is 10000 × 5 + 63 = 50063, the last VIS table entry.
            Assert.Equal(NomFiles.Cal(4, 63), nom.m_cal_vis[63]);
            // Grids are row-major with 2288 columns, so x = 2287, y = 2286 sits at 2286 × 2288 +
            // 2287.
            Assert.Equal(NomFiles.Index(3, 2287, 2286), nom.m_idx_ir4[2286 * 2288 + 2287]);
        }

        [Fact]
        public void H5ReadFile_FailsOnMissingDatasetAndBadHeader()
        {
            // The first file lacks only the NOMChannelIR3 dataset; the second has a header whose
            // month is 13 and must be refused.
            Assert.False(new NOMDataset().H5ReadFile(_files.WriteNom(104.5f, 6, true, "NOMChannelIR3")));
            Assert.False(new NOMDataset().H5ReadNOMFileInfo(_files.WriteNom(104.5f, 13, false, null)));
        }

        [Fact]
        public void TestNOMFormat_NeedsAnHdf5FileWithNomFileInfoAndClosesIt()
        {
            string text = Path.Combine(_files.m_dir, "plain.txt");
            File.WriteAllText(text, "not an HDF5 file");
            // The count of open HDF5 objects is taken before and compared after, so TestNOMFormat
            // must close what it opens on success and on both failures.
            long open = NomFiles.OpenObjects();

            Assert.True(NOMDataset.TestNOMFormat(_files.m_fullFile));
            Assert.False(NOMDataset.TestNOMFormat(text));
            // A valid HDF5 file that has no NomFileInfo dataset.
            Assert.False(NOMDataset.TestNOMFormat(_files.WriteDoubles(new double[] { 1.0 })));
            Assert.Equal(open, NomFiles.OpenObjects());
        }

        [Fact]
        public void H5ReadArray_ReadsDoublesAndFailsOnMissingDataset()
        {
            string path = _files.WriteDoubles(new[] { 1.5, -2.25, 3e10 });
            double[] data = new double[3];

            // The array must already have the dataset's three elements.
            Assert.True(new NOMDataset().H5ReadArray(path, "Doubles", ref data));
            Assert.Equal(new[] { 1.5, -2.25, 3e10 }, data);
            Assert.False(new NOMDataset().H5ReadArray(path, "Missing", ref data));
        }

        /// <summary>
        /// Nadir longitudes 105, 86.5 and 140 name three satellites; 120 matches none of them.
        /// </summary>
        [Theory]
        [InlineData(105.0f, "FY2C ")]
        [InlineData(86.5f, "FY2D ")]
        [InlineData(140.0f, "MTSAT ")]
        [InlineData(120.0f, "未知卫星")]
        public void ToString_NamesSatelliteByNadirLonThenScanTime(float nadirLon, string satellite)
        {
            NOMDataset nom = new NOMDataset();

            Assert.True(nom.H5ReadNOMFileInfo(_files.WriteNom(nadirLon, 6, false, null)));
            // The "f" format follows the current culture; the expected text is built the same way,
            // so it matches in any culture.
            Assert.Equal(satellite + new DateTime(2026, 6, 15, 8, 30, 0).ToString("f") + "标称数据集", nom.ToString());
        }

        [Fact]
        public void GetIndexAndValue_UseEachChannelsGridAndTableInsideTheGrid()
        {
            for (int c = 0; c < 5; c++)
            {
                // For IR1 at (10, 2) the index is (10 + 6 + 0) % 1000 = 16 and the value Cal(0,
                // 16) = 10016; for VIS it is (10 + 2 + 5) % 60 = 17.
                int index = NomFiles.Index(c, 10, 2);
                Assert.Equal(index, _indexAt[c](10, 2));
                Assert.Equal(NomFiles.Cal(c, index), _valueAt[c](10, 2));
                Assert.Equal(NomFiles.Index(c, 2287, 2287), _indexAt[c](2287, 2287));
                // The grid side is 2288, so 0..2287 are inside and each of these four positions is
                // just outside, giving -1 for both index and value.
                foreach (int[] outside in new[] { new[] { 2288, 0 }, new[] { -1, 0 }, new[] { 0, 2288 }, new[] { 0, -1 } })
                {
                    Assert.Equal(-1, _indexAt[c](outside[0], outside[1]));
                    Assert.Equal(-1f, _valueAt[c](outside[0], outside[1]));
                }
            }
            // 9151 is the last inside and 9152 the first outside position on a side of 4 × 2288 =
            // 9152.
            Assert.True(_files.m_dataset.InRect1KM(9151, 9151));
            Assert.False(_files.m_dataset.InRect1KM(9152, 0));
            Assert.False(_files.m_dataset.InRect1KM(0, -1));
        }

        [Fact]
        public void GetValue_IsMinusOneForIndicesOutsideTheTable()
        {
            NOMDataset nom = _files.m_dataset;

            // (23, 23) holds 1023, the last IR entry; (20, 20) holds 1024, which GetIndex returns
            // as stored while GetValue gives -1.
            Assert.Equal(NomFiles.Cal(0, 1023), nom.GetValueIR1(23, 23));
            Assert.Equal(1024, nom.GetIndexIR1(20, 20));
            Assert.Equal(-1f, nom.GetValueIR1(20, 20));
            // The VIS table has 64 entries: 63 is valid, while 64 at (21, 21) and -5 at (22, 22)
            // give -1.
            Assert.Equal(NomFiles.Cal(4, 63), nom.GetValueVIS(24, 24));
            Assert.Equal(-1f, nom.GetValueVIS(21, 21));
            Assert.Equal(-1f, nom.GetValueVIS(22, 22));
        }

        [Fact]
        public void FractionalPosition_BlendsTheFourNeighbours()
        {
            for (int c = 0; c < 5; c++)
            {
                // a = 0.25, b = 0.5: weights 0.375, 0.125, 0.375, 0.125 on (10,2), (11,2), (10,3), (11,3).
                float index = 0.375f * (NomFiles.Index(c, 10, 2) + NomFiles.Index(c, 10, 3))
                    + 0.125f * (NomFiles.Index(c, 11, 2) + NomFiles.Index(c, 11, 3));
                float value = 0.375f * (_valueAt[c](10, 2) + _valueAt[c](10, 3))
                    + 0.125f * (_valueAt[c](11, 2) + _valueAt[c](11, 3));

                // For IR1 the indices 16, 17, 19 and 20 blend to 0.375 × 35 + 0.125 × 37 = 17.75,
                // expected back rounded as 18; values are compared to two decimal places.
                Assert.Equal((int)Math.Round(index), _indexNear[c](10.25f, 2.5f));
                Assert.Equal(value, _valueNear[c](10.25f, 2.5f), 2);
                // At x = 2287.5 the right neighbour column 2288 is outside the grid, so the result
                // is -1; the value call checks the same for y.
                Assert.Equal(-1, _indexNear[c](2287.5f, 0f));
                Assert.Equal(-1f, _valueNear[c](0f, 2287.5f));
            }
        }
    }
}
