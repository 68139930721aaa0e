using System;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using PlatformUtilsMgd;
using Xunit;

namespace PitISRevitInterface.Tests
{
    public class ModelPreparationTests
    {
        readonly TestHost m_host = new TestHost();
        readonly Level m_level;
        readonly Room m_office;
        readonly Room m_hall;
        readonly Element m_stair;

        public ModelPreparationTests()
        {
            m_level = m_host.AddLevel("EG", 0);
            m_office = new Room(m_host.Doc, m_level, "Buero", "1", new[] { new XYZ(0, 0, 0), new XYZ(10, 0, 0), new XYZ(10, 10, 0), new XYZ(0, 10, 0) });
            m_hall = new Room(m_host.Doc, m_level, "Flur", "2", new[] { new XYZ(10, 0, 0), new XYZ(20, 0, 0), new XYZ(20, 10, 0), new XYZ(10, 10, 0) });
            // A stair running across the border of both rooms.
            m_stair = m_host.Doc.Add(new Element());
            m_stair.SetCategory(BuiltInCategory.OST_Stairs);
            m_stair.HostBoundingBox = new BoundingBoxXYZ { Min = new XYZ(8, 4, 0), Max = new XYZ(12, 6, 9) };
        }

        static string Value(Element element, string name)
        {
            return element.LookupParameter(name)?.AsString();
        }

        [Fact]
        public void PreparationStampsGuidsAndOutlinesAndSavesTheModel()
        {
            File.Delete(m_host.Doc.PathName);

            Assert.True(TelroFen.PrepareModellForFMExchange(m_host.UiApp));

            string file = Path.Combine(GlobalStrings.UserPath, "apps", "PitAppISRevitInterface", "config", TelroFen.sharedParametersFileName);
            Assert.Contains("pit_LevelGUID", File.ReadAllText(file));
            ProjectInfo info = m_host.Doc.ProjectInformation;
            Assert.True(Guid.TryParse(Value(info, "pit_BuildingGUID"), out _));
            Assert.True(Guid.TryParse(Value(info, "pit_RealEstateGUID"), out _));
            Assert.Equal(1, info.LookupParameter("pit_HasSharedParameter").AsInteger());
            Assert.True(Guid.TryParse(Value(m_level, "pit_LevelGUID"), out _));
            Assert.Equal(m_office.UniqueId + ";" + m_hall.UniqueId, Value(m_stair, "pit_ConnectedRooms"));
            Assert.Contains("STAIRRUIDS(" + m_stair.UniqueId + ")", Value(m_hall, "pit_CAD_Data"));
            Assert.Contains("ROOMKEYS(" + m_office.UniqueId + ";" + m_hall.UniqueId + ")", Value(m_stair, "pit_CAD_Data"));
            Assert.True(File.Exists(m_host.Doc.PathName));
        }

        [Fact]
        public void ASecondRunKeepsTheGuidsAndOnlyAnExchangeEndsTheFirstExchange()
        {
            Assert.True(TelroFen.isFirstFMExchange(m_host.UiApp));
            Assert.True(TelroFen.PrepareModellForFMExchange(m_host.UiApp));
            ProjectInfo info = m_host.Doc.ProjectInformation;
            string realEstate = Value(info, "pit_RealEstateGUID");
            string level = Value(m_level, "pit_LevelGUID");

            Assert.True(TelroFen.PrepareModellForFMExchange(m_host.UiApp));
            Assert.Equal(realEstate, Value(info, "pit_RealEstateGUID"));
            Assert.Equal(level, Value(m_level, "pit_LevelGUID"));
            Assert.True(TelroFen.isFirstFMExchange(m_host.UiApp));

            // The exchange stamp that RevitUtilsMgd.AttachMetaDataToFile writes.
            m_host.InTransaction(() => TelroFen.SetSharedParameter(m_host.UiApp, info, "pit", "pit_LastPitExchange", DateTime.Now.ToString(), SpecTypeId.String.Text, false, true));
            Assert.False(TelroFen.isFirstFMExchange(m_host.UiApp));
        }

        [Fact]
        public void PreparationInsideAnOpenTransactionFailsAndWritesNothing()
        {
            int saves = m_host.Doc.SaveCount;

            Assert.False(m_host.InTransaction(() => TelroFen.PrepareModellForFMExchange(m_host.UiApp)));

            Assert.Null(m_host.Doc.ProjectInformation.LookupParameter("pit_BuildingGUID"));
            Assert.Equal(saves, m_host.Doc.SaveCount);
        }
    }
}
