/*
 * Pulls numeric coordinates out of CAD text in two ways. The get methods treat the text as
 * keyword-tagged lists such as NAME(a;b;c). Each one splits the text on '(' and takes the first
 * piece that ends in the keyword. It then cuts the next piece at ')' and splits that on ';'.
 * CreatePolygonPoints3D instead walks the text line by line through DXF-style pairs of a group
 * code and a value, and fills X, Y and Z arrays from an AcDbPolyline, of which it returns one.
 * Numbers are parsed with the invariant culture, except for the int.Parse calls.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using PitClassFunctions;

namespace PitClassFunctions
{
    /// <summary>
    /// Holds only static methods and private nested enums and has no fields, so no call depends on
    /// an earlier one.
    /// </summary>
    public class PitStaticClassFunctions
    {
        #region GEOMETRY

        /// <summary>
        /// Example: "A;LOCATIONPOINT(1.5;2;3)" splits into "A;LOCATIONPOINT" and "1.5;2;3)", which
        /// gives {1.5, 2, 3}. The test is EndsWith, so any text may come right before the keyword
        /// in the same piece.
        /// </summary>
        public static void getLOCATIONPOINT(string CAD_Data, out double[] locationpoint)
        {
            // Returned unchanged, as an empty array, when no piece ends with the keyword.
            locationpoint = new double[0];
            string[] buffer = CAD_Data.Split("(".ToCharArray());
            for (int ii = 0; ii < buffer.Length; ii++)
            {
                if (buffer[ii].EndsWith("LOCATIONPOINT"))
                {
                    // Only the text up to the first ')' counts, and the number of values is
                    // whatever the list holds.
                    string[] sub_buffer = buffer[ii + 1].Split(")".ToCharArray())[0].Split(";".ToCharArray());
                    locationpoint = new double[sub_buffer.Length];
                    for (int jj = 0; jj < locationpoint.Length; jj++)
                    {
                        // Parses with the invariant culture: the decimal separator is always '.',
                        // whatever the machine's culture.
                        locationpoint[jj] = double.Parse(sub_buffer[jj], CultureInfo.InvariantCulture);
                    }
                    // Only the first occurrence of the keyword is read, and later ones are
                    // ignored.
                    break; // END 'for' loop (ii)
                }
            }
        }

        /// <summary>
        /// Same scan as getLOCATIONPOINT, keyed on LOCATIONCURVE. For example,
        /// LOCATIONCURVE(0;0;0;5;0;0) gives six values in text order.
        /// </summary>
        public static void getLOCATIONCURVE(string CAD_Data, out double[] locationcurve)
        {
            locationcurve = new double[0];
            string[] buffer = CAD_Data.Split("(".ToCharArray());
            for (int ii = 0; ii < buffer.Length; ii++)
            {
                if (buffer[ii].EndsWith("LOCATIONCURVE"))
                {
                    string[] sub_buffer = buffer[ii + 1].Split(")".ToCharArray())[0].Split(";".ToCharArray());
                    locationcurve = new double[sub_buffer.Length];
                    for (int jj = 0; jj < locationcurve.Length; jj++)
                    {
                        locationcurve[jj] = double.Parse(sub_buffer[jj], CultureInfo.InvariantCulture);
                    }
                    break; // END 'for' loop (ii)
                }
            }
        }

        /// <summary>
        /// Same scan keyed on BOUNDINGBOX. The values come back in the order the text lists them,
        /// e.g. BOUNDINGBOX(0;0;0;1;2;3) gives {0, 0, 0, 1, 2, 3}.
        /// </summary>
        public static void getBOUNDINGBOX(string CAD_Data, out double[] boundingbox)
        {
            boundingbox = new double[0];
            string[] buffer = CAD_Data.Split("(".ToCharArray());
            for (int ii = 0; ii < buffer.Length; ii++)
            {
                if (buffer[ii].EndsWith("BOUNDINGBOX"))
                {
                    string[] sub_buffer = buffer[ii + 1].Split(")".ToCharArray())[0].Split(";".ToCharArray());
                    boundingbox = new double[sub_buffer.Length];
                    for (int jj = 0; jj < boundingbox.Length; jj++)
                    {
                        boundingbox[jj] = double.Parse(sub_buffer[jj], CultureInfo.InvariantCulture);
                    }
                    break; // END 'for' loop (ii)
                }
            }
        }

        /// <summary>
        /// Reads only the first value of the POLYLINE list, e.g. POLYLINE(2;0;0;1;1) gives 2, and
        /// gives 0 when no piece ends in POLYLINE. A piece ending in ACDBPOLYLINE also matches,
        /// because the test is a suffix match.
        /// </summary>
        public static void getPOLYLINE_SIZE(string CAD_Data, out int size)
        {
            size = 0;
            string[] buffer = CAD_Data.Split("(".ToCharArray());
            for (int ii = 0; ii < buffer.Length; ii++)
            {
                if (buffer[ii].EndsWith("POLYLINE"))
                {
                    string[] sub_buffer = buffer[ii + 1].Split(")".ToCharArray())[0].Split(";".ToCharArray());
                    // int.Parse, unlike the double parses, uses the current culture and accepts
                    // only an integer here.
                    size = int.Parse(sub_buffer[0]);
                    break; // END 'for' loop (ii)
                }
            }
        }

        /// <summary>
        /// Skips the leading value that getPOLYLINE_SIZE reads and parses the rest, so
        /// POLYLINE(2;0;0;1;1) gives {0, 0, 1, 1}.
        /// </summary>
        public static void getPOLYLINE(string CAD_Data, out double[] polyline)
        {
            polyline = new double[0];
            string[] buffer = CAD_Data.Split("(".ToCharArray());
            for (int ii = 0; ii < buffer.Length; ii++)
            {
                if (buffer[ii].EndsWith("POLYLINE"))
                {
                    string[] sub_buffer = buffer[ii + 1].Split(")".ToCharArray())[0].Split(";".ToCharArray());
                    // One slot fewer than the tokens, because token 0 is skipped. POLYLINE()
                    // splits into a single empty token and so yields a zero-length array.
                    polyline = new double[sub_buffer.Length-1];
                    // jj runs from 1 to Length, so token jj lands in slot jj-1.
                    for (int jj = 1; jj <= polyline.Length; jj++)
                    {
                        polyline[jj-1] = double.Parse(sub_buffer[jj], CultureInfo.InvariantCulture);
                    }
                    break; // END 'for' loop (ii)
                }
            }
        }

        /// <summary>
        /// Returns the raw text between the parentheses, unparsed and with the leading value kept,
        /// e.g. "2;0;0;1;1". Returns an empty string when no piece matches.
        /// </summary>
        public static string getPOLYLINEStr(string CAD_Data)
        {
            string result = "";
            string[] buffer = CAD_Data.Split("(".ToCharArray());
            for (int ii = 0; ii < buffer.Length; ii++)
            {
                if (buffer[ii].EndsWith("POLYLINE"))
                {
                    result = buffer[ii + 1].Split(")".ToCharArray())[0];
                    break; // END 'for' loop (ii)
                }
            }
            return result;
        }

        /// <summary>
        /// Gives the same values as getPOLYLINE, but as a return value instead of an out parameter.
        /// </summary>
        public static double[] getPOLYLINEDbl(string CAD_Data)
        {
            double[] polyline = new double[0];
            string[] buffer = CAD_Data.Split("(".ToCharArray());
            for (int ii = 0; ii < buffer.Length; ii++)
            {
                if (buffer[ii].EndsWith("POLYLINE"))
                {
                    string[] sub_buffer = buffer[ii + 1].Split(")".ToCharArray())[0].Split(";".ToCharArray());
                    polyline = new double[sub_buffer.Length - 1];
                    for (int jj = 1; jj <= polyline.Length; jj++)
                    {
                        polyline[jj - 1] = double.Parse(sub_buffer[jj], CultureInfo.InvariantCulture);
                    }
                    break; // END 'for' loop (ii)
                }
            }
            return polyline;
        }

        /// <summary>
        /// mode picks the axis: 1 gives X, 2 gives Y and 3 gives Z, and any other value returns
        /// true with an empty Points. Any exception is caught and turned into false, with its text
        /// in error. That covers a null input, a bad number and an index past the last line.
        /// </summary>
        public static bool CreatePolygonPoints3D(string CAD_Data, int mode, out double[] Points, out string error)
        {
            error = "";
            double[] Points_X = new double[0];
            double[] Points_Y = new double[0];
            double[] Points_Z = new double[0];
            // Assigned before the try, so Points is an empty array whenever false is returned.
            Points = new double[0];

            try
            {
                string nl = Environment.NewLine;
                // Splits on each newline character on its own and drops empty entries, so "\n" and
                // "\r\n" endings both give one entry per line. If no lines are left, the first
                // buffer[ii] access throws and the method returns false.
                string[] buffer = CAD_Data.Split(nl.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                int ii = 0;
                // Turns false at the first line containing ENDSEC and never back, so later lines
                // are only stepped over.
                bool main = true;
                RevitElementMode rvm = RevitElementMode.UNDEFINED;
                PointMode pm = PointMode.UNDEFINED;
                // dem picks the branch of the switch below that reads values, and it returns to
                // UNDEFINED after each entity.
                DxfEntityMode dem = DxfEntityMode.UNDEFINED;

                do
                {
                    string str = buffer[ii].Trim();
                    double x = 0, y = 0, z = 0;

                    // Order matters because Contains matches substrings. "LOCATIONPOINT" and
                    // "ENDPOINT_0" both contain "POINT" and must be tested before it. For the same
                    // reason, ENDPOINT_0 and ENDPOINT_1 are never reached, since "POINT" matches
                    // first. "ACDBPOINT" also contains "POINT", so it sets pm and never reaches
                    // the ACDBPOINT branch. "ACDBPOLYLINE", in any case, is tested before
                    // "POLYLINE", which it contains.
                    if (str.Contains("LOCATIONPOINT"))
                    {
                        rvm = RevitElementMode.LOCATIONPOINT;
                        // Each keyword branch moves ii past the keyword line, so the switch starts
                        // reading on the line after it.
                        ii++;
                    }
                    else if (str.Contains("LOCATIONCURVE"))
                    {
                        rvm = RevitElementMode.LOCATIONCURVE;
                        ii++;
                    }
                    else if (str.Contains("BOUNDINGBOX"))
                    {
                        rvm = RevitElementMode.BOUNDINGBOX;
                        ii++;
                    }
                    else if (str.Contains("BOUNDARY"))
                    {
                        rvm = RevitElementMode.BOUNDARY;
                        ii++;
                    }
                    else if (str.Contains("POINT"))
                    {
                        pm = PointMode.POINT;
                        ii++;
                    }
                    else if (str.Contains("ENDPOINT_0"))
                    {
                        pm = PointMode.ENDPOINT_0;
                        ii++;
                    }
                    else if (str.Contains("ENDPOINT_1"))
                    {
                        pm = PointMode.ENDPOINT_1;
                        ii++;
                    }
                    else if (str.Contains("MIN"))
                    {
                        pm = PointMode.MIN;
                        ii++;
                    }
                    else if (str.Contains("MAX"))
                    {
                        pm = PointMode.MAX;
                        ii++;
                    }
                    else if (str.Contains("CENTRE"))
                    {
                        pm = PointMode.CENTRE;
                        ii++;
                    }
                    else if (str.ToUpper().Contains("ACDBPOLYLINE".ToUpper()))
                    {
                        // This test and the ACDBPOINT test upper-case the line and so match any
                        // casing, while the other tests are case-sensitive. A line reading
                        // AcDbPolyline therefore lands here.
                        dem = DxfEntityMode.ACDBPOLYLINE;
                        ii++;
                    }
                    else if (str.Contains("POLYLINE"))
                    {
                        pm = PointMode.POLYLINE;
                        ii++;
                    }
                    else if (str.ToUpper().Contains("ACDBPOINT".ToUpper()))
                    {
                        // A mixed-case line such as AcDbPoint does not contain upper-case POINT,
                        // so it gets past the earlier test and reaches this one.
                        dem = DxfEntityMode.ACDBPOINT;
                        ii++;
                    }
                    else if (str.Contains("ENDSEC"))
                    {
                        // ENDSEC does not move ii itself; the ii++ at the end of the loop does.
                        main = false;
                    }
                    if (main)
                    {
                        switch (dem)
                        {
                            case DxfEntityMode.ACDBPOINT:
                                {

                                    // Each code line is followed by its value line. Trace:
                                    // "AcDbPoint","10","1.5","20","2","30","0","39","0" gives
                                    // x=1.5, y=2 and z=0. After each check ii moves one line
                                    // whether or not the code matched, so a missing code shifts
                                    // every later read by one line.
                                    if (buffer[ii].Trim().Equals("10"))
                                    {
                                        ii++;
                                        x = double.Parse(buffer[ii].Trim(), CultureInfo.InvariantCulture);
                                    }
                                    ii++;
                                    if (buffer[ii].Trim().Equals("20"))
                                    {
                                        ii++;
                                        y = double.Parse(buffer[ii].Trim(), CultureInfo.InvariantCulture);
                                    }
                                    ii++;
                                    if (buffer[ii].Trim().Equals("30"))
                                    {
                                        ii++;
                                        z = double.Parse(buffer[ii].Trim(), CultureInfo.InvariantCulture);
                                    }
                                    ii++;
                                    // Code 39 is parsed only to step past it, and its value is
                                    // dropped.
                                    if (buffer[ii].Trim().Equals("39"))
                                    {
                                        ii++;
                                        double.Parse(buffer[ii].Trim(), CultureInfo.InvariantCulture);
                                    }
                                    ii++;

                                    // Resetting dem lets the next pass look for keywords again.
                                    dem = DxfEntityMode.UNDEFINED;
                                    break; //END Case ACDBPOINT
                                }
                            case DxfEntityMode.ACDBPOLYLINE:
                                {
                                    // Stays 0 when no code 90 follows, which gives zero-length
                                    // coordinate arrays.
                                    int num_of_vert = 0;

                                    if (buffer[ii].Trim().Equals("90"))
                                    {
                                        ii++;
                                        num_of_vert = int.Parse(buffer[ii].Trim());
                                    }
                                    ii++;
                                    // Codes 70 and 43 are parsed and dropped, and a value that is
                                    // not a number throws, which makes the method return false.
                                    if (buffer[ii].Trim().Equals("70"))
                                    {
                                        ii++;
                                        int.Parse(buffer[ii].Trim());
                                    }
                                    ii++;
                                    if (buffer[ii].Trim().Equals("43"))
                                    {
                                        ii++;
                                        double.Parse(buffer[ii].Trim(), CultureInfo.InvariantCulture);
                                    }
                                    ii++;

                                    
                                    // New arrays are made for each AcDbPolyline, so only the last
                                    // one read reaches Points.
                                    Points_X = new double[num_of_vert];
                                    Points_Y = new double[num_of_vert];
                                    Points_Z = new double[num_of_vert];

                                    // Each vertex takes six lines: 10 and x, 20 and y, 30 and z.
                                    // When a code does not match, that axis keeps the value of the
                                    // vertex before, because x, y and z reset only once per outer
                                    // pass.
                                    for (int jj = 0; jj < num_of_vert; jj++)
                                    {
                                        if (buffer[ii].Trim().Equals("10"))
                                        {
                                            ii++;
                                            x = double.Parse(buffer[ii].Trim(), CultureInfo.InvariantCulture);
                                        }
                                        ii++;
                                        if (buffer[ii].Trim().Equals("20"))
                                        {
                                            ii++;
                                            y = double.Parse(buffer[ii].Trim(), CultureInfo.InvariantCulture);
                                        }
                                        ii++;
                                        if (buffer[ii].Trim().Equals("30"))
                                        {
                                            ii++;
                                            z = double.Parse(buffer[ii].Trim(), CultureInfo.InvariantCulture);
                                        }
                                        ii++;

                                        Points_X[jj] = x;
                                        Points_Y[jj] = y;
                                        Points_Z[jj] = z;
                                    }
                                    dem = DxfEntityMode.UNDEFINED;
                                    break; //END Case ACDBPOLYLINE
                                }
                            case DxfEntityMode.UNDEFINED:
                                // No entity is being read, so together with the ii++ at the end of
                                // the loop this moves two lines, one code/value pair.
                                ii++;
                                break;
                            default: break;
                        }//END Switch
                    }//END If 'main'
                    // Runs on every pass, on top of any advance above, so the line after an
                    // entity's last value is also skipped.
                    ii++;
                } while (ii < buffer.Length);

                switch (mode)
                {
                    case 1:
                        Points = Points_X;
                        break;
                    case 2:
                        Points = Points_Y;
                        break;
                    case 3:
                        Points = Points_Z;
                        break;
                }
                // Returns true even when no polyline was found, in which case Points is empty.
                return true;
            }
            catch (Exception ex)
            {
                error = ex.ToString();
                return false;
            }
        }

        #endregion

        /// <summary>
        /// The entity whose group codes the switch reads next; UNDEFINED means the loop is only
        /// looking for keywords.
        /// </summary>
        private enum DxfEntityMode : short
        {
            UNDEFINED = 0,
            ACDBPOINT = 1,
            ACDBPOLYLINE = 2,
        }

        /// <summary>
        /// Holds the last point keyword the keyword chain in CreatePolygonPoints3D matched.
        /// </summary>
        private enum PointMode : short
        {
            UNDEFINED = 0,
            POINT = 1,
            ENDPOINT_0 = 2,
            ENDPOINT_1 = 3,
            MIN = 4,
            MAX = 5,
            CENTRE = 6,
            POLYLINE = 7,
        }

        /// <summary>
        /// Holds the last element keyword the keyword chain in CreatePolygonPoints3D matched.
        /// </summary>
        private enum RevitElementMode : short
        {
            UNDEFINED = 0,
            LOCATIONPOINT = 1,
            LOCATIONCURVE = 2,
            BOUNDINGBOX = 3,
            BOUNDARY = 4,
        }
    }
}
