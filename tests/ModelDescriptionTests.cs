/*
 * Tests the XML model description written by BIMModel.CreateModelDescription and the element
 * constraints returned by getElementConstraints. The constructor builds a level, four walls around
 * a 20 by 10 rectangle, a room bounded by those walls, and a door family with two types, placing
 * one T1 door in the first wall. GetCurrentDigitalModel repeats the command's sequence: get the
 * config, check the shared parameter file, prepare the FM exchange parameters, write the file,
 * then load its root. The tests inspect the categories, the one sample element per class or door
 * type, and the parameters written for each.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using PlatformUtilsMgd;
using Xunit;

namespace PitISRevitInterface.Tests
{
    public class ModelDescriptionTests
    {
        readonly TestHost m_host = new TestHost();

        readonly FamilySymbol m_t1, m_t2;
        readonly Wall m_wall;
        readonly Level m_level;

        /// <summary>Level "EG", a room "Buero" inside four walls, a door "Tuer"/"T1" in the first wall (and a second door type "T2").</summary>
        public ModelDescriptionTests()
        {
            Document doc = m_host.Doc;
            Level level = m_level = m_host.AddLevel("EG", 0);
                        WallType wallType = new WallType(doc, "AW 30", WallFunction.Exterior, 1);
            XYZ[] corners = { new XYZ(0, 0, 0), new XYZ(20, 0, 0), new XYZ(20, 10, 0), new XYZ(0, 10, 0) };
            // (i + 1) % 4 closes the loop, so the fourth wall runs from the last corner back to
            // the first.
            Wall[] walls = Enumerable.Range(0, 4).Select(i => new Wall(doc, wallType, level, corners[i], corners[(i + 1) % 4])).ToArray();
            // The four walls are passed as the room's boundary elements.
            new Room(doc, level, "Buero", "101", corners, walls.Select(w => w.Id).ToList());
            Family family = new Family(doc, "Tuer", BuiltInCategory.OST_Doors);
            m_t1 = new FamilySymbol(family, "T1");
            m_t2 = new FamilySymbol(family, "T2");
            m_wall = walls[0];
            new FamilyInstance(doc, m_t1, new XYZ(5, 0, 0), level, m_wall);
        }

        /// <summary>As RevitUtilsMgd.GetCurrentDigitalModel with the configuration of ExecuteCmdId 17.</summary>
        XElement GetCurrentDigitalModel()
        {
            Assert.True(ConfigCreationUitility.GetOrCreateRevitConfig(m_host.Dir, m_host.UiDoc, out RevitConfig config));
            // The output file is named after the model file: RevitProjectDigitalModel_ plus the
            // document's file name plus .xml.
            string path = m_host.Dir + @"\RevitProjectDigitalModel_" + Path.GetFileName(m_host.Doc.PathName) + ".xml";
            Assert.True(SharedParameter.SharedParameterFileIsSet(m_host.UiApp));
            // Preparing for the FM exchange runs before writing, because the written room and
            // level entries are expected to carry pit_ parameters such as pit_CAD_Data and
            // pit_LevelGUID.
            SharedParameter.PrepareModellForFMExchange(m_host.UiApp);
            Assert.True(BIMModel.CreateModelDescription(m_host.Doc, path, config));
            return XDocument.Load(path).Root;
        }

        static XElement CategoryNode(XElement model, BuiltInCategory category)
        {
            // Single fails if the category is missing or written twice.
            return model.Elements("Category").Single(c => c.Attribute("api_name").Value == category.ToString());
        }

        /// <summary>The element's parameters as "name:propertytype:builtinparameter".</summary>
        static string[] Params(XElement element)
        {
            // For example "Name:ELEMENT_PARAMETER:ROOM_NAME".
            return element.Elements("Parameter").Select(p => p.Attribute("name").Value + ":" + p.Attribute("propertytype").Value + ":" + p.Attribute("builtinparameter").Value).ToArray();
        }

        [Fact]
        public void ModelDescriptionListsCategoriesWithOneSampleElementPerClassAndItsParameters()
        {
            XElement model = GetCurrentDigitalModel();

            Assert.Equal("RvtDigitalModel", model.Name.LocalName);
            Assert.Equal(m_host.Doc.PathName, model.Attribute("document").Value);
            string[] names = model.Elements("Category").Select(c => c.Attribute("name").Value).ToArray();
            // Categories must come out sorted by name in the current culture's order.
            Assert.Equal(names.OrderBy(n => n, StringComparer.CurrentCulture), names);

            // four walls, one written: elements of a category are written once per class
            XElement wall = CategoryNode(model, BuiltInCategory.OST_Walls).Elements("Element").Single();
            Assert.Equal(typeof(Wall).FullName, wall.Attribute("type").Value);
            Assert.Contains("Category:HOSTOBJECT_PARAMETER:ELEM_CATEGORY_PARAM_MT", Params(wall));

            XElement room = CategoryNode(model, BuiltInCategory.OST_Rooms).Elements("Element").Single();
            // The four expected entries must all appear among the room's parameters.
            Assert.Subset(new HashSet<string>(Params(room)), new HashSet<string>
            {
                "Name:ELEMENT_PARAMETER:ROOM_NAME", "pit_CAD_Data:ELEMENT_PARAMETER:INVALID", "pit_NameNr:PIT:INVALID", "Area:CLASS_PROPERTY:INVALID"
            });
            Parameter cadData = new FilteredElementCollector(m_host.Doc).OfCategory(BuiltInCategory.OST_Rooms).FirstElement().LookupParameter("pit_CAD_Data");
            // A shared parameter is written with its GUID, matching the parameter on the model's
            // room.
            Assert.Equal(cadData.GUID.ToString(), room.Elements("Parameter").Single(p => p.Attribute("name").Value == "pit_CAD_Data").Attribute("guid").Value);

            XElement level = CategoryNode(model, BuiltInCategory.OST_Levels).Elements("Element").Single();
            Assert.Equal("EG", level.Attribute("name").Value);
            Assert.Contains("pit_LevelGUID:ELEMENT_PARAMETER:INVALID", Params(level));
        }

        [Fact]
        public void DoorsAreWrittenOncePerSymbolWithFamilyAndSymbolBeneath()
        {
            // Together with the constructor's door there are now two T1 doors and one T2 door, yet
            // only one entry per type is expected.
            new FamilyInstance(m_host.Doc, m_t1, new XYZ(10, 0, 0), m_level, m_wall);
            new FamilyInstance(m_host.Doc, m_t2, new XYZ(15, 0, 0), m_level, m_wall);

            XElement[] doors = CategoryNode(GetCurrentDigitalModel(), BuiltInCategory.OST_Doors).Elements("Element").ToArray();

            Assert.Equal(new[] { "T1", "T2" }, doors.Select(d => d.Attribute("symbol").Value));
            Assert.All(doors, d => Assert.Equal("Tuer", d.Attribute("family").Value));
            // Each door entry nests its family, and the family nests the door type.
            XElement family = doors[0].Elements("Element").Single();
            Assert.Equal(typeof(Family).FullName, family.Attribute("type").Value);
            Assert.Equal("T1", family.Elements("Element").Single().Attribute("name").Value);
            Assert.Contains("Category:FAMILYINSTANCE_PARAMETER:ELEM_CATEGORY_PARAM_MT", Params(doors[0]));
        }

        [Fact]
        public void ElementIdParametersReferringToCategoriesWithElementsGiveAnElementOfThem()
        {
            // The ElementId parameter holds the id of the Doors category itself, not the id of an
            // element.
            m_wall.AddParameter("Bauteil", StorageType.ElementId, m_host.Doc.Settings.Categories.get_Item(BuiltInCategory.OST_Doors).Id);

            List<ElementConstraint> constraints = BIMModel.getElementConstraints(m_wall);

            // A category id is resolved to an element of that category: the Bauteil constraint
            // gives a door, and the wall's own Category parameter gives an element of the Walls
            // category.
            Assert.Equal((long)BuiltInCategory.OST_Doors, ((Element)constraints.Single(c => c.Name == "Bauteil").Object).Category.Id.Value);
            Assert.Equal((long)BuiltInCategory.OST_Walls, ((Element)constraints.Single(c => c.Name == "Category").Object).Category.Id.Value);
        }
    }
}
