/*
 * Checks UnitConversions in two ways. First, the 256-entry colour index table is compared against
 * spot RGB values, and the foot, metre, centimetre and millimetre factors are checked. Second,
 * Parameter.AsProjectUnitTypeDouble is checked against the document's length unit before and after
 * switching the units to imperial.
 */
using System.Linq;
using Autodesk.Revit.DB;
using PlatformUtilsMgd;
using Xunit;

namespace PitISRevitInterface.Tests
{
    public class UnitConversionsTests
    {
        [Fact]
        public void ColourIndexPaletteAndLengthConversionsGiveTheKnownValues()
        {
            // ACI spot values: fixed colours, the hue wheel (full and half saturation, darker shades), greys.
            var aci = new (int index, int rgb)[]
            {
                (1, 0xFF0000), (7, 0xFFFFFF), (8, 0x808080), (11, 0xFF7F7F), (20, 0xFF3F00),
                (94, 0x009900), (171, 0x7F7FFF), (250, 0x333333), (255, 0xFFFFFF)
            };
            Assert.Equal(256, UnitConversions.AcadColorIndexDict.Count);
            foreach (var entry in aci)
            {
                Color c = UnitConversions.AcadColorIndexDict[entry.index].rvtColor;
                // The components are packed as 0xRRGGBB. The index stays in the compared tuple so
                // a failure shows which entry differs.
                Assert.Equal((entry.index, entry.rgb), (entry.index, c.Red << 16 | c.Green << 8 | c.Blue));
            }

            XYZ metres = UnitConversions.FootToMPoint(new XYZ(10, -1, 0.5));
            // One foot is 0.3048 m, so (10, -1, 0.5) becomes (3.048, -0.3048, 0.1524). Rounding to
            // nine decimals removes floating-point noise.
            Assert.Equal(new[] { 3.048, -0.3048, 0.1524 }, new[] { metres.X, metres.Y, metres.Z }.Select(v => System.Math.Round(v, 9)));
            Assert.Equal(10, UnitConversions.MToFoot(3.048), 9);
            Assert.Equal(1, UnitConversions.CmToFoot(30.48), 9);
            Assert.Equal(1, UnitConversions.MmToFoot(304.8), 9);
        }

        [Fact]
        public void ParameterLengthsConvertToTheProjectsLengthUnit()
        {
            Document doc = new Document();
            Parameter elevation = doc.Add(new Element()).AddParameter(BuiltInParameter.INSTANCE_ELEVATION_PARAM, 10.0);

            // With the default units, 10 ft reads as 3048, the same length in millimetres (10 x
            // 304.8).
            Assert.Equal(3048, elevation.AsProjectUnitTypeDouble(), 9);

            Transaction t = new Transaction(doc, "Units");
            t.Start();
            doc.SetUnits(new Units(UnitSystem.Imperial));
            t.Commit();
            // After switching to imperial units, the same internal 10 ft reads back unchanged.
            Assert.Equal(10, elevation.AsProjectUnitTypeDouble(), 9);
        }
    }
}
