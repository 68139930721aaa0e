/*
 * Drives the schedule import dialog of ScheduleCreationUtility from end to end. Each test writes a
 * CSV file into the host's folder, fills in the dialog's path, schedule type and the rooms
 * category, and clicks OK or Cancel. It then reads the resulting schedule body back as ';'-joined
 * lines. The import runs inside a transaction that is committed only when it returns true, so a
 * false result leaves no schedule behind. Room project parameters added beforehand decide which
 * CSV columns map to existing parameters and which become pit_ shared parameters.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using PlatformUtilsMgd;
using Xunit;

namespace PitISRevitInterface.Tests
{
    public class ScheduleImportTests
    {
        readonly TestHost m_host = new TestHost();
        readonly string m_rooms;

        public ScheduleImportTests()
        {
            // Tests rely on the level and the "Neubau" phase already existing; the existing-room
            // test creates its room in Phases[0].
            m_host.AddLevel("EG", 0);
            new Phase(m_host.Doc, "Neubau");
            // The import dialog's category combo box is matched against the category's shown name,
            // not an enum value.
            m_rooms = Category.GetCategory(m_host.Doc, BuiltInCategory.OST_Rooms).Name;
        }

        /// <summary>As RevitUtilsMgd.ExecuteCmdId case 13: a transaction around the import, committed on true.</summary>
        bool Import(Action<ImportExportDialog> user)
        {
            // A rollback on false means a cancelled or refused import leaves no schedule and no
            // parameters.
            Transaction t = new Transaction(m_host.Doc, "ExecuteCmdId_13");
            t.Start();
            bool ok = Dialogs.Drive(() => ScheduleCreationUtility.ExecuteScheduleCreation(m_host.UiDoc), user);
            if (ok) t.Commit(); else t.RollBack();
            return ok;
        }

        bool Import(string fileName, string csv, ScheduleCreationUtility.ViewScheduleType type)
        {
            // The file name without its extension becomes the schedule name, as the Schedule
            // lookups in the tests show.
            string path = Path.Combine(m_host.Dir, fileName);
            File.WriteAllText(path, csv);
            return Import(form =>
            {
                form.Find<TextBox>("txtPath").Text = path;
                // Pick throws if the entry is missing. Drive then closes the form and rethrows
                // after the call returns, listing the entries that exist.
                form.Find<ComboBox>("cobScheduleTypes").Pick(type.ToString());
                form.Find<ComboBox>("cobCategories").Pick(m_rooms);
                Dialogs.Click(form, "butOK");
            });
        }

        ViewSchedule Schedule(string name)
        {
            // Returns null when no schedule has that name, and throws if two schedules share it.
            return m_host.Doc.AllElements.OfType<ViewSchedule>().SingleOrDefault(s => s.Name == name);
        }

        /// <summary>The body of the schedule: its column headings, then one line per row.</summary>
        static string[] Body(ViewSchedule schedule)
        {
            // The first row holds the column headings. Cells are read one by one and each row is
            // joined with ';'.
            TableSectionData body = schedule.GetTableData().GetSectionData(SectionType.Body);
            return Enumerable.Range(0, body.NumberOfRows)
                .Select(r => string.Join(";", Enumerable.Range(0, body.NumberOfColumns).Select(c => body.GetCellText(r, c))))
                .ToArray();
        }

        void AddProjectParameter(string name)
        {
            CategorySet categories = new CategorySet();
            categories.Insert(Category.GetCategory(m_host.Doc, BuiltInCategory.OST_Rooms));
            // A definition with BuiltInParameter.INVALID, bound as an instance binding to rooms,
            // acts as a project parameter. This lets a CSV column map to it.
            m_host.InTransaction(() => m_host.Doc.ParameterBindings.Insert(
                new InternalDefinition(name, BuiltInParameter.INVALID, SpecTypeId.String.Text), new InstanceBinding(categories)));
        }

        [Fact]
        public void CsvBecomesARoomScheduleWithItsMissingColumnsAsPitParameters()
        {
            // Each line a new room, the empty one too; the columns are not in the model, so they
            // become the shared parameters pit_<column> that the fields and rows use.
            Assert.True(Import("Raeume.csv", "Nutzung;Flaeche\r\nBuero;20\r\n\r\nLager;12\r\n", ScheduleCreationUtility.ViewScheduleType.VST_Schedule));

            // The empty CSV line still produces a room, shown as ";" because both of its cells are
            // empty.
            Assert.Equal(new[] { "pit_Nutzung;pit_Flaeche", "Buero;20", ";", "Lager;12" }, Body(Schedule("Raeume")));
            Assert.StartsWith(m_host.Dir, m_host.App.SharedParametersFilename);
            DefinitionGroup pit = m_host.App.OpenSharedParameterFile().Groups.get_Item("pit");
            Assert.NotNull(pit.Definitions.get_Item("pit_Nutzung"));
            Assert.NotNull(pit.Definitions.get_Item("pit_Flaeche"));
        }

        [Fact]
        public void ColumnsNamingABuiltInOrAKeyParameterOfRoomsAreWrittenToIt()
        {
            // The room created before the import appears first as ";Room;": it has no Bezeichnung
            // and no key value.
            m_host.InTransaction(() => m_host.Doc.Create.NewRoom(m_host.Doc.Phases[0]));
            AddProjectParameter("Reinigung");
            // Importing the key schedule first makes Raumart a key parameter of rooms, so the
            // second import writes to it instead of creating pit_Raumart.
            Assert.True(Import("Raumarten.csv", "Raumart;Reinigung\r\nBUE;taeglich\r\nLAG;monatlich\r\n", ScheduleCreationUtility.ViewScheduleType.VST_CreateKeySchedule));

            Assert.True(Import("Raeume.csv", "Raumart;Name;Bezeichnung\r\nLAG;Lager;L1\r\nBUE;Buero;B1\r\n", ScheduleCreationUtility.ViewScheduleType.VST_Schedule));

            // Only Bezeichnung gets a pit_ prefix. Name is a built-in room parameter and Raumart
            // is the key, so neither gets a shared definition.
            Assert.Equal(new[] { "pit_Bezeichnung;Name;Raumart", ";Room;", "L1;Lager;LAG", "B1;Buero;BUE" }, Body(Schedule("Raeume")));
            DefinitionGroup pit = m_host.App.OpenSharedParameterFile().Groups.get_Item("pit");
            Assert.Null(pit.Definitions.get_Item("pit_Name"));
            Assert.Null(pit.Definitions.get_Item("pit_Raumart"));
        }

        [Fact]
        public void CancelledImportBuildsNothing()
        {
            // Cancel makes the import return false, so the transaction is rolled back.
            Assert.False(Import(form => Dialogs.Click(form, "butCancel")));

            Assert.Empty(m_host.Doc.AllElements.OfType<ViewSchedule>());
        }

        [Fact]
        public void KeyScheduleGetsOneKeyRowPerLineWithItsValues()
        {
            AddProjectParameter("Nutzung");
            AddProjectParameter("Reinigung");

            // The last line is short: its missing cell stays empty.
            Assert.True(Import("Raumtypen.csv", "Raumtyp;Nutzung;Reinigung\r\nB;Buero;taeglich\r\nL;Lager;monatlich\r\nK;Keller\r\n", ScheduleCreationUtility.ViewScheduleType.VST_CreateKeySchedule));

            ViewSchedule schedule = Schedule("Raumtypen");
            Assert.Equal("Raumtyp", schedule.KeyScheduleParameterName);
            // Skip(1) drops the heading row. The short line "K;Keller" ends with an empty third
            // cell.
            Assert.Equal(new[] { "B;Buero;taeglich", "L;Lager;monatlich", "K;Keller;" }, Body(schedule).Skip(1));
        }

        [Fact]
        public void KeyScheduleWithoutItsProjectParametersListsThemAndBuildsNothing()
        {
            AddProjectParameter("Nutzung");
            string shown = null;
            // The message box is modal and would block the import. This timer polls OpenForms,
            // reads the box's text through its private field and closes it so the import can
            // return.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.GetType().Name == "MessageBoxForm");
                if (box == null) return;
                timer.Stop();
                shown = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                box.Close();
            };
            timer.Start();
            bool ok;
            try
            {
                // Only Nutzung exists as a project parameter, so Reinigung and Etage are missing.
                ok = Import("Raumtypen.csv", "Raumtyp;Nutzung;Reinigung;Etage\r\nB;Buero;taeglich;1\r\n", ScheduleCreationUtility.ViewScheduleType.VST_CreateKeySchedule);
            }
            finally
            {
                // The timer is disposed even if the import throws, so it cannot fire during later
                // tests.
                timer.Dispose();
            }

            Assert.False(ok);
            Assert.Contains("- Reinigung", shown);
            Assert.Contains("- Etage", shown);
            // The list must name only the missing parameters, never the existing one.
            Assert.DoesNotContain("Nutzung", shown);
            Assert.Empty(m_host.Doc.AllElements.OfType<ViewSchedule>());
        }
    }
}
