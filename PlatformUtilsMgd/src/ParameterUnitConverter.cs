/*
 * Turns the raw double a Revit parameter stores in feet-based internal units into a display-scaled
 * number by multiplying it by a fixed factor. AsProjectUnitTypeDouble picks the factor from the
 * unit that the document's format options give the parameter's spec. AsMetersValue picks it from
 * the spec alone and yields metric values for length, area and volume. Both are extension methods
 * that reject non-double parameters, and any unit or spec without a branch, with
 * NotSupportedException. Both scale through the shared METERS_IN_FEET constant.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit;
using Microsoft.Win32;
namespace PlatformUtilsMgd
{
    /// <summary>
    /// Units Converter Static helper class.
    /// </summary>
    public static class ParameterUnitConverter
    {
        //-------------------------------------------------------------------------------
        /// <summary>
        /// Converts parameter storage double value from Autodesk internal unit (foot) to project specific ones.
        /// </summary>
        /// <param name="param">Standard Revit element parameter.</param>
        /// <returns>Converted double value in project units.</returns>
        /// <exception cref="NotSupportedException">Unsupported parameter class.</exception>
        public static double AsProjectUnitTypeDouble(this Parameter param)
        {
            // Integer, string and element id parameters are rejected here, before any unit lookup.
            if (param.StorageType != StorageType.Double)
                throw new NotSupportedException("Parameter does not have double value");

            // Raw value in Revit internal units: feet, square feet or cubic feet, depending on the
            // parameter's spec.
            double dbl_param = param.AsDouble();

            // The owning element's document supplies the project unit settings read below.
            Document doc = param.Element.Document;
            ForgeTypeId parameterSpecTypeId = param.Definition.GetDataType();
            Units docUnit = doc.GetUnits();

            // The format options are looked up by the parameter's spec, so a length parameter
            // picks up the project's length display unit.
            var formatOptions = docUnit.GetFormatOptions(parameterSpecTypeId);
            ForgeTypeId unitProjUnitTypeId = formatOptions.GetUnitTypeId();

            // The branch is chosen only by the display unit id, and the spec is not checked again.
            // For example, 10 ft shown in Meters gives 10 × 0.3048 = 3.048, and shown in
            // Millimeters gives 10 × 0.3048 × 1000 = 3048.
            if (unitProjUnitTypeId == UnitTypeId.Meters)
                return (dbl_param * METERS_IN_FEET);
            else if (unitProjUnitTypeId == UnitTypeId.Centimeters)
                return (dbl_param * METERS_IN_FEET * 100.0);
            else if (unitProjUnitTypeId == UnitTypeId.Feet)
                return (dbl_param);
            else if (unitProjUnitTypeId == UnitTypeId.Inches)
                return (dbl_param * 12.0);
            else if (unitProjUnitTypeId == UnitTypeId.FeetFractionalInches)
                return (dbl_param);
            else if (unitProjUnitTypeId == UnitTypeId.FractionalInches)
                throw new NotSupportedException();
            else if (unitProjUnitTypeId == UnitTypeId.MetersCentimeters)
                return (dbl_param * METERS_IN_FEET);
            else if (unitProjUnitTypeId == UnitTypeId.Millimeters)
                return (dbl_param * METERS_IN_FEET * 1000.0);
            else if (unitProjUnitTypeId == UnitTypeId.SquareFeet)
                return (dbl_param);
            else if (unitProjUnitTypeId == UnitTypeId.Acres)
                return (dbl_param * 1.0 / 43560.039);
            else if (unitProjUnitTypeId == UnitTypeId.Hectares)
                return (dbl_param * 1.0 / 107639.104);
            else if (unitProjUnitTypeId == UnitTypeId.SquareCentimeters)
                return (dbl_param * Math.Pow(30.48, 2));
            else if (unitProjUnitTypeId == UnitTypeId.SquareInches)
                return (dbl_param * Math.Pow(12.0, 2));
            else if (unitProjUnitTypeId == UnitTypeId.SquareMeters)
                return (dbl_param * Math.Pow(METERS_IN_FEET, 2));
            else if (unitProjUnitTypeId == UnitTypeId.SquareMillimeters)
                return (dbl_param * Math.Pow(304.8, 2));
            else if (unitProjUnitTypeId == UnitTypeId.CubicFeet)
                return (dbl_param);
            else if (unitProjUnitTypeId == UnitTypeId.CubicCentimeters)
                return (dbl_param * Math.Pow(30.48, 3));
            else if (unitProjUnitTypeId == UnitTypeId.CubicInches)
                return (dbl_param * Math.Pow(12.0, 3));
            else if (unitProjUnitTypeId == UnitTypeId.CubicMeters)
                return (dbl_param * Math.Pow(METERS_IN_FEET, 3));
            else if (unitProjUnitTypeId == UnitTypeId.CubicMillimeters)
                return (dbl_param * Math.Pow(304.8, 3));
            else if (unitProjUnitTypeId == UnitTypeId.CubicYards)
                return (dbl_param * 1.0 / Math.Pow(3.0, 3));
            else if (unitProjUnitTypeId == UnitTypeId.UsGallons)
                return (dbl_param * 7.5);
            else if (unitProjUnitTypeId == UnitTypeId.Liters)
                return (dbl_param * 28.31684);
            // Reached by any display unit without a branch above, for example degrees.
            throw new NotSupportedException();
        }
        //-------------------------------------------------------------------------------
        /// <summary>
        /// Converts parameter storage double value from Autodesk internal unit (foot) to metric ones.
        /// </summary>
        /// <param name="param">Standard Revit element parameter.</param>
        /// <returns>Converted double value in metric units.</returns>
        /// <exception cref="NotSupportedException">Unsupported parameter class.</exception>
        public static double AsMetersValue(this Parameter param)
        {
            // Uses the same storage check as AsProjectUnitTypeDouble, but no document or project
            // unit settings are read afterwards.
            if (param.StorageType != StorageType.Double)
                throw new NotSupportedException("Parameter does not have double value");

            double dbl_param = param.AsDouble();

            ForgeTypeId specTypeId = param.Definition.GetDataType();
            // Only the exact Length, Area and Volume specs convert. For example, an Area value of
            // 5 sq ft becomes 5 × 0.3048² = 0.4645152 m².
            if (specTypeId == SpecTypeId.Length)
                return (dbl_param * METERS_IN_FEET);
            else if (specTypeId == SpecTypeId.Area)
                return (dbl_param * Math.Pow(METERS_IN_FEET, 2));
            else if (specTypeId == SpecTypeId.Volume)
                return (dbl_param * Math.Pow(METERS_IN_FEET, 3));
            // Every other spec ends here, however the project displays it.
            throw new NotSupportedException();
        }
        //-------------------------------------------------------------------------------
        private const double METERS_IN_FEET = 0.3048;
        //-------------------------------------------------------------------------------
    }
    //-------------------------------------------------------------------------------
}
