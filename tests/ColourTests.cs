using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;
using PlatformUtilsMgd;
using Xunit;

namespace PitISRevitInterface.Tests
{
    public class ColourTests
    {
        readonly TestHost m_host = new TestHost();
        readonly Level m_level;
        readonly ViewPlan m_plan;

        public ColourTests()
        {
            m_level = m_host.AddLevel("EG", 0);
            m_plan = m_host.ShowPlan(m_level);
        }

        [Fact]
        public void InkCurrentModelColoursTheElementsOfThePlanByTheirValues()
        {
            Element a1 = Furniture(0), b = Furniture(5), a2 = Furniture(10);
            Element upstairs = m_host.AddBoxElement(BuiltInCategory.OST_Furniture, m_host.AddLevel("OG", 3), 15);
            Element[] all = { a1, b, a2, upstairs };
            string[] values = { "A", "B", "A", "C" };
            m_host.InTransaction(() => all.Select((e, i) => TelroFen.SetSharedParameter(m_host.UiApp, e, "pit", "pit_Zustand", values[i])).ToList());

            bool done = Ink(form =>
            {
                Select(form, "cobCategories", "Furniture");
                Select(form, "cobParameter", "pit_Zustand");
                Dialogs.Click(form, "butOK");
            });

            Assert.True(done);
            AnalysisDisplayColorSettings colours = ((AnalysisDisplayStyle)m_host.Doc.GetElement(m_plan.AnalysisDisplayStyleId)).GetColorSettings();
            Assert.Equal(UnitConversions.AcadColorIndexDict[80].rvtColor, colours.MinColor);
            Assert.Equal(UnitConversions.AcadColorIndexDict[50].rvtColor, colours.MaxColor);
            SpatialFieldManager fields = SpatialFieldManager.GetSpatialFieldManager(m_plan);
            int result = fields.GetRegisteredResults().Single();
            Assert.Equal(m_plan.AnalysisDisplayStyleId, fields.GetResultSchema(result).AnalysisDisplayStyleId);
            Dictionary<Element, double> valueOf = fields.GetSpatialFieldPrimitives().Select(fields.GetSpatialFieldPrimitive)
                .GroupBy(p => all.Single(e => Contains(e.HostBoundingBox, ((PlanarFace)p.Face).Origin)), p => p.Results[result].Item2.Values.Single().Values.Single())
                .ToDictionary(g => g.Key, g => g.Distinct().Single());
            Assert.Equal(new Dictionary<Element, double> { { a1, 1 }, { b, 2 }, { a2, 1 } }, valueOf);
        }

        [Fact]
        public void InkCurrentModelClosedWithoutAChoiceColoursNothing()
        {
            Element element = Furniture(0);
            m_host.InTransaction(() => TelroFen.SetSharedParameter(m_host.UiApp, element, "pit", "pit_Zustand", "A"));

            Assert.False(Ink(form => form.Close()));
            Assert.Null(SpatialFieldManager.GetSpatialFieldManager(m_plan));
        }

        [Fact]
        public void ColorCommandWritesFmCodesAndLegendsIntoTheElementsAndDropsUnknownCodes()
        {
            Element free = Furniture(0), taken = Furniture(5), unknown = Furniture(10);
            AsyncCommandHandler handler = new AsyncCommandHandler(m_host.UiApp, null);

            handler.NewColorCommand(m_host.Doc.PathName, "Belegung",
                new Dictionary<ElementId, long> { { free.Id, 1 }, { taken.Id, 3 }, { unknown.Id, 300 } },
                new Dictionary<string, int> { { "frei", 1 }, { "reserviert", 1 }, { "belegt", 3 } });
            m_host.UiApp.DoIdle();

            Assert.Equal(1, free.LookupParameter("pit_Belegung_color").AsInteger());
            Assert.Equal("frei, reserviert", free.LookupParameter("pit_Belegung_label").AsString());
            Assert.Equal(3, taken.LookupParameter("pit_Belegung_color").AsInteger());
            Assert.Equal("belegt", taken.LookupParameter("pit_Belegung_label").AsString());
            Assert.False(unknown.LookupParameter("pit_Belegung_color").HasValue);
            Assert.IsType<AnalysisDisplayStyle>(m_host.Doc.GetElement(m_plan.AnalysisDisplayStyleId));
        }

        Element Furniture(double x)
        {
            return m_host.AddBoxElement(BuiltInCategory.OST_Furniture, m_level, x);
        }

        /// <summary>RevitUtilsMgd.InkCurrentModel: the helper in one transaction, the dialog driven by the user.</summary>
        bool Ink(System.Action<InkAreaDialog> user)
        {
            return Dialogs.Drive(() => m_host.InTransaction(() => BIMVisualization.InkCurrentModel(m_host.UiApp)), user);
        }

        static void Select(Form form, string comboBox, string text)
        {
            ComboBox box = form.Find<ComboBox>(comboBox);
            box.SelectedIndex = box.FindStringExact(text);
        }

        static bool Contains(BoundingBoxXYZ box, XYZ p)
        {
            return p.X >= box.Min.X && p.X <= box.Max.X && p.Y >= box.Min.Y && p.Y <= box.Max.Y && p.Z >= box.Min.Z && p.Z <= box.Max.Z;
        }
    }
}
