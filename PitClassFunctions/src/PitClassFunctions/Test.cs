/*
 * Runs the four keyword extractors on sample CAD text stored as a resource and keeps the results
 * in local variables, without any output.
 */
namespace PitClassFunctions
{
    public class Test
    {
        /// <summary>
        /// The out arguments replace the empty arrays, so those first values are never read.
        /// </summary>
        static void Main(string[] args)
        {
            double[] POINT = new double[0];
            double[] CURVE = new double[0];
            double[] BOX = new double[0];
            double[] POLYLINE = new double[0];

            PitStaticClassFunctions.getLOCATIONPOINT(global::PitClassFunctions.Properties.Resources.TestCAD_Data, out POINT);
            PitStaticClassFunctions.getLOCATIONCURVE(global::PitClassFunctions.Properties.Resources.TestCAD_Data, out CURVE);
            PitStaticClassFunctions.getBOUNDINGBOX(global::PitClassFunctions.Properties.Resources.TestCAD_Data, out BOX);
            PitStaticClassFunctions.getPOLYLINE(global::PitClassFunctions.Properties.Resources.TestCAD_Data, out POLYLINE);
        }
    }
}
