/*
 * Tests FilterCurrentView by filling in its FilterElements dialog. The constructor puts three
 * furniture boxes at x 0, 5 and 10 in the plan of level EG, with marks T1, T2, T1 and elevations
 * 1, 2, 0. Filter chooses category, parameter, rule and value, sets the isolate box and clicks OK.
 * The tests then inspect the ParameterFilterElement that was created, the selection, the shown
 * element ids and the temporary isolate mode of the plan.
 */
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using PlatformUtilsMgd;
using Xunit;

namespace PitISRevitInterface.Tests
{
    public class FilterTests
    {
        readonly TestHost m_host = new TestHost();
        readonly ViewPlan m_plan;
        readonly Element[] m_elements;

        public FilterTests()
        {
            Level level = m_host.AddLevel("EG", 0);
            m_plan = m_host.ShowPlan(level);
            string[] marks = { "T1", "T2", "T1" };
            double[] elevations = { 1, 2, 0 };
            // marks and elevations are indexed alike, so element i gets marks[i] and
            // elevations[i].
            m_elements = marks.Select((mark, i) =>
            {
                Element e = m_host.AddBoxElement(BuiltInCategory.OST_Furniture, level, 5 * i);
                e.AddParameter(BuiltInParameter.ALL_MODEL_MARK, mark);
                // Elevations are given in internal feet. Read as millimetres, 1 ft is 304.8 and 2
                // ft is 609.6, so the rule value 500 is passed only by the second element.
                e.AddParameter(BuiltInParameter.INSTANCE_ELEVATION_PARAM, elevations[i]);
                return e;
            }).ToArray();
        }

        [Fact]
        public void FilterCurrentViewCreatesTheFilterAndSelectsAndIsolatesTheMatchingElements()
        {
            Assert.True(Filter("Mark", "EQUALS", "T1", isolate: true));

            ParameterFilterElement filter = new FilteredElementCollector(m_host.Doc).OfClass(typeof(ParameterFilterElement))
                .Cast<ParameterFilterElement>().Single();
            // The filter name is built as category.parameter.RULE(value).
            Assert.Equal("Furniture.Mark.EQUALS(T1)", filter.Name);
            Assert.Equal(new[] { true, false, true }, m_elements.Select(filter.Selects));
            ElementId[] matching = { m_elements[0].Id, m_elements[2].Id };
            Assert.Equal(matching, m_host.UiDoc.Selection.GetElementIds());
            // Isolating shows exactly the two T1 elements, the same set that is selected.
            Assert.Equal(matching, m_host.UiDoc.ShownElementIds);
            Assert.Equal(new[] { true, false, true }, m_elements.Select(e => m_plan.IsElementVisibleInTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate, e.Id)));
        }

        [Fact]
        public void FilterByALengthTakesTheValueInTheDisplayUnit()
        {
            Assert.True(Filter("Elevation from Level", "GREATER", "500", isolate: false));

            Assert.Equal(new[] { m_elements[1].Id }, m_host.UiDoc.Selection.GetElementIds());
            // Without isolate, the matching element is only selected and the view stays out of
            // temporary hide/isolate mode.
            Assert.False(m_plan.IsInTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate));
        }

        [Fact]
        public void ARuleThatMatchesNothingSelectsAndShowsNothing()
        {
            Assert.True(Filter("Mark", "EQUALS", "X9", isolate: true));

            // The filter element is created even though no element matches it.
            Assert.Equal("Furniture.Mark.EQUALS(X9)", new FilteredElementCollector(m_host.Doc).OfClass(typeof(ParameterFilterElement)).Single().Name);
            Assert.Empty(m_host.UiDoc.Selection.GetElementIds());
            Assert.Empty(m_host.UiDoc.ShownElementIds);
            Assert.False(m_plan.IsInTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate));
        }

        [Fact]
        public void AParameterThatNeitherTheElementNorItsTypeCarriesFiltersNothing()
        {
            // Null is returned when neither the element nor its type has the named parameter.
            Assert.Null(BIMCollectors.FilterElements(m_elements[0], "Zustand", "T1", BIMCollectors.ParameterFilterRuleType.EQUALS, false));
        }

        /// <summary>RevitUtilsMgd.FilterElements: the helper in one transaction, the dialog filled by the user.</summary>
        bool Filter(string parameter, string rule, string value, bool isolate)
        {
            return Dialogs.Drive<FilterElements, bool>(() => m_host.InTransaction(() => BIMVisualization.FilterCurrentView(m_host.UiApp)), form =>
            {
                Select(form, "cobCategories", "Furniture");
                Select(form, "cobParameter", parameter);
                Select(form, "cobFilterRules", rule);
                // The value is typed as free text into the combo box rather than chosen from its
                // list.
                form.Find<ComboBox>("cobValue").Text = value;
                form.Find<CheckBox>("chkIsolate").Checked = isolate;
                Dialogs.Click(form, "butOK");
            });
        }

        static void Select(Form form, string comboBox, string text)
        {
            ComboBox box = form.Find<ComboBox>(comboBox);
            box.SelectedIndex = box.FindStringExact(text);
        }
    }
}
