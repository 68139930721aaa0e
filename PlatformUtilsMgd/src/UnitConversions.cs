using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace PlatformUtilsMgd
{
    /// <summary>
    /// Length conversions between Revit's internal feet and metric units, and the AutoCAD Color Index
    /// palette (0-255) as Revit colours.
    /// </summary>
    public static class UnitConversions
    {
        public class RGB
        {
            public RGB(int pi_iRed, int pi_iGreen, int pi_iBlue)
            {
                rvtColor = new Color((byte)pi_iRed, (byte)pi_iGreen, (byte)pi_iBlue);
            }

            public Color rvtColor { get; }
        }

        private const double FOOT_IN_M = 0.3048;

        public static readonly Dictionary<int, RGB> AcadColorIndexDict = createAcadColorIndexDict();

        public static XYZ FootToMPoint(XYZ pi_Point)
        {
            return new XYZ(pi_Point.X * FOOT_IN_M, pi_Point.Y * FOOT_IN_M, pi_Point.Z * FOOT_IN_M);
        }

        public static double MToFoot(double pi_dValue)
        {
            return pi_dValue / FOOT_IN_M;
        }

        public static double CmToFoot(double pi_dValue)
        {
            return MToFoot(pi_dValue / 100.0);
        }

        public static double MmToFoot(double pi_dValue)
        {
            return MToFoot(pi_dValue / 1000.0);
        }

        /// <summary>
        /// 0 (by block) is black and 1-9 are fixed colours. 10-249 run round the hue wheel in 24 steps
        /// of 15 degrees, ten indices per hue: five shades of falling brightness (255, 204, 153, 127,
        /// 76), each at full saturation (even index) and then at half (odd index). 250-255 are greys
        /// from dark to white.
        /// </summary>
        private static Dictionary<int, RGB> createAcadColorIndexDict()
        {
            Dictionary<int, RGB> dict = new Dictionary<int, RGB>();

            int[,] fixedColors = { { 0, 0, 0 }, { 255, 0, 0 }, { 255, 255, 0 }, { 0, 255, 0 }, { 0, 255, 255 },
                                   { 0, 0, 255 }, { 255, 0, 255 }, { 255, 255, 255 }, { 128, 128, 128 }, { 192, 192, 192 } };
            for (int i = 0; i < 10; i++)
            {
                dict.Add(i, new RGB(fixedColors[i, 0], fixedColors[i, 1], fixedColors[i, 2]));
            }

            int[] shades = { 255, 204, 153, 127, 76 };
            for (int i = 10; i < 250; i++)
            {
                double hue = (i / 10 - 1) * 15.0;
                int high = shades[(i % 10) / 2];
                int low = (i % 2 == 0) ? 0 : high / 2;
                dict.Add(i, new RGB(channel(hue + 120.0, low, high), channel(hue, low, high), channel(hue - 120.0, low, high)));
            }

            for (int i = 250; i < 256; i++)
            {
                int grey = 51 + (i - 250) * 204 / 5;
                dict.Add(i, new RGB(grey, grey, grey));
            }

            return dict;
        }

        /// <summary>
        /// One channel of a colour on the hue wheel, shifted so that hue 0 is this channel's
        /// "rising" start: green for hue, red for hue + 120, blue for hue - 120.
        /// </summary>
        private static int channel(double pi_dHue, int pi_iLow, int pi_iHigh)
        {
            double h = ((pi_dHue % 360.0) + 360.0) % 360.0;
            double f;
            if (h < 60.0) f = h / 60.0;
            else if (h < 180.0) f = 1.0;
            else if (h < 240.0) f = (240.0 - h) / 60.0;
            else f = 0.0;
            return (int)(pi_iLow + (pi_iHigh - pi_iLow) * f);
        }
    }
}
