/*
 * Tests how ConfigCreationUitility reads, creates and edits the RevitConfig stored as
 * Model_RevitConfig.xml in the host directory, always calling it inside a host transaction. A
 * missing file is created with defaults. A directory that does not exist makes the call fail.
 * Settings changed and confirmed in the dialog are read back by a later call.
 */
using System.IO;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using PlatformUtilsMgd;
using SybeTra;
using Xunit;

namespace PitISRevitInterface.Tests
{
    public class ConfigurationTests
    {
        readonly TestHost m_host = new TestHost();

        /// <summary>As ExecuteCmdId 17 (AUTO_SET_CONFIGURATION) calls it: inside a transaction.</summary>
        RevitConfig GetOrCreate()
        {
            RevitConfig conf = null;
            // A true result means the config was either read or created and written; conf is only
            // meaningful in that case.
            Assert.True(m_host.InTransaction(() => ConfigCreationUitility.GetOrCreateRevitConfig(m_host.Dir, m_host.UiDoc, out conf)));
            return conf;
        }

        [Fact]
        public void AMissingConfigIsCreatedWithDefaultsAndAStoredOneIsReadBack()
        {
            RevitConfig conf = GetOrCreate();

            Assert.True(File.Exists(Path.Combine(m_host.Dir, "Model_RevitConfig.xml")));
            // By default the phase id is the invalid element id.
            Assert.Equal(ElementId.InvalidElementId.Value, conf.phaseId);
            Assert.True(conf.buildinglevelsOnly && conf.ignoreUnplacedRooms);
            Assert.False(conf.applyViewPhaseFilter || conf.ignoreDeleted);
            Assert.Equal(m_host.Doc.PathName, conf.rvtFilename);

            conf.ignoreDeleted = true;
            Assert.True(conf.SaveXml(Path.Combine(m_host.Dir, "Model_RevitConfig.xml")));
            // The second call reads the saved file instead of recreating the defaults, so the
            // changed flag survives.
            Assert.True(GetOrCreate().ignoreDeleted);
        }

        [Fact]
        public void AConfigThatCannotBeWrittenIsReportedAsFailure()
        {
            // The "fehlt" subdirectory is never created, so the config file cannot be written and
            // the call returns false.
            Assert.False(m_host.InTransaction(() => ConfigCreationUitility.GetOrCreateRevitConfig(Path.Combine(m_host.Dir, "fehlt"), m_host.UiDoc, out _)));
        }

        [Fact]
        public void SettingsChangedInTheDialogAreSavedAndReadBack()
        {
            new Phase(m_host.Doc, "Bestand");
            // Two phases give the dialog's phase list a real choice; only "Neubau" is selected.
            Phase newBuild = new Phase(m_host.Doc, "Neubau");
            RevitConfig conf = null;

            bool saved = Dialogs.Drive<RevitConfigDialog, bool>(
                () => m_host.InTransaction(() => ConfigCreationUitility.ShowConfigDialog(m_host.Dir, m_host.UiDoc, out conf)),
                form =>
                {
                    form.Find<CheckBox>("chkBuildinglevelsOnly").Checked = false;
                    form.Find<CheckBox>("chkIgnoreDeleted").Checked = true;
                    // The phase is selected by its element id value.
                    form.Find<ComboBox>("cobPhases").SelectedValue = newBuild.Id.Value;
                    Dialogs.Click(form, "butOK");
                });

            Assert.True(saved);
            RevitConfig read = GetOrCreate();
            Assert.Equal(newBuild.Id.Value, read.phaseId);
            Assert.False(read.buildinglevelsOnly);
            Assert.True(read.ignoreDeleted);
            Assert.True(read.ignoreUnplacedRooms);
            // The config handed back by the dialog agrees with the one read from the file.
            Assert.Equal(conf.phaseId, read.phaseId);
        }
    }
}
