/*
 * Checks that the CAD text built by BIMCollectors for a furniture instance, a wall and a room can
 * be parsed back by PitStaticClassFunctions into metre values. Each test builds its elements on
 * level "EG" at height 0, gives coordinates in metres through M, then compares the parsed arrays
 * to nine decimal places. One test switches the thread to a German culture to check that the text
 * still uses dots for decimals.
 */
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using PitClassFunctions;
using PlatformUtilsMgd;
using Xunit;

namespace PitISRevitInterface.Tests
{
    public class CadDataTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so every test gets its own host
        /// and level.
        /// </summary>
        readonly TestHost m_host = new TestHost();
        readonly Level m_level;

        public CadDataTests()
        {
            m_level = m_host.AddLevel("EG", 0);
        }

        /// <summary>A model point given in metres.</summary>
        static XYZ M(double x, double y, double z)
        {
            // XYZ values are in feet, Revit's internal unit, so metre inputs are converted here
            // and the parsed CAD data is expected back in metres.
            return new XYZ(UnitConversions.MToFoot(x), UnitConversions.MToFoot(y), UnitConversions.MToFoot(z));
        }

        static void AssertMetres(double[] expected, double[] actual)
        {
            Assert.Equal(expected.Length, actual.Length);
            // The precision of 9 decimal places allows for rounding in the metre-to-foot-to-metre
            // round trip.
            for (int i = 0; i < expected.Length; i++) Assert.Equal(expected[i], actual[i], 9);
        }

        [Fact]
        public void ElementCadDataOfAnInstanceAndAWallReadsBackInMetres()
        {
            FamilySymbol symbol = new FamilySymbol(new Family(m_host.Doc, "Tisch", BuiltInCategory.OST_Furniture), "T1");
            FamilyInstance table = new FamilyInstance(m_host.Doc, symbol, M(1.5, 2.25, 0), m_level);
            table.HostBoundingBox = new BoundingBoxXYZ { Min = M(1, 2, 0), Max = M(2, 2.5, 0.8) };
            Wall wall = new Wall(m_host.Doc, new WallType(m_host.Doc, "W"), m_level, M(0, 0, 0), M(4, 2, 0));

            string tableData = BIMCollectors.elementCAD_Data(table);
            PitStaticClassFunctions.getLOCATIONPOINT(tableData, out double[] point);
            PitStaticClassFunctions.getBOUNDINGBOX(tableData, out double[] box);
            PitStaticClassFunctions.getLOCATIONCURVE(BIMCollectors.elementCAD_Data(wall), out double[] curve);

            AssertMetres(new[] { 1.5, 2.25, 0 }, point);
            // The box is read as min, centre, max: the centre (1.5, 2.25, 0.4) is the midpoint of
            // (1, 2, 0) and (2, 2.5, 0.8).
            AssertMetres(new[] { 1, 2, 0, 1.5, 2.25, 0.4, 2, 2.5, 0.8 }, box);
            // The curve is read as start, midpoint, end: halfway between (0,0,0) and (4,2,0) is
            // (2,1,0).
            AssertMetres(new double[] { 0, 0, 0, 2, 1, 0, 4, 2, 0 }, curve);
        }

        [Fact]
        public void CadTextKeepsDotDecimalsUnderACommaCulture()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // de-DE uses a comma as its decimal separator, so this shows whether writing or
            // parsing the text depends on the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // With false, the coordinates come back exactly as given (1.5, -2.25, 0), joined
                // by semicolons.
                Assert.Equal("1.5;-2.25;0", BIMCollectors.CAD_DataPoint(new XYZ(1.5, -2.25, 0), false));
                PitStaticClassFunctions.getLOCATIONPOINT("LOCATIONPOINT(1.5;2.25;0)", out double[] point);
                Assert.Equal(new[] { 1.5, 2.25, 0 }, point);
            }
            finally
            {
                // Restoring the culture in finally keeps a failed assert from leaving German
                // number formatting on the thread.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void RoomCadDataGivesTheOutlineAndBoxInMetres()
        {
            // A 5 m by 4 m rectangle with no boundary elements (null) and a height of 3 m, which
            // becomes the box's top z.
            Room room = new Room(m_host.Doc, m_level, "Buero", "1", new[] { M(0, 0, 0), M(5, 0, 0), M(5, 4, 0), M(0, 4, 0) }, null, UnitConversions.MToFoot(3));

            string data = BIMCollectors.roomCAD_Data(room, SpatialElementBoundaryLocation.Center, "");
            PitStaticClassFunctions.getPOLYLINE_SIZE(data, out int size);
            PitStaticClassFunctions.getBOUNDINGBOX(data, out double[] box);

            Assert.Equal(4, size);
            AssertMetres(new double[] { 0, 0, 0, 5, 0, 0, 5, 4, 0, 0, 4, 0 }, PitStaticClassFunctions.getPOLYLINEDbl(data));
            // Min (0,0,0), max (5,4,3) and the centre halfway between them, (2.5, 2, 1.5).
            AssertMetres(new double[] { 0, 0, 0, 2.5, 2, 1.5, 5, 4, 3 }, box);
            Assert.DoesNotContain("STAIRRUIDS", data);
        }

        [Fact]
        public void RoomOutlineLeavesOutSegmentsAlongStructuralColumns()
        {
            Element column = m_host.Doc.Add(new Element());
            column.SetCategory(BuiltInCategory.OST_StructuralColumns);
            XYZ[] corners = { M(0, 0, 0), M(5, 0, 0), M(5, 4, 0), M(0, 4, 0) };
            // The second segment, from (5,0) to (5,4), is bounded by the structural column.
            Room room = new Room(m_host.Doc, m_level, "Buero", "1", corners, new[] { null, column.Id, null, null });

            string data = BIMCollectors.roomCAD_Data(room, SpatialElementBoundaryLocation.Center);
            PitStaticClassFunctions.getPOLYLINE_SIZE(data, out int size);

            // The outline keeps only the start points of the remaining segments, (0,0), (5,4) and
            // (0,4), so the corner (5,0) disappears along with the column's segment.
            Assert.Equal(3, size);
            AssertMetres(new double[] { 0, 0, 0, 5, 4, 0, 0, 4, 0 }, PitStaticClassFunctions.getPOLYLINEDbl(data));
        }
    }
}
