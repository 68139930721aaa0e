/*
 * Runs the static readers of PitStaticClassFunctions on two samples embedded as resources, a CAD
 * data text and a DXF text, and checks the numbers each reader returns. Both samples are loaded
 * once into static fields that all tests share. Readers hand back flat arrays of x, y, z values
 * through out parameters. The last two tests cover text that has no tags and an empty DXF text.
 */
using System.Reflection;
using System.Resources;
using PitClassFunctions;
using Xunit;

namespace PitISRevitInterface.Tests
{
    public class PitClassFunctionsTests
    {
        /// <summary>
        /// The base name has to match the embedded resource set in the assembly that contains
        /// PitStaticClassFunctions, otherwise no sample can be read.
        /// </summary>
        static readonly ResourceManager s_res = new ResourceManager("PitClassFunctions.Properties.Resources", typeof(PitStaticClassFunctions).Assembly);
        static readonly string s_cad = s_res.GetString("TestCAD_Data");
        static readonly string s_dxf = s_res.GetString("TestDxf");

        [Fact]
        public void TheProgramRunsOnItsEmbeddedSamples()
        {
            // Main is non-public and static, so reflection invokes it with an empty argument
            // array. The test passes if nothing throws.
            typeof(Test).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new string[0] });
        }

        [Fact]
        public void LocationPointIsReadFromTheSample()
        {
            PitStaticClassFunctions.getLOCATIONPOINT(s_cad, out double[] point);
            Assert.Equal(new[] { 1.5, 2.25, 0 }, point);
        }

        [Fact]
        public void LocationCurveGivesStartMiddleAndEnd()
        {
            PitStaticClassFunctions.getLOCATIONCURVE(s_cad, out double[] curve);
            // The curve gives three points as x, y, z triples. The middle point (2,1,0) lies
            // halfway between the start (0,0,0) and the end (4,2,0).
            Assert.Equal(new double[] { 0, 0, 0, 2, 1, 0, 4, 2, 0 }, curve);
        }

        [Fact]
        public void BoundingBoxGivesMinCentreAndMax()
        {
            PitStaticClassFunctions.getBOUNDINGBOX(s_cad, out double[] box);
            // The centre (1.5, 1, 1.25) is half of the maximum (3, 2, 2.5) because the minimum is
            // the origin.
            Assert.Equal(new[] { 0, 0, 0, 1.5, 1, 1.25, 3, 2, 2.5 }, box);
        }

        [Fact]
        public void PolylineReadersAgreeOnCountAndCoordinates()
        {
            PitStaticClassFunctions.getPOLYLINE_SIZE(s_cad, out int size);
            PitStaticClassFunctions.getPOLYLINE(s_cad, out double[] polyline);
            Assert.Equal(4, size);
            // The sample has four points, giving twelve coordinates. The string form puts the
            // count 4 in front and joins everything with ';'.
            Assert.Equal(new double[] { 0, 0, 0, 5, 0, 0, 5, 4, 0, 0, 4, 0 }, polyline);
            Assert.Equal(polyline, PitStaticClassFunctions.getPOLYLINEDbl(s_cad));
            Assert.Equal("4;0;0;0;5;0;0;5;4;0;0;4;0", PitStaticClassFunctions.getPOLYLINEStr(s_cad));
        }

        [Theory]
        [InlineData(1, new double[] { 0, 5, 5 })]
        [InlineData(2, new double[] { 0, 0, 4 })]
        [InlineData(3, new double[] { 0, 0.5, 1 })]
        [InlineData(4, new double[0])]
        public void PolygonPointsOfTheDxfSamplePerAxis(int mode, double[] expected)
        {
            // The mode selects the axis: 1 gives x values, 2 gives y values, 3 gives z values.
            // Mode 4 still succeeds but returns an empty array. The error text becomes the
            // assertion message.
            Assert.True(PitStaticClassFunctions.CreatePolygonPoints3D(s_dxf, mode, out double[] points, out string error), error);
            Assert.Equal(expected, points);
        }

        [Fact]
        public void TextWithoutTagsGivesEmptyResults()
        {
            // Only the start and end markers are present, so every reader finds none of its tags.
            const string none = "CAD_DATA_START\r\nCAD_DATA_END";
            PitStaticClassFunctions.getLOCATIONPOINT(none, out double[] point);
            PitStaticClassFunctions.getPOLYLINE_SIZE(none, out int size);
            Assert.Empty(point);
            Assert.Equal(0, size);
            Assert.Equal("", PitStaticClassFunctions.getPOLYLINEStr(none));
            Assert.Empty(PitStaticClassFunctions.getPOLYLINEDbl(none));
        }

        [Fact]
        public void EmptyDxfTextFailsWithTheErrorText()
        {
            // Empty DXF text makes the call fail and return an empty, non-null array. The error
            // text names the IndexOutOfRange exception that was raised.
            Assert.False(PitStaticClassFunctions.CreatePolygonPoints3D("", 1, out double[] points, out string error));
            Assert.Empty(points);
            Assert.Contains("IndexOutOfRange", error);
        }
    }
}
