/*
 * Checks how a model is prepared for FM exchange, how the door, window and room collectors behave,
 * and how outline edges are sorted. Each test works on the same base model: one level "EG" and two
 * 10 x 10 rooms that share the edge x = 10. Preparation tests call
 * SharedParameter.PrepareModellForFMExchange on the host's UI application and then read parameters
 * back by name through Value. Collector tests add walls and family instances around the office.
 * The last test runs preparation inside an open transaction and expects it to fail without writing
 * or saving anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using PlatformUtilsMgd;
using Xunit;

namespace PitISRevitInterface.Tests
{
    public class ModelPreparationTests
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the host and its document already
        /// exist when the constructor adds the level.
        /// </summary>
        readonly TestHost m_host = new TestHost();
        readonly Level m_level;
        readonly Room m_office;
        readonly Room m_hall;
        readonly Element m_stair;

        public ModelPreparationTests()
        {
            m_level = m_host.AddLevel("EG", 0);
            // The office covers x 0..10 and the hall covers x 10..20, both for y 0..10. The wall
            // and door positions in the collector test depend on this shared edge at x = 10.
            m_office = new Room(m_host.Doc, m_level, "Buero", "1", new[] { new XYZ(0, 0, 0), new XYZ(10, 0, 0), new XYZ(10, 10, 0), new XYZ(0, 10, 0) });
            m_hall = new Room(m_host.Doc, m_level, "Flur", "2", new[] { new XYZ(10, 0, 0), new XYZ(20, 0, 0), new XYZ(20, 10, 0), new XYZ(10, 10, 0) });
            // A stair running across the border of both rooms.
            m_stair = m_host.Doc.Add(new Element());
            m_stair.SetCategory(BuiltInCategory.OST_Stairs);
            // The box spans x 8..12, so it straddles the shared edge and overlaps both rooms. That
            // is why the stair's connected rooms are expected to be the office, then the hall.
            m_stair.HostBoundingBox = new BoundingBoxXYZ { Min = new XYZ(8, 4, 0), Max = new XYZ(12, 6, 9) };
        }

        static string Value(Element element, string name)
        {
            // The null-conditional returns null for a missing parameter instead of throwing. A
            // missing GUID therefore fails Guid.TryParse rather than crashing the test.
            return element.LookupParameter(name)?.AsString();
        }

        [Fact]
        public void PreparationStampsGuidsAndOutlinesAndSavesTheModel()
        {
            // The host saves the model when it is created. Deleting the file here means the
            // File.Exists check at the end can only pass if preparation saves the model itself.
            File.Delete(m_host.Doc.PathName);

            Assert.True(SharedParameter.PrepareModellForFMExchange(m_host.UiApp));

            // GlobalStrings.UserPath resolves under the per-test folder that TestHost sets through
            // XDG_DATA_HOME, so each test reads its own shared parameter file.
            string file = Path.Combine(GlobalStrings.UserPath, "apps", "PitAppISRevitInterface", "config", SharedParameter.sharedParametersFileName);
            Assert.Contains("pit_LevelGUID", File.ReadAllText(file));
            ProjectInfo info = m_host.Doc.ProjectInformation;
            Assert.True(Guid.TryParse(Value(info, "pit_BuildingGUID"), out _));
            Assert.True(Guid.TryParse(Value(info, "pit_RealEstateGUID"), out _));
            Assert.Equal(1, info.LookupParameter("pit_HasSharedParameter").AsInteger());
            Assert.True(Guid.TryParse(Value(m_level, "pit_LevelGUID"), out _));
            // Connected rooms are joined with ';' in the order office, hall; the assertion
            // compares the exact string.
            Assert.Equal(m_office.UniqueId + ";" + m_hall.UniqueId, Value(m_stair, "pit_ConnectedRooms"));
            Assert.Contains("STAIRRUIDS(" + m_stair.UniqueId + ")", Value(m_hall, "pit_CAD_Data"));
            // The cross references run both ways: the hall's CAD data lists the stair under
            // STAIRRUIDS, and the stair's CAD data lists both rooms under ROOMKEYS.
            Assert.Contains("ROOMKEYS(" + m_office.UniqueId + ";" + m_hall.UniqueId + ")", Value(m_stair, "pit_CAD_Data"));
            Assert.True(File.Exists(m_host.Doc.PathName));
        }

        [Fact]
        public void ASecondRunKeepsTheGuidsAndOnlyAnExchangeEndsTheFirstExchange()
        {
            // Preparation alone never ends the first exchange: the check is true before the first
            // run and still true after the second.
            Assert.True(SharedParameter.isFirstFMExchange(m_host.UiApp));
            Assert.True(SharedParameter.PrepareModellForFMExchange(m_host.UiApp));
            ProjectInfo info = m_host.Doc.ProjectInformation;
            string realEstate = Value(info, "pit_RealEstateGUID");
            string level = Value(m_level, "pit_LevelGUID");

            Assert.True(SharedParameter.PrepareModellForFMExchange(m_host.UiApp));
            // A second run must reuse the GUIDs stamped by the first run, not generate new ones.
            Assert.Equal(realEstate, Value(info, "pit_RealEstateGUID"));
            Assert.Equal(level, Value(m_level, "pit_LevelGUID"));
            Assert.True(SharedParameter.isFirstFMExchange(m_host.UiApp));

            // The exchange stamp that RevitUtilsMgd.AttachMetaDataToFile writes.
            m_host.InTransaction(() => SharedParameter.SetSharedParameter(m_host.UiApp, info, "pit", "pit_LastPitExchange", DateTime.Now.ToString(), SpecTypeId.String.Text, false, true));
            // The check turns false only once pit_LastPitExchange has a value on the project
            // information.
            Assert.False(SharedParameter.isFirstFMExchange(m_host.UiApp));
        }

        [Fact]
        public void DoorsAndWindowsWithOneOpenSideAndUnhostedInstancesAreSkippedNotFatal()
        {
            WallType type = new WallType(m_host.Doc, "W");
            // The wall "between" lies on the shared edge x = 10, "north" on the office's edge y =
            // 10, and "south" on its edge y = 0.
            Wall between = new Wall(m_host.Doc, type, m_level, new XYZ(10, 0, 0), new XYZ(10, 10, 0));
            Wall north = new Wall(m_host.Doc, type, m_level, new XYZ(0, 10, 0), new XYZ(10, 10, 0));
            Wall south = new Wall(m_host.Doc, type, m_level, new XYZ(0, 0, 0), new XYZ(10, 0, 0));
            FamilySymbol door = new FamilySymbol(new Family(m_host.Doc, "Tuer", BuiltInCategory.OST_Doors), "T1");
            FamilySymbol window = new FamilySymbol(new Family(m_host.Doc, "Fenster", BuiltInCategory.OST_Windows), "F1");
            // Facing the office from the hall, from the office to the outside, from the outside into the office.
            FamilyInstance inner = new FamilyInstance(m_host.Doc, door, new XYZ(10, 5, 0), null, between);
            FamilyInstance exit = new FamilyInstance(m_host.Doc, door, new XYZ(5, 10, 0), null, north);
            FamilyInstance entrance = new FamilyInstance(m_host.Doc, door, new XYZ(5, 0, 0), null, south);
            // This door is hosted by the level only, with no wall. The collectors must skip it
            // without throwing.
            new FamilyInstance(m_host.Doc, door, new XYZ(15, 5, 0), m_level);
            FamilyInstance pane = new FamilyInstance(m_host.Doc, window, new XYZ(3, 10, 0), null, north);
            List<FamilyInstance> doors = BIMCollectors.getDoors(m_host.Doc);

            // Of all the doors, only the door in the wall between the rooms counts as leading from
            // the hall.
            Assert.Equal(new[] { inner }, BIMCollectors.getDoorFromRoom(doors, m_hall.Id));
            // Doors into the office are the inner door and the entrance. The exit leads from the
            // office to the outside, so it does not appear in either list.
            Assert.Equal(new[] { inner, entrance }, BIMCollectors.getDoorToRoom(doors, m_office.Id));
            Assert.Equal(new[] { pane }, BIMCollectors.getWindowsOfRoom(BIMCollectors.getWindows(m_host.Doc), m_office.Id));
            Assert.Equal(new[] { inner }, BIMCollectors.getFamilyInstanceFromHostByCategory(m_host.Doc, between.Id, BuiltInCategory.OST_Doors));
        }

        [Fact]
        public void OutlineEdgesRunningEitherWayAreSortedIntoOneLoop()
        {
            // The second edge runs backwards, from (10,10) to (10,0). sortCurves must reverse it
            // so each edge starts where the previous one ends.
            List<Curve> square = new List<Curve>
            {
                Line.CreateBound(new XYZ(0, 0, 0), new XYZ(10, 0, 0)), Line.CreateBound(new XYZ(10, 10, 0), new XYZ(10, 0, 0)),
                Line.CreateBound(new XYZ(10, 10, 0), new XYZ(0, 10, 0)), Line.CreateBound(new XYZ(0, 10, 0), new XYZ(0, 0, 0))
            };

            CurveLoop loop = BIMCollectors.sortCurves(square);

            Assert.False(loop.IsOpen());
            // The expected start points (0,0), (10,0), (10,10), (0,10) show that the loop keeps
            // the first edge's direction and order.
            Assert.Equal(new double[] { 0, 0, 10, 0, 10, 10, 0, 10 }, loop.SelectMany(c => new[] { c.GetEndPoint(0).X, c.GetEndPoint(0).Y }));
        }

        [Fact]
        public void PreparationInsideAnOpenTransactionFailsAndWritesNothing()
        {
            // The save count is recorded first, so the later assertion can prove no save happened.
            int saves = m_host.Doc.SaveCount;

            // PrepareModellForFMExchange is expected to return false when a transaction is already
            // open. InTransaction commits only if its transaction is still started.
            Assert.False(m_host.InTransaction(() => SharedParameter.PrepareModellForFMExchange(m_host.UiApp)));

            // Nothing may be stamped: the building GUID parameter must not even exist.
            Assert.Null(m_host.Doc.ProjectInformation.LookupParameter("pit_BuildingGUID"));
            Assert.Equal(saves, m_host.Doc.SaveCount);
        }
    }
}
