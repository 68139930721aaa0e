/*
 * Tests the two colouring paths. One is InkCurrentModel, driven through its dialog; the other is
 * AsyncCommandHandler.NewColorCommand, which takes effect when the host runs its idle step. Both
 * paint results into the plan view of level EG through a SpatialFieldManager. Painted reads the
 * paint back by matching each field primitive's face origin to the element whose bounding box
 * contains it. Furniture places box elements at different x positions so that Painted can give
 * each primitive exactly one owner.
 */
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
            Element a1 = Furniture(0), b = Furniture(5), a2 = Furniture(10), noColour = Furniture(20);
            // This element sits on the level OG at 3 and is not in the shown plan, so it is
            // expected to stay unpainted.
            Element upstairs = m_host.AddBoxElement(BuiltInCategory.OST_Furniture, m_host.AddLevel("OG", 3), 15);
            Element[] all = { a1, b, a2, upstairs, noColour };
            // 300 is no colour index: that element stays uncoloured, the others are still coloured.
            string[] values = { "A", "B", "A", "C", "300" };
            // ToList forces the lazy Select to run, so the parameters are set inside the
            // transaction rather than when the query is later enumerated.
            m_host.InTransaction(() => all.Select((e, i) => SharedParameter.SetSharedParameter(m_host.UiApp, e, "pit", "pit_Zustand", values[i])).ToList());

            bool done = Ink(form =>
            {
                Select(form, "cobCategories", "Furniture");
                Select(form, "cobParameter", "pit_Zustand");
                Dialogs.Click(form, "butOK");
            });

            Assert.True(done);
            AnalysisDisplayColorSettings colours = ((AnalysisDisplayStyle)m_host.Doc.GetElement(m_plan.AnalysisDisplayStyleId)).GetColorSettings();
            // The expected minimum and maximum colours are taken from the colour index table
            // entries 80 and 50.
            Assert.Equal(UnitConversions.AcadColorIndexDict[80].rvtColor, colours.MinColor);
            Assert.Equal(UnitConversions.AcadColorIndexDict[50].rvtColor, colours.MaxColor);
            SpatialFieldManager fields = SpatialFieldManager.GetSpatialFieldManager(m_plan);
            Assert.Equal(m_plan.AnalysisDisplayStyleId, fields.GetResultSchema(fields.GetRegisteredResults().Single()).AnalysisDisplayStyleId);
            // Equal values get equal numbers, so both "A" elements are painted 1 and "B" is
            // painted 2; the upstairs element and the "300" element have no entry.
            Assert.Equal(new Dictionary<Element, double> { { a1, 1 }, { b, 2 }, { a2, 1 } }, Painted(all));
        }

        [Fact]
        public void InkCurrentModelClosedWithoutAChoiceColoursNothing()
        {
            Element element = Furniture(0);
            m_host.InTransaction(() => SharedParameter.SetSharedParameter(m_host.UiApp, element, "pit", "pit_Zustand", "A"));

            // Closing the dialog without OK makes the helper report false, and the plan never gets
            // a spatial field manager.
            Assert.False(Ink(form => form.Close()));
            Assert.Null(SpatialFieldManager.GetSpatialFieldManager(m_plan));
        }

        [Fact]
        public void ColorCommandWritesFmCodesAndLegendsIntoTheElementsAndDropsUnknownCodes()
        {
            Element free = Furniture(0), taken = Furniture(5), unknown = Furniture(10);
            AsyncCommandHandler handler = new AsyncCommandHandler(m_host.UiApp, null);

            // Codes map element ids to colour codes; the legend maps labels to codes. Code 1 has
            // two labels, so they are joined with ", ". Code 300 has no legend entry, so nothing
            // is written for it.
            handler.NewColorCommand(m_host.Doc.PathName, "Belegung",
                new Dictionary<ElementId, long> { { free.Id, 1 }, { taken.Id, 3 }, { unknown.Id, 300 } },
                new Dictionary<string, int> { { "frei", 1 }, { "reserviert", 1 }, { "belegt", 3 } });
            // The command is only queued; DoIdle runs it before the parameters are read.
            m_host.UiApp.DoIdle();

            Assert.Equal(1, free.LookupParameter("pit_Belegung_color").AsInteger());
            Assert.Equal("frei, reserviert", free.LookupParameter("pit_Belegung_label").AsString());
            Assert.Equal(3, taken.LookupParameter("pit_Belegung_color").AsInteger());
            Assert.Equal("belegt", taken.LookupParameter("pit_Belegung_label").AsString());
            Assert.False(unknown.LookupParameter("pit_Belegung_color").HasValue);
            // The command also leaves an analysis display style assigned to the plan.
            Assert.IsType<AnalysisDisplayStyle>(m_host.Doc.GetElement(m_plan.AnalysisDisplayStyleId));
        }

        [Fact]
        public void ColorCommandWithoutLegendColoursEachCodeAndARunReplacesTheLastOne()
        {
            Element free = Furniture(0), taken = Furniture(5);
            AsyncCommandHandler handler = new AsyncCommandHandler(m_host.UiApp, null);

            handler.NewColorCommand(m_host.Doc.PathName, "Belegung", new Dictionary<ElementId, long> { { free.Id, 1 }, { taken.Id, 3 } }, null);
            m_host.UiApp.DoIdle();
            Dictionary<Element, double> first = Painted(free, taken);
            handler.NewColorCommand(m_host.Doc.PathName, "Belegung", new Dictionary<ElementId, long> { { taken.Id, 1 } }, null);
            m_host.UiApp.DoIdle();

            // The first run paints both elements, each with its own value.
            Assert.Equal(new[] { free, taken }, first.Keys);
            Assert.NotEqual(first[free], first[taken]);
            // The second run paints only taken, so free's earlier paint is gone: a new run
            // replaces the previous result rather than adding to it.
            Assert.Equal(new[] { taken }, Painted(free, taken).Keys);
        }

        /// <summary>The value painted on each of the elements, read from the plan's spatial field primitives.</summary>
        Dictionary<Element, double> Painted(params Element[] elements)
        {
            SpatialFieldManager fields = SpatialFieldManager.GetSpatialFieldManager(m_plan);
            int result = fields.GetRegisteredResults().Single();
            // Primitives are grouped by the one element whose box holds their face origin. Each
            // group must carry a single distinct value, and the groups are ordered by element id,
            // which the key-order asserts rely on.
            return fields.GetSpatialFieldPrimitives().Select(fields.GetSpatialFieldPrimitive)
                .GroupBy(p => elements.Single(e => Contains(e.HostBoundingBox, ((PlanarFace)p.Face).Origin)), p => p.Results[result].Item2.Values.Single().Values.Single())
                .OrderBy(g => g.Key.Id.Value)
                .ToDictionary(g => g.Key, g => g.Distinct().Single());
        }

        Element Furniture(double x)
        {
            return m_host.AddBoxElement(BuiltInCategory.OST_Furniture, m_level, x);
        }

        /// <summary>RevitUtilsMgd.InkCurrentModel: the helper in one transaction, the dialog driven by the user.</summary>
        bool Ink(System.Action<InkAreaDialog> user)
        {
            // Drive runs the helper while letting user act on the shown dialog, and returns the
            // helper's result.
            return Dialogs.Drive(() => m_host.InTransaction(() => BIMVisualization.InkCurrentModel(m_host.UiApp)), user);
        }

        static void Select(Form form, string comboBox, string text)
        {
            ComboBox box = form.Find<ComboBox>(comboBox);
            // FindStringExact gives -1 when the text is missing, which leaves the combo box with
            // no selection.
            box.SelectedIndex = box.FindStringExact(text);
        }

        static bool Contains(BoundingBoxXYZ box, XYZ p)
        {
            // All bounds are inclusive, so a point on a box face counts as inside.
            return p.X >= box.Min.X && p.X <= box.Max.X && p.Y >= box.Min.Y && p.Y <= box.Max.Y && p.Z >= box.Min.Z && p.Z <= box.Max.Z;
        }
    }
}
