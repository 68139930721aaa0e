/*
 * Tests the area-plan dialog flow against the test host. The constructor builds level "EG" with
 * three 10 by 10 rooms in a row along x and the area scheme "Gross". CreateAreaPlan wraps
 * BIMVisualization.CreateAreaPlan in a transaction that carries AreaIntersectsPreprocessor, fills
 * the form through Dialogs.Drive, and commits only when the call returns true. Areas,
 * BoundaryLines and Point read the outcome back from the document, and each test checks the plan
 * name, the outline count, the areas, the tags or the schedule.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using PlatformUtilsMgd;
using Xunit;

namespace PitISRevitInterface.Tests
{
    public class AreaPlanTests
    {
        readonly TestHost m_host = new TestHost();
        readonly Level m_level;
        readonly AreaScheme m_scheme;
        readonly Room m_roomA, m_roomB;

        /// <summary>Level "EG" with two adjacent rooms "Buero" and a room "Flur" next to them, and the scheme "Gross".</summary>
        public AreaPlanTests()
        {
            m_level = m_host.AddLevel("EG", 0);
            m_scheme = new AreaScheme(m_host.Doc, "Gross");
            // Room A spans x 0 to 10, room B x 10 to 20 and "Flur" x 20 to 30, all with y 0 to 10,
            // so the two "Buero" rooms share the edge at x 10.
            m_roomA = AddRoom("Buero", "1", 0);
            m_roomB = AddRoom("Buero", "2", 10);
            AddRoom("Flur", "3", 20);
        }

        Room AddRoom(string name, string number, double x)
        {
            // The four corners run counterclockwise around a square 10 wide whose left edge is at
            // x.
            return new Room(m_host.Doc, m_level, name, number, new[] { new XYZ(x, 0, 0), new XYZ(x + 10, 0, 0), new XYZ(x + 10, 10, 0), new XYZ(x, 10, 0) });
        }

        /// <summary>As RevitUtilsMgd.CreateAreaPlan: one transaction with the area preprocessor, committed on true.</summary>
        bool CreateAreaPlan(string value, out ViewPlan plan, out ViewSchedule schedule)
        {
            // These are locals because a lambda cannot capture out parameters; they are copied to
            // plan and schedule after the dialog.
            ViewPlan p = null;
            ViewSchedule s = null;
            bool newScheme;
            Transaction t = new Transaction(m_host.Doc, "CreateAreaPlan");
            t.Start();
            // The preprocessor is set before the dialog runs, so the failures posted by the areas
            // created inside this transaction pass through it.
            FailureHandlingOptions options = t.GetFailureHandlingOptions();
            options.SetFailuresPreprocessor(new AreaIntersectsPreprocessor());
            t.SetFailureHandlingOptions(options);
            bool ok = Dialogs.Drive<CreateAreaPlan, bool>(() => BIMVisualization.CreateAreaPlan(m_host.UiApp, out p, out s, out newScheme), form =>
            {
                form.Find<CheckBox>("chkPitOnly").Checked = false;
                form.Find<ComboBox>("cobAreaSchema").Pick("Gross");
                form.Find<ComboBox>("cobLevels").Pick("EG");
                form.Find<ComboBox>("cobParameter").Pick("Name");
                // A null value groups every room by its Name; a value also checks chkIsolate and
                // picks that value.
                if (value != null)
                {
                    form.Find<CheckBox>("chkIsolate").Checked = true;
                    form.Find<ComboBox>("cobParameterLabel").Pick(value);
                }
                Dialogs.Click(form, "butOK");
            });
            // Rolling back on false leaves the document as it was when the dialog fails or is
            // cancelled.
            if (ok) t.Commit(); else t.RollBack();
            plan = p;
            schedule = s;
            return ok;
        }

        List<Area> Areas()
        {
            return m_host.Doc.AllElements.OfType<Area>().ToList();
        }

        int BoundaryLines(ViewPlan plan)
        {
            // A boundary line counts only if it is a model curve owned by the plan view.
            return m_host.Doc.AllElements.OfType<ModelCurve>().Count(c => c.OwnerViewId == plan.Id);
        }

        static XYZ Point(Element e)
        {
            // The cast assumes a point location and throws InvalidCastException for any other
            // Location.
            return ((LocationPoint)e.Location).Point;
        }

        [Fact]
        public void EachRoomGroupBecomesOneAreaInANewAreaPlanWithItsSchedule()
        {
            Assert.True(CreateAreaPlan(null, out ViewPlan plan, out ViewSchedule schedule));

            Assert.Equal(ViewType.AreaPlan, plan.ViewType);
            // The name reads level, then scheme in parentheses, then the parameter.
            Assert.Equal("EG (Gross) - Name", plan.Name);
            // the outlines of the groups: 6 lines around both offices, 4 around the corridor
            Assert.Equal(10, BoundaryLines(plan));
            Assert.Equal(new[] { "Buero", "Flur" }, Areas().Select(a => a.Name).OrderBy(n => n));
            Assert.Equal(2, m_host.Doc.AllElements.OfType<AreaTag>().Count());
            Assert.Equal(m_scheme.Id, schedule.Definition.AreaSchemeId);
            Assert.True(schedule.Definition.GetFieldCount() > 0);
        }

        [Fact]
        public void SameRegionFailureOfARoomGroupKeepsTheLaterAreaAndIsRemoved()
        {
            // Both offices place an area in the one region of their group: the second posts the
            // same-region failure, the preprocessor keeps the middle (later) area, deletes the
            // earlier one and clears the warnings.
            Assert.True(CreateAreaPlan(null, out ViewPlan plan, out ViewSchedule schedule));

            Area office = Areas().Single(a => a.Name == "Buero");
            // The area that remains stands at room B's point, so B's area is the one kept.
            Assert.True(Point(office).IsAlmostEqualTo(Point(m_roomB)));
            Assert.Empty(m_host.Doc.LastCommitWarnings);
        }

        [Fact]
        public void IsolatedValueGivesEachMatchingRoomItsOwnArea()
        {
            Assert.True(CreateAreaPlan("Buero", out ViewPlan plan, out ViewSchedule schedule));

            Assert.Equal("EG (Gross) - Name=Buero", plan.Name);
            // With isolation each office is outlined on its own (2 × 4 = 8), and "Flur" gets
            // neither lines nor an area.
            Assert.Equal(8, BoundaryLines(plan));
            List<Area> areas = Areas();
            Assert.Equal(2, areas.Count);
            Assert.All(areas, a => Assert.Equal("Buero", a.Name));
            Assert.Contains(areas, a => Point(a).IsAlmostEqualTo(Point(m_roomA)));
            Assert.Empty(m_host.Doc.LastCommitWarnings);
        }

        [Fact]
        public void ALevelWithoutRoomsListsNoRoomParameters()
        {
            TestHost empty = new TestHost();
            empty.AddLevel("EG", 0);
            new AreaScheme(empty.Doc, "Gross");
            // The value -1 shows whether the callback ever reached the parameter list.
            int parameters = -1;

            // The user picks the level, then widens the list to all room parameters.
            Dialogs.Drive<CreateAreaPlan, bool>(() => BIMVisualization.CreateAreaPlan(empty.UiApp, out _, out _, out _), form =>
            {
                form.Find<ComboBox>("cobAreaSchema").Pick("Gross");
                form.Find<ComboBox>("cobLevels").Pick("EG");
                form.Find<CheckBox>("chkPitOnly").Checked = false;
                parameters = form.Find<ComboBox>("cobParameter").Items.Count;
                // The form is closed without OK, and the result of the call is ignored.
                form.Close();
            });
            Assert.Equal(1, parameters);
        }

        [Fact]
        public void AnExistingScheduleOfTheSchemeIsReused()
        {
            // The schedule is created beforehand in its own transaction, so the test can check
            // that no second one is added.
            ViewSchedule existing = m_host.InTransaction(() => ViewSchedule.CreateSchedule(m_host.Doc, new ElementId(BuiltInCategory.OST_Areas), m_scheme.Id));

            Assert.True(CreateAreaPlan(null, out ViewPlan plan, out ViewSchedule schedule));

            Assert.Same(existing, schedule);
            Assert.Single(m_host.Doc.AllElements.OfType<ViewSchedule>());
        }
    }
}
