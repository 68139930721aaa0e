/*
 * Bundles a Revit Solid with a double value, a Color, an integer transparency and two strings as
 * plain settable properties.
 */
using System;
using Autodesk.Revit.DB;

namespace PlatformUtilsMgd
{
    public class SolidAndColoredValue
    {
        public Solid Solid { get; set; }
        public Double ColoredValue { get; set; }
        public Color Color { get; set; }
        public int Transparency { get; set; }
        public string ColoredParameterName { get; set; }
        public string ColoredValueLabel { get; set; }
    }
}
