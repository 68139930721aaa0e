// Stand-in for the Revit host (RevitAPI): written from this repository's callers; not Autodesk code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Autodesk.Revit.DB
{
    public class ForgeTypeId : IEquatable<ForgeTypeId>
    {
        public ForgeTypeId() : this("") { }
        public ForgeTypeId(string typeId) { TypeId = typeId ?? ""; }
        public string TypeId { get; }
        public bool Equals(ForgeTypeId o) => !(o is null) && o.TypeId == TypeId;
        public override bool Equals(object obj) => Equals(obj as ForgeTypeId);
        public override int GetHashCode() => TypeId.GetHashCode();
        public override string ToString() => TypeId;
        public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);
    }

    /// <summary>Data types (specs). Measurable specs carry a dimension that decides their valid units.</summary>
    public static class SpecTypeId
    {
        internal const string ReferencePrefix = "autodesk.spec.reference:";
        private static readonly Dictionary<ForgeTypeId, Tuple<string, string>> sm_specs = new Dictionary<ForgeTypeId, Tuple<string, string>>();
        private static ForgeTypeId Spec(string id, string dimension, string label)
        {
            // The identifier is built without a version suffix, unlike Revit's spec and unit
            // identifiers, which end in a hyphen and a version, so a TypeId string taken from
            // Revit will not match these keys.
            var f = new ForgeTypeId("autodesk.spec." + id); sm_specs[f] = Tuple.Create(dimension, label); return f;
        }
        /// <summary>The dimension of a measurable spec, else null.</summary>
        internal static string DimensionOf(ForgeTypeId spec) => spec != null && sm_specs.TryGetValue(spec, out var t) ? t.Item1 : null;
        internal static IEnumerable<ForgeTypeId> Measurable => sm_specs.Where(x => x.Value.Item1 != null).Select(x => x.Key);

        public static ForgeTypeId Length { get; } = Spec("aec:length", "length", "Length");
        public static ForgeTypeId Area { get; } = Spec("aec:area", "area", "Area");
        public static ForgeTypeId Volume { get; } = Spec("aec:volume", "volume", "Volume");
        public static ForgeTypeId Angle { get; } = Spec("aec:angle", "angle", "Angle");
        public static ForgeTypeId Number { get; } = Spec("aec:number", "number", "Number");

        public static class String
        {
            public static ForgeTypeId Text { get; } = Spec("aec:text", null, "Text");
            public static ForgeTypeId Url { get; } = Spec("aec:url", null, "URL");
            public static ForgeTypeId MultilineText { get; } = Spec("aec:multilineText", null, "Multiline Text");
        }
        public static class Int
        {
            public static ForgeTypeId Integer { get; } = Spec("aec:integer", null, "Integer");
        }
        public static class Boolean
        {
            public static ForgeTypeId YesNo { get; } = Spec("aec:yesNo", null, "Yes/No");
        }
        public static class Reference
        {
            public static ForgeTypeId Material { get; } = Spec("reference:material", null, "Material");
        }
    }

    internal sealed class UnitInfo
    {
        public ForgeTypeId Id; public string Label; public string Symbol; public string Dimension; public double Scale; public double Offset;
    }

    /// <summary>Units. Internal (stored) units: feet, square/cubic feet, radians, kilograms, seconds, kelvin, amperes, lumens.</summary>
    public static class UnitTypeId
    {
        internal static readonly Dictionary<ForgeTypeId, UnitInfo> sm_units = new Dictionary<ForgeTypeId, UnitInfo>();
        private const double F = 0.3048;
        private static ForgeTypeId U(string id, string dim, double scale, string label, string symbol, double offset = 0)
        {
            var f = new ForgeTypeId("autodesk.unit.unit:" + id);
            sm_units[f] = new UnitInfo { Id = f, Label = label, Symbol = symbol, Dimension = dim, Scale = scale, Offset = offset };
            return f;
        }
        public static ForgeTypeId General { get; } = U("general", "number", 1, "General", "");
        public static ForgeTypeId Percentage { get; } = U("percentage", "number", 100, "Percentage", "%");
        public static ForgeTypeId PerMille { get; } = U("perMille", "number", 1000, "Per mille", "\u2030");
        public static ForgeTypeId Feet { get; } = U("feet", "length", 1, "Feet", "'");
        public static ForgeTypeId Inches { get; } = U("inches", "length", 12, "Inches", "\"");
        public static ForgeTypeId FeetFractionalInches { get; } = U("feetFractionalInches", "length", 1, "Feet and fractional inches", "");
        public static ForgeTypeId FractionalInches { get; } = U("fractionalInches", "length", 12, "Fractional inches", "\"");
        public static ForgeTypeId Meters { get; } = U("meters", "length", F, "Meters", "m");
        public static ForgeTypeId Decimeters { get; } = U("decimeters", "length", F * 10, "Decimeters", "dm");
        public static ForgeTypeId MetersCentimeters { get; } = U("metersCentimeters", "length", F, "Meters and centimeters", "");
        public static ForgeTypeId Centimeters { get; } = U("centimeters", "length", F * 100, "Centimeters", "cm");
        public static ForgeTypeId Millimeters { get; } = U("millimeters", "length", F * 1000, "Millimeters", "mm");
        public static ForgeTypeId SquareFeet { get; } = U("squareFeet", "area", 1, "Square feet", "ft\u00b2");
        public static ForgeTypeId SquareInches { get; } = U("squareInches", "area", 144, "Square inches", "in\u00b2");
        public static ForgeTypeId SquareMeters { get; } = U("squareMeters", "area", F * F, "Square meters", "m\u00b2");
        public static ForgeTypeId SquareCentimeters { get; } = U("squareCentimeters", "area", F * F * 1e4, "Square centimeters", "cm\u00b2");
        public static ForgeTypeId SquareMillimeters { get; } = U("squareMillimeters", "area", F * F * 1e6, "Square millimeters", "mm\u00b2");
        public static ForgeTypeId Acres { get; } = U("acres", "area", 1.0 / 43560.0, "Acres", "acres");
        public static ForgeTypeId Hectares { get; } = U("hectares", "area", F * F / 1e4, "Hectares", "ha");
        public static ForgeTypeId CubicFeet { get; } = U("cubicFeet", "volume", 1, "Cubic feet", "ft\u00b3");
        public static ForgeTypeId CubicInches { get; } = U("cubicInches", "volume", 1728, "Cubic inches", "in\u00b3");
        public static ForgeTypeId CubicYards { get; } = U("cubicYards", "volume", 1.0 / 27.0, "Cubic yards", "CY");
        public static ForgeTypeId CubicMeters { get; } = U("cubicMeters", "volume", F * F * F, "Cubic meters", "m\u00b3");
        public static ForgeTypeId CubicCentimeters { get; } = U("cubicCentimeters", "volume", F * F * F * 1e6, "Cubic centimeters", "cm\u00b3");
        public static ForgeTypeId CubicMillimeters { get; } = U("cubicMillimeters", "volume", F * F * F * 1e9, "Cubic millimeters", "mm\u00b3");
        public static ForgeTypeId Liters { get; } = U("liters", "volume", F * F * F * 1e3, "Liters", "L");
        public static ForgeTypeId UsGallons { get; } = U("usGallons", "volume", F * F * F / 0.003785411784, "US gallons", "gal");
        public static ForgeTypeId Degrees { get; } = U("degrees", "angle", 180.0 / Math.PI, "Degrees", "\u00b0");
        public static ForgeTypeId Kilograms { get; } = U("kilograms", "mass", 1, "Kilograms", "kg");
        public static ForgeTypeId Tonnes { get; } = U("tonnes", "mass", 0.001, "Tonnes", "t");
        public static ForgeTypeId Newtons { get; } = U("newtons", "force", F, "Newtons", "N");
        public static ForgeTypeId Kilonewtons { get; } = U("kilonewtons", "force", F / 1e3, "Kilonewtons", "kN");
        public static ForgeTypeId NewtonMeters { get; } = U("newtonMeters", "moment", F * F, "Newton meters", "N-m");
        public static ForgeTypeId Pascals { get; } = U("pascals", "pressure", 1 / F, "Pascals", "Pa");
        public static ForgeTypeId Kilopascals { get; } = U("kilopascals", "pressure", 1 / F / 1e3, "Kilopascals", "kPa");
        public static ForgeTypeId Bars { get; } = U("bars", "pressure", 1 / F / 1e5, "Bars", "bar");
        public static ForgeTypeId NewtonsPerSquareMeter { get; } = U("newtonsPerSquareMeter", "pressure", 1 / F, "Newtons per square meter", "N/m\u00b2");
        public static ForgeTypeId KilonewtonsPerSquareMeter { get; } = U("kilonewtonsPerSquareMeter", "pressure", 1 / F / 1e3, "Kilonewtons per square meter", "kN/m\u00b2");
        public static ForgeTypeId NewtonsPerSquareMillimeter { get; } = U("newtonsPerSquareMillimeter", "pressure", 1 / F / 1e6, "Newtons per square millimeter", "N/mm\u00b2");
        public static ForgeTypeId KilogramsForcePerSquareMeter { get; } = U("kilogramsForcePerSquareMeter", "pressure", 1 / F / 9.80665, "Kilograms force per square meter", "kgf/m\u00b2");
        public static ForgeTypeId Watts { get; } = U("watts", "power", F * F, "Watts", "W");
        public static ForgeTypeId Kilowatts { get; } = U("kilowatts", "power", F * F / 1e3, "Kilowatts", "kW");
        public static ForgeTypeId KilowattHours { get; } = U("kilowattHours", "energy", F * F / 3.6e6, "Kilowatt hours", "kWh");
        public static ForgeTypeId Kelvin { get; } = U("kelvin", "temperature", 1, "Kelvin", "K");
        public static ForgeTypeId Celsius { get; } = U("celsius", "temperature", 1, "Celsius", "\u00b0C", -273.15);
        public static ForgeTypeId Amperes { get; } = U("amperes", "current", 1, "Amperes", "A");
        public static ForgeTypeId Kiloamperes { get; } = U("kiloamperes", "current", 1e-3, "Kiloamperes", "kA");
        public static ForgeTypeId Milliamperes { get; } = U("milliamperes", "current", 1e3, "Milliamperes", "mA");
        public static ForgeTypeId Volts { get; } = U("volts", "potential", F * F, "Volts", "V");
        public static ForgeTypeId Millivolts { get; } = U("millivolts", "potential", F * F * 1e3, "Millivolts", "mV");
        public static ForgeTypeId Seconds { get; } = U("seconds", "time", 1, "Seconds", "s");
        public static ForgeTypeId Milliseconds { get; } = U("milliseconds", "time", 1e3, "Milliseconds", "ms");
        public static ForgeTypeId Minutes { get; } = U("minutes", "time", 1.0 / 60, "Minutes", "min");
        public static ForgeTypeId Hours { get; } = U("hours", "time", 1.0 / 3600, "Hours", "h");
        public static ForgeTypeId Hertz { get; } = U("hertz", "frequency", 1, "Hertz", "Hz");
        public static ForgeTypeId CyclesPerSecond { get; } = U("cyclesPerSecond", "frequency", 1, "Cycles per second", "cps");
        public static ForgeTypeId LitersPerSecond { get; } = U("litersPerSecond", "flow", F * F * F * 1e3, "Liters per second", "L/s");
        public static ForgeTypeId CubicMetersPerHour { get; } = U("cubicMetersPerHour", "flow", F * F * F * 3600, "Cubic meters per hour", "m\u00b3/h");
        public static ForgeTypeId MetersPerSecond { get; } = U("metersPerSecond", "velocity", F, "Meters per second", "m/s");
        public static ForgeTypeId KilogramsPerCubicMeter { get; } = U("kilogramsPerCubicMeter", "density", 1 / (F * F * F), "Kilograms per cubic meter", "kg/m\u00b3");
        public static ForgeTypeId Lumens { get; } = U("lumens", "luminousflux", 1, "Lumens", "lm");
        public static ForgeTypeId Lux { get; } = U("lux", "illuminance", 1 / (F * F), "Lux", "lx");
        public static ForgeTypeId WattsPerMeterKelvin { get; } = U("wattsPerMeterKelvin", "thermalconductivity", F, "Watts per meter kelvin", "W/(m\u00b7K)");
        public static ForgeTypeId WattsPerSquareMeterKelvin { get; } = U("wattsPerSquareMeterKelvin", "heattransfer", 1, "Watts per square meter kelvin", "W/(m\u00b2\u00b7K)");
        public static ForgeTypeId WattsPerSquareMeter { get; } = U("wattsPerSquareMeter", "powerdensity", 1, "Watts per square meter", "W/m\u00b2");
        public static ForgeTypeId KilojoulesPerKelvin { get; } = U("kilojoulesPerKelvin", "thermalmass", F * F / 1e3, "Kilojoules per kelvin", "kJ/K");
    }

    public static class UnitUtils
    {
        internal static UnitInfo Info(ForgeTypeId unit) => unit != null && UnitTypeId.sm_units.TryGetValue(unit, out var u) ? u : null;
        private static UnitInfo Need(ForgeTypeId unit) => Info(unit) ?? throw new Autodesk.Revit.Exceptions.ArgumentException("Not a valid unit: " + unit?.TypeId);
        public static bool IsUnit(ForgeTypeId id) => Info(id) != null;
        public static bool IsMeasurableSpec(ForgeTypeId spec) => SpecTypeId.DimensionOf(spec) != null;
        public static bool IsValidUnit(ForgeTypeId spec, ForgeTypeId unit) => IsMeasurableSpec(spec) && Info(unit)?.Dimension == SpecTypeId.DimensionOf(spec);
        public static double ConvertFromInternalUnits(double value, ForgeTypeId unitTypeId) { var u = Need(unitTypeId); return value * u.Scale + u.Offset; }
        public static double ConvertToInternalUnits(double value, ForgeTypeId unitTypeId) { var u = Need(unitTypeId); return (value - u.Offset) / u.Scale; }
    }

    public enum UnitSystem { Metric = 0, Imperial = 1 }
    public enum DecimalSymbol { Dot = 0, Comma = 1 }
    public enum DigitGroupingSymbol { Comma = 0, Dot = 1, Space = 2, Apostrophe = 3, Tick = 4 }
    public enum DigitGroupingAmount { Three = 0, Two = 1 }

    public class FormatOptions
    {
        private ForgeTypeId m_unit;
        private double m_accuracy = 0.01;
        public FormatOptions(ForgeTypeId unitTypeId) { SetUnitTypeId(unitTypeId); }
        /// <summary>
        /// The copy leaves UsePlusPrefix at false, unlike Revit's copy constructor, which carries
        /// over every setting of the source.
        /// </summary>
        public FormatOptions(FormatOptions other) { m_unit = other.m_unit; m_accuracy = other.m_accuracy; UseDefault = other.UseDefault; UseDigitGrouping = other.UseDigitGrouping; SuppressTrailingZeros = other.SuppressTrailingZeros; m_symbol = other.m_symbol; }
        public bool UseDefault { get; set; }
        public bool UseDigitGrouping { get; set; }
        public bool SuppressTrailingZeros { get; set; }
        public bool UsePlusPrefix { get; set; }
        public double Accuracy
        {
            get => m_accuracy;
            // This stub only rejects accuracies that are zero, negative, NaN or infinite. Revit
            // also throws when the accuracy is not valid for the current unit.
            set { if (!(value > 0) || double.IsInfinity(value)) throw new Autodesk.Revit.Exceptions.ArgumentException("The accuracy is not valid."); m_accuracy = value; }
        }
        public ForgeTypeId GetUnitTypeId()
        {
            if (m_unit == null) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The format options use the default units.");
            return m_unit;
        }
        public void SetUnitTypeId(ForgeTypeId unitTypeId)
        {
            if (!UnitUtils.IsUnit(unitTypeId)) throw new Autodesk.Revit.Exceptions.ArgumentException("Not a valid unit.");
            m_unit = unitTypeId; UseDefault = false; m_symbol = new ForgeTypeId("");
        }
        private ForgeTypeId m_symbol = new ForgeTypeId("");
        public ForgeTypeId GetSymbolTypeId() => m_symbol;
        /// <summary>
        /// Any identifier is accepted here. Revit throws when the symbol is not valid for the
        /// current unit.
        /// </summary>
        public void SetSymbolTypeId(ForgeTypeId symbolTypeId) { m_symbol = symbolTypeId ?? new ForgeTypeId(); }
    }

    public class FormatValueOptions
    {
        private FormatOptions m_fo;
        public bool AppendUnitSymbol { get; set; }
        public void SetFormatOptions(FormatOptions formatOptions) { m_fo = formatOptions == null ? null : new FormatOptions(formatOptions); }
        internal FormatOptions Raw => m_fo;
    }

    /// <summary>Document display units: format options per measurable spec (GetUnits hands out copies).</summary>
    public class Units
    {
        private readonly Dictionary<ForgeTypeId, FormatOptions> m_fo = new Dictionary<ForgeTypeId, FormatOptions>();
        public Units(UnitSystem unitSystem)
        {
            bool m = unitSystem == UnitSystem.Metric;
            var defaults = new Dictionary<string, ForgeTypeId>
            {
                { "length", m ? UnitTypeId.Millimeters : UnitTypeId.FeetFractionalInches }, { "area", m ? UnitTypeId.SquareMeters : UnitTypeId.SquareFeet },
                { "volume", m ? UnitTypeId.CubicMeters : UnitTypeId.CubicFeet }, { "angle", UnitTypeId.Degrees }, { "number", UnitTypeId.General },
                { "mass", UnitTypeId.Kilograms }, { "force", UnitTypeId.Kilonewtons }, { "moment", UnitTypeId.NewtonMeters }, { "pressure", UnitTypeId.Pascals },
                { "power", UnitTypeId.Watts }, { "energy", UnitTypeId.KilowattHours }, { "temperature", UnitTypeId.Celsius }, { "current", UnitTypeId.Amperes },
                { "potential", UnitTypeId.Volts }, { "time", UnitTypeId.Seconds }, { "frequency", UnitTypeId.Hertz }, { "flow", UnitTypeId.LitersPerSecond },
                { "velocity", UnitTypeId.MetersPerSecond }, { "density", UnitTypeId.KilogramsPerCubicMeter }, { "luminousflux", UnitTypeId.Lumens },
                { "illuminance", UnitTypeId.Lux }, { "thermalconductivity", UnitTypeId.WattsPerMeterKelvin }, { "heattransfer", UnitTypeId.WattsPerSquareMeterKelvin },
                { "powerdensity", UnitTypeId.WattsPerSquareMeter }, { "thermalmass", UnitTypeId.KilojoulesPerKelvin },
            };
            foreach (var spec in SpecTypeId.Measurable)
            {
                var fo = new FormatOptions(defaults[SpecTypeId.DimensionOf(spec)]);
                fo.Accuracy = spec == SpecTypeId.Length && m ? 1 : 0.01;
                m_fo[spec] = fo;
            }
        }
        public Units(Units other) { foreach (var kv in other.m_fo) m_fo[kv.Key] = new FormatOptions(kv.Value); DecimalSymbol = other.DecimalSymbol; DigitGroupingAmount = other.DigitGroupingAmount; DigitGroupingSymbol = other.DigitGroupingSymbol; }
        public DecimalSymbol DecimalSymbol { get; set; } = DecimalSymbol.Dot;
        public DigitGroupingAmount DigitGroupingAmount { get; set; } = DigitGroupingAmount.Three;
        public DigitGroupingSymbol DigitGroupingSymbol { get; set; } = DigitGroupingSymbol.Comma;
        public FormatOptions GetFormatOptions(ForgeTypeId specTypeId)
        {
            if (specTypeId == null || !m_fo.TryGetValue(specTypeId, out var fo))
                throw new Autodesk.Revit.Exceptions.ArgumentException("specTypeId is not a measurable spec identifier.");
            return new FormatOptions(fo);
        }
        internal Units Copy() => new Units(this);
    }

    public static class UnitFormatUtils
    {
        /// <summary>Formats a value given in internal units with the units' (or the given) format options.</summary>
        public static string Format(Units units, ForgeTypeId specTypeId, double value, bool forEditing, FormatValueOptions options)
        {
            if (!UnitUtils.IsMeasurableSpec(specTypeId)) throw new Autodesk.Revit.Exceptions.ArgumentException("specTypeId is not a measurable spec identifier.");
            var fo = options?.Raw;
            if (fo == null || fo.UseDefault) fo = units.GetFormatOptions(specTypeId);
            var unit = fo.GetUnitTypeId();
            if (!UnitUtils.IsValidUnit(specTypeId, unit)) throw new Autodesk.Revit.Exceptions.ArgumentException("The unit is not valid for the spec.");
            var info = UnitUtils.Info(unit);
            double v = UnitUtils.ConvertFromInternalUnits(value, unit);
            // FeetInches ignores the accuracy it is given and always rounds to 1/256 of an inch,
            // unlike Revit, which rounds feet-and-fractional-inches to the set Accuracy. This
            // branch also returns before the plus prefix is applied.
            if (unit == UnitTypeId.FeetFractionalInches) return FeetInches(v, fo.Accuracy);
            double acc = fo.Accuracy;
            v = Math.Round(v / acc) * acc;
            int decimals = Math.Max(0, Math.Min(15, (int)Math.Ceiling(-Math.Log10(acc) - 1e-9)));
            string s = v.ToString("F" + decimals, CultureInfo.InvariantCulture);
            if (fo.SuppressTrailingZeros && s.Contains(".")) s = s.TrimEnd('0').TrimEnd('.');
            string intPart = s, frac = "";
            int dot = s.IndexOf('.');
            if (dot >= 0) { intPart = s.Substring(0, dot); frac = s.Substring(dot + 1); }
            if (fo.UseDigitGrouping && !forEditing) intPart = Group(intPart, units);
            s = intPart + (frac.Length > 0 ? (units.DecimalSymbol == DecimalSymbol.Comma ? "," : ".") + frac : "");
            if (fo.UsePlusPrefix && v > 0) s = "+" + s;
            bool symbol = (options != null && options.AppendUnitSymbol) || fo.GetSymbolTypeId().TypeId != "";
            if (symbol && !forEditing && info.Symbol != "") s += (info.Symbol == "'" || info.Symbol == "\"" || info.Symbol == "%" || info.Symbol == "\u00b0" ? "" : " ") + info.Symbol;
            return s;
        }
        private static string Group(string digits, Units units)
        {
            bool neg = digits.StartsWith("-"); if (neg) digits = digits.Substring(1);
            string sep = units.DigitGroupingSymbol == DigitGroupingSymbol.Comma ? "," : units.DigitGroupingSymbol == DigitGroupingSymbol.Dot ? "." : units.DigitGroupingSymbol == DigitGroupingSymbol.Space ? " " : "'";
            var sb = new StringBuilder();
            int n = digits.Length;
            // first group of three from the right, then groups of two (Two) or three (Three)
            var groups = new List<string>();
            int end = n;
            int size = 3;
            while (end > 0) { int start = Math.Max(0, end - size); groups.Insert(0, digits.Substring(start, end - start)); end = start; if (units.DigitGroupingAmount == DigitGroupingAmount.Two) size = 2; }
            return (neg ? "-" : "") + string.Join(sep, groups);
        }
        private static string FeetInches(double feet, double acc)
        {
            bool neg = feet < 0; feet = Math.Abs(feet);
            int ft = (int)Math.Floor(feet);
            double inch = (feet - ft) * 12.0;
            double step = 1.0 / 256.0;
            inch = Math.Round(inch / step) * step;
            if (inch >= 12) { ft++; inch -= 12; }
            int whole = (int)Math.Floor(inch); double fr = inch - whole;
            string frac = "";
            if (fr > 1e-9) { int den = 256, num = (int)Math.Round(fr * den); while (num % 2 == 0) { num /= 2; den /= 2; } frac = " " + num + "/" + den; }
            return (neg ? "-" : "") + ft + "' - " + whole + frac + "\"";
        }
    }
}
