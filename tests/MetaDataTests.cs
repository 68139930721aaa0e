/*
 * Tests how FM exchange metadata, FmXchg entries whose argsN attributes hold a name followed by
 * semicolon-separated values, is written to a room's pit_ parameters and shown in MetaDataDialog.
 * Writing goes through UpdateOrCreateMetaDataParameter inside a host transaction. For each name,
 * the entry with the newest timestamp wins. A fault list value is also split into a count and a
 * list parameter.
 */
using System;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using PlatformUtilsMgd;
using Xunit;

namespace PitISRevitInterface.Tests
{
    public class MetaDataTests
    {
        // Two exchange entries as the FM application sends them: an older one, then a newer one
        // with a placeholder id.
        const string s_metaData =
            "<FmXchgData>" +
            "<FmXchg dbid=\"00000001:0000002A\" dbclass=\"Raum\" timestamp=\"2024-03-01 10:00:00\" args0=\"Nutzung;Lager\" />" +
            "<FmXchg dbid=\"00000000:00000000\" timestamp=\"2024-03-02 10:00:00\" args0=\"Nutzung;Buero\" args1=\"Farbe;rot;blau\" />" +
            "</FmXchgData>";

        readonly TestHost m_host = new TestHost();
        readonly Room m_room;

        public MetaDataTests()
        {
            Level level = m_host.AddLevel("EG", 0);
            // A triangular room with corners given directly in feet.
            m_room = new Room(m_host.Doc, level, "Buero", "1", new[] { new XYZ(0, 0, 0), new XYZ(10, 0, 0), new XYZ(10, 10, 0) });
        }

        /// <summary>Attaches as RevitUtilsMgd.AttachMetaDataToElement_Elem does: inside a transaction.</summary>
        bool Attach(string metaData)
        {
            return m_host.InTransaction(() => SharedParameter.UpdateOrCreateMetaDataParameter(m_host.UiApp, m_room, metaData));
        }

        string Value(string name)
        {
            // Null when the room has no parameter of that name.
            return m_room.LookupParameter(name)?.AsString();
        }

        [Fact]
        public void MetaDataIsWrittenToPitParametersWithTheNewestEntryPerName()
        {
            Assert.True(Attach(s_metaData));

            // The id and class come from the older entry, not the newer entry's all-zero id.
            Assert.Equal("00000001:0000002A", Value("pit_pitID"));
            Assert.Equal("Raum", Value("pit_pitClass"));
            // Both entries name Nutzung; the newer one (timestamp 2024-03-02) wins with "Buero"
            // over "Lager".
            Assert.Equal("Buero", Value("pit_Nutzung"));
            // Everything after the first semicolon is the value, so "Farbe;rot;blau" yields
            // "rot;blau".
            Assert.Equal("rot;blau", Value("pit_Farbe"));
        }

        [Fact]
        public void FaultListIsSplitIntoCountAndList()
        {
            const string faults = "FAULT_DATA_START;Anzahl:2;Riss;Fleck;FAULT_DATA_END;";

            Assert.True(Attach("<FmXchg timestamp=\"2024-03-01 10:00:00\" args0=\"Mängelliste;" + faults + "\" />"));

            // The whole fault block is still stored unchanged under its own name.
            Assert.Equal(faults, Value("pit_Mängelliste"));
            Assert.Equal("2", Value("pit_Mängel_Anzahl"));
            // The count comes from "Anzahl:2"; each listed fault is followed by a space and a line
            // break.
            Assert.Equal("Riss " + Environment.NewLine + "Fleck " + Environment.NewLine, Value("pit_Mängel_Liste"));
        }

        [Fact]
        public void MetaDataDialogShowsOneRowPerExchangeEntry()
        {
            using (MetaDataDialog dialog = new MetaDataDialog(s_metaData))
            {
                dialog.Show();
                // DoEvents processes pending window messages so the grid is filled before it is
                // read.
                Application.DoEvents();
                DataGridView grid = dialog.Find<DataGridView>("MetaDataGridView");

                Assert.Equal("FmXchg", grid.DataMember);
                // Rows follow the order of the entries in the text.
                Assert.Equal("Nutzung;Lager", grid.Rows[0].Cells["args0"].Value);
                Assert.Equal("Farbe;rot;blau", grid.Rows[1].Cells["args1"].Value);
                dialog.Close();
            }
        }

        [Fact]
        public void AnElementWithoutMetaDataGivesNoDataSetAndNoDialog()
        {
            // GetMetaDataFromElement answers "" for an element without the PIT entity.
            Assert.Null(SharedParameter.GetMetaDataDataSet(""));
            // The empty string gives no data set, and the dialog constructor throws for it.
            Assert.ThrowsAny<Exception>(() => new MetaDataDialog(""));
        }
    }
}
