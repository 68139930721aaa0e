/*
 * Runs the Revit visualisation commands. Each command shows a dialog, reads the user's choices
 * from its properties after it closes, and then builds an area plan with room border lines and an
 * area schedule, selects or isolates matching elements in the active view, or colours elements by
 * a parameter value. The colouring path runs in a fixed order. PrepareElementsForAvfVisualization
 * gathers distinct values, colour entries and one solid per element. CreateAvfVisualizationStyle
 * turns the entries into a gradient display style on the view. PaintAvfColoredSolids puts each
 * solid's faces into the view's spatial field manager, each carrying its value. Colours come from
 * UnitConversions.AcadColorIndexDict, keyed by integer index, and none of these methods opens a
 * transaction around the model changes it makes.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI.Selection;

using BIMCollectors = PlatformUtilsMgd.BIMCollectors;
using Autodesk.Revit.DB.Analysis;

namespace PlatformUtilsMgd
{
    /// <summary>
    /// Holds only static methods and keeps no state of its own; the colour entries and solids pass
    /// between methods as out parameters and arguments.
    /// </summary>
    public class BIMVisualization
    {
        /// <summary>
        /// Returns true on success, when the user asks for a new area scheme instead (only
        /// createNewAreaScheme is then set), and when the scheme, level or parameter name is
        /// missing (both views stay null); false only when an exception is caught.
        /// </summary>
        public static bool CreateAreaPlan(UIApplication uiApp, out ViewPlan areaPlan, out ViewSchedule areaSchedule, out bool createNewAreaScheme)
        { 
            // The outputs are set first so that the early return and the catch path both leave
            // them defined.
            areaPlan = null;
            areaSchedule = null;
            createNewAreaScheme = false;

            try
            {
                Document rvtDoc = uiApp.ActiveUIDocument.Document;
                Autodesk.Revit.ApplicationServices.Application rvtApp = rvtDoc.Application;
                View activeView = rvtDoc.ActiveView;

                // The dialog is modal, so the values below are read only after the user closes it.
                CreateAreaPlan createAreaPlanDlg = new CreateAreaPlan(uiApp);
                createAreaPlanDlg.ShowDialog();

                // The caller gets the flag and handles creating the scheme; no plan or schedule is
                // built in this case.
                if (createAreaPlanDlg.CreateNewAreaScheme)
                {
                    createNewAreaScheme = true;
                    return true;
                }

                long areaschemaId = createAreaPlanDlg.AreaschemaId;
                long levelId = createAreaPlanDlg.LevelId;
                string areaschemaName = createAreaPlanDlg.AreaschemaName;
                string levelName = createAreaPlanDlg.LevelName;
                string parameterId = createAreaPlanDlg.ParameterId;
                string parameterName = createAreaPlanDlg.ParameterName;
                string parameterSearch = createAreaPlanDlg.ParameterSearch;
                bool isolateElements = createAreaPlanDlg.IsolateElements;
                BIMCollectors.ParameterFilterRuleType ruleType = createAreaPlanDlg.RuleType;

                // The as casts yield null when the id names an element of another type or none at
                // all, and the check below then skips all work.
                AreaScheme areaScheme = rvtDoc.GetElement(new ElementId(areaschemaId)) as AreaScheme;
                Level level = rvtDoc.GetElement(new ElementId(levelId)) as Level;

                if (areaScheme != null && level != null && !parameterName.Equals(""))
                {
                    // Example: level "Level 1", scheme "Gross" and parameter "Department" give
                    // "Level 1 (Gross) - Department"; in isolate mode a search text "Sales"
                    // appends "=Sales".
                    String areaPlanName = levelName + " (" + areaschemaName + ") - " + parameterName;
                   
                    var roomslvl = BIMCollectors.getRoomsInLevel(rvtDoc, level.Id);
                    //duplicates entfernen
                    Dictionary<int, string> valueDict = new Dictionary<int, string>();
                    // After the increment, keys run 1, 2, 3 and so on; only the dictionary values
                    // are read later, as the list of values to outline.
                    int c = 0;

                    c++;
                    
                    // Without isolation, each distinct non-empty value found on the level's rooms
                    // becomes one group. Example: rooms valued A, B, A and "" give {1:A, 2:B}. The
                    // rule is forced to EQUALS so that each group matches exactly its own value.
                    if (!isolateElements)
                    {
                        foreach (Room room in roomslvl)
                        {
                            string valueString = BIMCollectors.getParameterValueString(room, parameterName);
                            if (valueString != null && !valueString.Equals("") && !valueDict.Values.Contains(valueString))
                            {
                                valueDict.Add(c, valueString);
                                c++;
                            }
                        }
                        ruleType = BIMCollectors.ParameterFilterRuleType.EQUALS;
                    }
                    else
                    {
                        // In isolate mode the single search text is used with the rule type chosen
                        // in the dialog.
                        valueDict.Add(c, parameterSearch);
                        areaPlanName = areaPlanName + "=" + parameterSearch;
                    }

                    // The new plan is created for the chosen scheme and level before any rooms are
                    // matched, so it exists even if a later step throws.
                    areaPlan = ViewPlan.CreateAreaPlan(rvtDoc, areaScheme.Id, level.Id);
                    areaPlan.Discipline = ViewDiscipline.Architectural;
                    areaPlan.Name = areaPlanName;

                    // These categories, two named and the rest given as raw numeric
                    // BuiltInCategory values, are hidden in the new plan.
                    List<ElementId> categoriesToHide = new List<ElementId>();
                   
                    categoriesToHide.Add(new ElementId(BuiltInCategory.OST_Topography));
                    categoriesToHide.Add(new ElementId((BuiltInCategory)(-2001342)));

                    categoriesToHide.Add(new ElementId((BuiltInCategory)(-2009526)));
                    categoriesToHide.Add(new ElementId((BuiltInCategory)(-2001341)));
                    categoriesToHide.Add(new ElementId(BuiltInCategory.OST_Planting));
                    categoriesToHide.Add(new ElementId((BuiltInCategory)(-2009528)));
                    
                    categoriesToHide.Add(new ElementId((BuiltInCategory)(-2005021)));
                    
                    areaPlan.HideCategoriesTemporary(categoriesToHide);
                    // Turns the temporary hide into the view's permanent category visibility, so
                    // the hidden categories stay hidden after temporary mode ends.
                    areaPlan.ConvertTemporaryHideIsolateToPermanent();
                    
                    foreach (string valueString in valueDict.Values)
                    {
                        // The level's first room serves as the template element for
                        // FilterElements; First() throws when the level has no rooms, which ends
                        // in the catch.
                        List<Room> roomsWithValue = BIMCollectors.FilterElements(roomslvl.First(), parameterName, valueString, ruleType, false).Cast<Room>().ToList();
                        // Keeps only matches on the chosen level; the null-conditional access
                        // drops rooms that have no level.
                        roomsWithValue = roomsWithValue.Where(r => object.Equals(r?.Level?.Id, level.Id)).ToList();

                        // Isolate mode draws border lines around each matching room, while the
                        // grouping path outlines the rooms of one value together.
                        if (isolateElements)
                        {
                            BIMCollectors.CreateRoomBorderLines(roomsWithValue, areaPlan, parameterName, valueString);
                        }
                        else
                        { 
                            //create room groups
                        
                            BIMCollectors.CreateRoomgroupBorderLines(rvtDoc, roomsWithValue, areaPlan, parameterName, valueString);
                        }
                    }
                    
                    // check if area schedule is available
                    var areaScheduleList = BIMCollectors.getElementsByType(rvtDoc, typeof(ViewSchedule)).Cast<ViewSchedule>().ToList();
                    // check elements by scheme id
                    areaScheduleList = areaScheduleList.Where(a => a.Definition.AreaSchemeId.Equals(areaScheme.Id)).ToList();
                    // Reuses the first existing schedule that belongs to the same area scheme;
                    // only when none exists is a new one created.
                    if(areaScheduleList.Count()  > 0)
                    {
                        areaSchedule = areaScheduleList[0];
                    }
                    else
                    {
                        areaSchedule = ViewSchedule.CreateSchedule(rvtDoc, new ElementId(BuiltInCategory.OST_Areas), areaScheme.Id);
                        // Every parameter the Areas category offers for schedules is added as an
                        // instance field, in the order Revit returns them.
                        List<ElementId> parameterIdElements = TableView.GetAvailableParameters(rvtDoc, new ElementId(BuiltInCategory.OST_Areas)).ToList();
                        foreach (ElementId paramterId in parameterIdElements)
                        {
                            areaSchedule.Definition.AddField(ScheduleFieldType.Instance, paramterId);
                        }
                    }
                    
                }
                // Also reached when the guard above skipped all work, so true does not by itself
                // mean a plan was made.
                return true;
            }
            catch (Exception e)
            {
                // Any Revit or dialog exception is reported only as false; outputs made before the
                // failure are kept.
                return false;
            }
            
        }

        /// <summary>
        /// Shows the filter dialog and passes its category, parameter, search text and flags on to
        /// CreateViewFilter. Returns true unless an exception is caught, which also covers
        /// exceptions from CreateViewFilter, since that method has no catch of its own.
        /// </summary>
        public static bool FilterCurrentView(UIApplication uiApp)
        {
            try
            {
                Document rvtDoc = uiApp.ActiveUIDocument.Document;
                Autodesk.Revit.ApplicationServices.Application rvtApp = rvtDoc.Application;
                View activeView = rvtDoc.ActiveView;

                FilterElements filterElementsForm = new FilterElements(uiApp);
                filterElementsForm.ShowDialog();

                long categoryId = filterElementsForm.CategoryId;
                string categoryName = filterElementsForm.CategoryName;
                string parameterId = filterElementsForm.ParameterId;
                string parameterName = filterElementsForm.ParameterName;
                string parameterSearch = filterElementsForm.ParameterSearch;
                bool isolateElements = filterElementsForm.IsolateElements;
                bool advancedSettings = filterElementsForm.AdvancedSettings;

                BIMCollectors.ParameterFilterRuleType ruleType = filterElementsForm.RuleType;

                List<ElementId> categoryIDs = new List<ElementId>();
                // Only the single chosen category goes in the list; CreateViewFilter reads only
                // its first entry.
                categoryIDs.Add(new ElementId(categoryId));

                CreateViewFilter(uiApp, categoryIDs, parameterName, parameterSearch, ruleType, isolateElements, advancedSettings);

                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        
        /// <summary>
        /// Colours the chosen category's visible elements by a parameter value. With UseAVF set it
        /// runs the analysis display chain; otherwise it gives each solid a material named after
        /// its value. Returns true only when every step of the chosen branch succeeds, and false
        /// otherwise.
        /// </summary>
        public static bool InkCurrentModel(UIApplication uiApp)
        {
            try
            {
                Document rvtDoc = uiApp.ActiveUIDocument.Document;
                Autodesk.Revit.ApplicationServices.Application rvtApp = rvtDoc.Application;
                View activeView = rvtDoc.ActiveView;

                //
                //  1. Prüfen, ob die Gemeinsamen Parameter von Platform zur Verfügung stehen
                //  

                if (SharedParameter.SharedParameterFileIsSet(uiApp))
                {
                    Autodesk.Revit.ApplicationServices.Application app = uiApp.Application;
                    DefinitionFile sharedParameterFile = app.OpenSharedParameterFile();

                    //
                    //  2. Dialog öffnen
                    //
                    InkAreaDialog inkAreaForm = new InkAreaDialog(uiApp);
                    inkAreaForm.ShowDialog();

                    //
                    //  3. Elemente filtern
                    //
                    var parameterName = inkAreaForm.ParameterName;
                    var parameterId = inkAreaForm.ParameterId;
                    var parameterLabel = inkAreaForm.ParameterLabel;
                    var categoryName = inkAreaForm.CategoryName;
                    // The dialog supplies the category as a raw integer id.
                    var categoryId = new ElementId(inkAreaForm.CategoryId);

                    List<Element> elementsFiltered = null;
                    // Elements are collected only for a valid category id.
                    if (categoryId != ElementId.InvalidElementId)
                    {
                        elementsFiltered = BIMCollectors.getElementsByCategoryId(rvtDoc, categoryId);
                    }

                    if (elementsFiltered.Count > 0)
                    {
                        //
                        //  4. Elemente für Visualisierung vorbereiten (bei Rückgabe false -> Error)
                        //

                        Dictionary<string, AnalysisDisplayColorEntry> colorEntryDict = new Dictionary<string, AnalysisDisplayColorEntry>();
                        List<SolidAndColoredValue> coloredSolids = new List<SolidAndColoredValue>();

                        // Fills the colour entries and solids; false means no value had a known
                        // colour or no element yielded a solid.
                        if (PrepareElementsForAvfVisualization(rvtDoc, elementsFiltered, parameterName, parameterLabel, out colorEntryDict, out coloredSolids))
                        {
                            // The dialog decides between showing colours through the analysis
                            // framework and colouring materials.
                            if (inkAreaForm.UseAVF)
                            {
                                //
                                //  5. Analytical-Display-Style erstellen (bei Falsch -> Error) 
                                //

                                ElementId analysisDisplayStyleId = ElementId.InvalidElementId;
                                // The style name depends on the view and the parameter, so running
                                // again on the same view reuses and updates the same style.
                                if (CreateAvfVisualizationStyle(rvtDoc, activeView, colorEntryDict, parameterName, out analysisDisplayStyleId))
                                {
                                    //
                                    //  6. Solids einfärben
                                    //

                                    if (PaintAvfColoredSolids(rvtDoc, coloredSolids, parameterName, analysisDisplayStyleId))
                                    {
                                        return true;
                                    }
                                }
                            }
                            else
                            {
                                foreach (var coloredSolid in coloredSolids)
                                {
                                    FaceArray faceArray = coloredSolid.Solid.Faces;
                                    Transform trf = Transform.Identity;

                                    Material material = null;
                                    string matName = coloredSolid.ColoredParameterName + "_" + coloredSolid.ColoredValue;
                                    // The materials are collected again for every solid, so a
                                    // material duplicated for an earlier solid is found by name
                                    // instead of being duplicated again.
                                    var matCollector = new FilteredElementCollector(rvtDoc).OfClass(typeof(Material)).Cast<Material>().ToList();
                                    Dictionary<string, Material> matDict = new Dictionary<string, Material>();
                                    foreach (Material mat in matCollector)
                                    {
                                        // When two materials share a name, the first one collected
                                        // is kept.
                                        if (!matDict.ContainsKey(mat.Name))
                                        {
                                            matDict.Add(mat.Name, mat);
                                        }
                                    }
                                    if (!matDict.ContainsKey(matName))
                                    {
                                        // The new material is a duplicate of the first material in
                                        // the document; with no materials at all the indexer
                                        // throws and the catch returns false.
                                        matDict.Add(matName, matCollector[0].Duplicate(matName));
                                    }
                                    material = matDict[matName];
                                    // The colour is the entry colour from preparation, and the
                                    // transparency is the fixed 50 set there.
                                    material.Color = coloredSolid.Color;
                                    material.Transparency = coloredSolid.Transparency;

                                    foreach (Face face in faceArray)
                                    {
                                    }
                                }

                                // Redraws the view so the changed material colours show at once.
                                uiApp.ActiveUIDocument.RefreshActiveView();
                                return true;
                            }
                        }
                    }
                 }
                 // Reached when no shared parameter file is set, no elements were found, or a step
                 // of the colouring chain returned false.
                 return false;
            }
            catch (Exception e)
            {
                return false;
            }
        }


        /// <summary>
        /// Colours elements from external data: colorData maps element ids to colour indices, and
        /// legendData maps legend texts to colour indices. Entries whose index is missing from the
        /// colour table are removed from the caller's colorData dictionary itself. Index and legend
        /// text are written to two shared parameters and then run through the analysis display
        /// chain.
        /// </summary>
        public static bool InkCurrentModelFromFm(UIApplication uiApp, string paramName, Dictionary<ElementId, int> colorData, Dictionary<string, int> legendData = null)
        {
            try
            {
                // Unknown ids are gathered first and removed afterwards, because removing entries
                // while enumerating a dictionary throws.
                List<ElementId> unknownColors = new List<ElementId>();

                foreach(KeyValuePair<ElementId, int> kvp in colorData)
                {
                    if (!UnitConversions.AcadColorIndexDict.ContainsKey(kvp.Value))
                    {
                        unknownColors.Add(kvp.Key);
                    }
                }

                foreach (ElementId fkey in unknownColors)
                {
                    colorData.Remove(fkey);
                }


                // Example: "status" becomes "pit_status", which leads to the parameters
                // "pit_status_color" and "pit_status_label"; a name that already has the prefix is
                // kept.
                if (!paramName.StartsWith("pit_"))
                {
                    paramName = "pit_" + paramName;
                }


                Document rvtDoc = uiApp.ActiveUIDocument.Document;
                Autodesk.Revit.ApplicationServices.Application rvtApp = rvtDoc.Application;
                View activeView = rvtDoc.ActiveView;
                View3D activeView3d = activeView as View3D;

                //
                //  1. Prüfen, ob die Gemeinsamen Parameter von Platform zur Verfügung stehen
                //  

                if (SharedParameter.SharedParameterFileIsSet(uiApp))
                {
                    Autodesk.Revit.ApplicationServices.Application app = uiApp.Application;
                    DefinitionFile sharedParameterFile = app.OpenSharedParameterFile();


                    var langParam = paramName + "_color";
                    var kurzParam = paramName + "_label";


                    FilteredElementCollector viewElements;
                    // In a 3D view all model instances qualify; in other views only elements that
                    // the view collector returns for the active view.
                    if (activeView3d != null)
                    {
                        viewElements = new FilteredElementCollector(rvtDoc).WhereElementIsNotElementType();
                    }
                    else
                    {
                        viewElements = new FilteredElementCollector(rvtDoc, activeView.Id).WhereElementIsNotElementType();
                    }


                    FilteredElementCollector fkeyElements = new FilteredElementCollector(rvtDoc, colorData.Keys).WhereElementIsNotElementType();


                    // Only elements present both in the view and in colorData remain;
                    // ElementIdComparer matches them by id, so the lookup below always finds its
                    // key.
                    List<Element> elementsSafe = viewElements.Intersect(fkeyElements, new ElementIdComparer()).ToList();

                    foreach (Element e in elementsSafe)
                    {
                        int color = colorData[e.Id];
                        // Stores the colour index as an integer in the "_color" parameter, so the
                        // values read back during preparation are numbers and are used directly as
                        // colour indices.
                        SharedParameter.SetSharedParameter(uiApp,e, "pit", langParam, color, SpecTypeId.Int.Integer, false, true);
                        string legendTextForTooltip = string.Empty;
                        if (legendData != null)
                        {
                            // Joins every legend text with the same colour index. Example:
                            // {"Open":1, "Closed":1, "Done":3} with colour 1 gives "Open, Closed".
                            // An element whose colour has no legend entry gets an empty label.
                            foreach(KeyValuePair<string, int> kvp in legendData.Where(kv => kv.Value == color))
                            {
                                if (!string.IsNullOrEmpty(legendTextForTooltip))
                                {
                                    legendTextForTooltip += ", ";
                                }
                                legendTextForTooltip += kvp.Key;
                            }
                        }
                        SharedParameter.SetSharedParameter(uiApp,e, "pit", kurzParam, legendTextForTooltip, SpecTypeId.String.Text, false, true);
                    }

                    if (elementsSafe.Count > 0)
                    {
                        //
                        //  4. Elemente für Visualisierung vorbereiten (bei Rückgabe false -> Error)
                        //

                        Dictionary<string, AnalysisDisplayColorEntry> colorEntryDict = new Dictionary<string, AnalysisDisplayColorEntry>();
                        List<SolidAndColoredValue> coloredSolids = new List<SolidAndColoredValue>();

                        // The "_color" parameter supplies the values and the "_label" parameter
                        // the legend labels.
                        if (PrepareElementsForAvfVisualization(rvtDoc, elementsSafe, langParam, kurzParam, out colorEntryDict, out coloredSolids))
                        {
            
                                //
                                //  5. Analytical-Display-Style erstellen (bei Falsch -> Error) 
                                //

                                ElementId analysisDisplayStyleId = ElementId.InvalidElementId;
                                if (CreateAvfVisualizationStyle(rvtDoc, activeView, colorEntryDict, langParam, out analysisDisplayStyleId))
                                {
                                    //
                                    //  6. Solids einfärben
                                    //

                                    if (PaintAvfColoredSolids(rvtDoc, coloredSolids, langParam, analysisDisplayStyleId))
                                    {
                                        return true;
                                    }
                                }
                        }
                    }
                }
                // Reached when no shared parameter file is set, no elements remain, or a chain
                // step fails.
                return false;
            }
            catch (Exception e)
            {
                return false;
            }
        }


        
        /// <summary>
        /// Builds the colour entries (value string to colour and position) and one solid per
        /// colourable element. Returns false when there is no entry or no solid, and also when an
        /// exception inside the try is caught. The visibility and level filtering runs before the
        /// try, so exceptions there reach the caller.
        /// </summary>
        public static bool PrepareElementsForAvfVisualization(Document rvtDoc, List<Element> elements, string parameterName, string parameterLabel, out Dictionary<string, AnalysisDisplayColorEntry> colorEntries, out List<SolidAndColoredValue> coloredSolids)
        {
            colorEntries = new Dictionary<string, AnalysisDisplayColorEntry>();
            coloredSolids = new List<SolidAndColoredValue>();

            ElementId levelId = ElementId.InvalidElementId;

            // Drops elements hidden in the active view.
            elements = elements.Where(e => !e.IsHidden(rvtDoc.ActiveView)).ToList();

            // Views tied to a level, such as plans, also limit the elements to that level; views
            // with no GenLevel keep all visible elements.
            if (rvtDoc.ActiveView.GenLevel != null)
            {
                levelId = rvtDoc.ActiveView.GenLevel.Id;
                elements = elements.Where(e => e.LevelId.Equals(levelId)).ToList();
            }

            try
            {
                List<string> parameterValueList = new List<string>();

                Dictionary<string, string> parameterValueDict = new Dictionary<string, string>();

                foreach (Element e in elements)
                {
                    string valueString = BIMCollectors.getParameterValueString(e, parameterName);
                    string valueLabel = BIMCollectors.getParameterValueString(e, parameterLabel);

                    // A value counts only when its label can also be read; a value seen again
                    // keeps the label of its first element.
                    if (valueString != null && valueLabel != null && !valueString.Equals("") && !parameterValueDict.ContainsKey(valueString))
                    {
                        parameterValueList.Add(valueString);
                        parameterValueDict.Add(valueString, valueLabel);


                        // Collection stops at 100 distinct values; the elements still loop later,
                        // and an element whose value was cut off gets no solid.
                        if (parameterValueDict.Count() == 100)
                        {
                           System.Windows.Forms.MessageBox.Show("Es können maximal 100 verschiedene Eigenschaftswerte per AVF visualisiert werden.");
                            break;
                        }
                    }
                }


                var parseValues = false;

                // The running position of each distinct value starting at 1, used as the entry's
                // numeric value; it advances even when no colour is found for the value.
                int colorIndex = 1;

                foreach (string key in parameterValueDict.Keys)
                {
                    int rvtColorIndex = 0;
                    string parameterValueString = key;
                    // A numeric value is itself the colour index. Example: "30" looks up index 30,
                    // yet the entry's value is still its position, such as 1 for the first
                    // distinct value.
                    if (int.TryParse(parameterValueString, out rvtColorIndex))
                    {
                        parseValues = true;
                    }
                    else
                    {
                        parseValues = false;
                        // A non-numeric value takes its position minus one as the index, so the
                        // first gets 0 and the second 1. The texts a, b, c and d, ignoring case
                        // and spaces, take the fixed indices 80, 50, 30 and 10 instead.
                        rvtColorIndex = colorIndex - 1;

                        if (parameterValueString.Trim().ToLower().Equals("a"))
                        {
                            rvtColorIndex = 80;
                        }
                        if (parameterValueString.Trim().ToLower().Equals("b"))
                        {
                            rvtColorIndex = 50;
                        }
                        if (parameterValueString.Trim().ToLower().Equals("c"))
                        {
                            rvtColorIndex = 30;
                        }
                        if (parameterValueString.Trim().ToLower().Equals("d"))
                        {
                            rvtColorIndex = 10;
                        }
                    }
                    // An index missing from the table gives no entry, so elements with that value
                    // get no solid later.
                    if (UnitConversions.AcadColorIndexDict.ContainsKey(rvtColorIndex))
                    {
                        UnitConversions.RGB rgb = UnitConversions.AcadColorIndexDict[rvtColorIndex];
                        AnalysisDisplayColorEntry analysisDisplayColorEntry = null;

                        //SetIntermediateColors does not accept duplicate color values. If needed, modify specified entries with a slightly different color value, but make no changes the MinColor, MaxColor, or specified threshold values.

                        if (colorEntries.Count > 0)
                        {
                            // Looks for an earlier entry that already holds this table colour.
                            var colorEntriesSameColor = colorEntries.Values.Where(v => v.Color.Equals(rgb.rvtColor)).ToList();
                            if (colorEntriesSameColor != null && colorEntriesSameColor.Count > 0)
                            {
                                analysisDisplayColorEntry = colorEntriesSameColor.First();
                            }
                        }

                        if (analysisDisplayColorEntry == null)
                        {
                            analysisDisplayColorEntry = new AnalysisDisplayColorEntry(rgb.rvtColor, colorIndex);
                        }
                        else
                        {
                            // Moves the strongest channel by one: down when it is 255, otherwise
                            // up. Example: (255,0,0) becomes (254,0,0) and (0,128,64) becomes
                            // (0,129,64); on ties red is checked first, then green.
                            Color modColor = analysisDisplayColorEntry.Color;
                            List<byte> colors = new List<byte>() { modColor.Red, modColor.Green, modColor.Blue };
                            byte maxColor = colors.Max();
                            
                            if (modColor.Red == maxColor)
                            {
                                if (modColor.Red == 255)
                                {
                                    modColor.Red = (byte)(modColor.Red - 1);
                                }
                                else
                                {
                                    modColor.Red = (byte)(modColor.Red + 1);
                                }
                            }
                            else if (modColor.Green == maxColor)
                            {
                                if (modColor.Green == 255)
                                {
                                    modColor.Green = (byte)(modColor.Green - 1);
                                }
                                else
                                {
                                    modColor.Green = (byte)(modColor.Green + 1);
                                }
                            }
                            else if (modColor.Blue == maxColor)
                            {
                                if (modColor.Blue == 255)
                                {
                                    modColor.Blue = (byte)(modColor.Blue - 1);
                                }
                                else
                                {
                                    modColor.Blue = (byte)(modColor.Blue + 1);
                                }
                            }

                            analysisDisplayColorEntry = new AnalysisDisplayColorEntry(modColor, colorIndex);
                        }


                        // Keys come from a dictionary and are already distinct, so each value is
                        // added once.
                        if (!colorEntries.ContainsKey(key))
                        {
                            colorEntries.Add(key, analysisDisplayColorEntry);
                        }

                    }



                    colorIndex++;
                }




                if (colorEntries.Count > 0)
                {
                    // Sorts by position value and rebuilds the dictionary in that order, which
                    // CreateAvfVisualizationStyle reads as minimum, intermediate and maximum
                    // colours.
                    var colorEntriesOrdered = colorEntries.OrderBy(entry => entry.Value.Value);

                    colorEntries = new Dictionary<string, AnalysisDisplayColorEntry>();
                    foreach (KeyValuePair<string, AnalysisDisplayColorEntry> keyValuePair in colorEntriesOrdered)
                    {
                        colorEntries.Add(keyValuePair.Key, keyValuePair.Value);
                    }


                    // This second pass covers all filtered elements, including those after the
                    // point where value collection stopped.
                    foreach (Element e in elements)
                    {
                        string valueString = BIMCollectors.getParameterValueString(e, parameterName);
                        string valueLabel = BIMCollectors.getParameterValueString(e, parameterLabel);
                        // Unlike the first pass, whitespace-only values count as empty here
                        // because of the Trim.
                        if (valueString != null && valueLabel != null && !valueString.Trim().Equals(""))
                        {
                            Solid solid = null;

                            Room room = e as Room;
                            if (room != null)
                            {
                                // Rooms take their solid from the spatial geometry calculator; a
                                // room whose geometry cannot be calculated gets no solid.
                                if (SpatialElementGeometryCalculator.IsRoomOrSpace(room) && 
                                    SpatialElementGeometryCalculator.CanCalculateGeometry(room))
                                {
                                    SpatialElementGeometryCalculator calculator = 
                                        new SpatialElementGeometryCalculator(rvtDoc);
                                    SpatialElementGeometryResults spaceResults = 
                                        calculator.CalculateSpatialElementGeometry(room);
                                    // Retrieve the analytical solid of the space/room
                                    solid = spaceResults.GetGeometry();
                                }
                            }
                            else
                            {
                                // Other elements get a box solid built from their bounding box in
                                // the active view; elements without a box there are skipped.
                                BoundingBoxXYZ bounds = e.get_BoundingBox(rvtDoc.ActiveView);
                                if (bounds != null)
                                {
                                    double x = bounds.Max.X - bounds.Min.X;
                                    double y = bounds.Max.Y - bounds.Min.Y;
                                    double z = bounds.Max.Z - bounds.Min.Z;
                                    // Each size is raised to Revit's minimum thickness so that
                                    // flat elements still extrude. Example: a box with z = 0 uses
                                    // MinimumThickness as its height.
                                    double validMinSize = Autodesk.Revit.ApplicationServices.Application.MinimumThickness;

                                    // if bounds is out of Revit minimum size, then use its minimum size
                                    if (x < validMinSize)
                                        x = validMinSize;
                                    if (y < validMinSize)
                                        y = validMinSize;
                                    if (z < validMinSize)
                                        z = validMinSize;

                                    // get from the bounds the three line of bounds intersection point
                                    // bound min and pt1, pt1 and pt2, pt2 and pt3 make three lines exactly as same as bb.min --> bb.max
                                    List<CurveLoop> curveLoopList = new List<CurveLoop>();
                                    // The rectangle is built from bounds.Min using the x and y
                                    // sizes; only the extrusion direction takes the box
                                    // transform's Z axis.
                                    CurveLoop curveLoop = new CurveLoop();
                                    XYZ boundMin = bounds.Min;
                                    XYZ pt1 = new XYZ(boundMin.X + x, boundMin.Y, boundMin.Z);
                                    XYZ pt2 = new XYZ(boundMin.X + x, boundMin.Y + y, boundMin.Z);
                                    XYZ pt3 = new XYZ(boundMin.X, boundMin.Y + y, boundMin.Z);
                                    Line edge0 = Line.CreateBound(boundMin, pt1);
                                    Line edge1 = Line.CreateBound(pt1, pt2);
                                    Line edge2 = Line.CreateBound(pt2, pt3);
                                    Line edge3 = Line.CreateBound(pt3, boundMin);
                                    curveLoop.Append(edge0);
                                    curveLoop.Append(edge1);
                                    curveLoop.Append(edge2);
                                    curveLoop.Append(edge3);

                                    // the closed curveloop is outline of the extruded solid
                                    curveLoopList.Add(curveLoop);

                                    // get the extruded direction, which is normal of the curve loop 
                                    XYZ extrudedDirection = bounds.Transform.BasisZ;

                                    // get extruded height, which is z direction of bounds height
                                    double extrudedHeight = z;

                                    // Extrudes the rectangle by the box height, so the solid spans
                                    // the element's box.
                                    solid = GeometryCreationUtilities.CreateExtrusionGeometry(curveLoopList, extrudedDirection, extrudedHeight);
                                }
                            }


                            // A value whose colour index was unknown, or that fell past the 100
                            // limit, has no colour entry and is left uncoloured.
                            if (null != solid && colorEntries.ContainsKey(valueString))
                            {
                                // ColoredValue is the position value from the entry, not the
                                // parameter value, and it is what the analysis display later
                                // shows.
                                SolidAndColoredValue scv = new SolidAndColoredValue();
                                scv.ColoredValue = colorEntries[valueString].Value;
                                scv.Color = colorEntries[valueString].Color;
                                scv.ColoredValueLabel = valueLabel;
                                scv.Solid = solid;
                                // Fixed at 50; the material branch applies it, while the analysis
                                // path does not read it.
                                scv.Transparency = 50;
                                scv.ColoredParameterName = parameterName;
                                coloredSolids.Add(scv);
                            }
                        }
                    }
                }

                // A false result stops both caller chains before a style or field is made.
                if (colorEntries.Count == 0 || coloredSolids.Count == 0)
                {
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                // Exceptions during collection or geometry creation lose the partial results and
                // return false.
                return false;
            }
        }

        /// <summary>
        /// Builds a gradient analysis display style from the colour entries, in their dictionary
        /// order, and assigns it to the given view; an existing style with the same name is updated
        /// instead. Returns false only when an exception is caught, for example an empty entry
        /// dictionary, which makes the index at [0] throw.
        /// </summary>
        public static bool CreateAvfVisualizationStyle(Document doc, View view, Dictionary<string, AnalysisDisplayColorEntry> colorEntryDict, string parameterName,out ElementId analysisDisplayStyleId)
        {
            analysisDisplayStyleId = ElementId.InvalidElementId;
            try
            {
                var colorCollector = colorEntryDict.Values.ToList();



                AnalysisDisplayColoredSurfaceSettings colSettings = new AnalysisDisplayColoredSurfaceSettings();
                colSettings.ShowGridLines = false;
                // Contour lines are shown and grid lines are hidden on the coloured faces.
                colSettings.ShowContourLines = true;

                AnalysisDisplayColorSettings colorSettings = new AnalysisDisplayColorSettings();
                colorSettings.ColorSettingsType = AnalysisDisplayStyleColorSettingsType.GradientColor;
                if (colorSettings.ColorSettingsType.Equals(AnalysisDisplayStyleColorSettingsType.GradientColor))
                {
                    // The first entry gives the minimum colour, the last the maximum colour, and
                    // those between become intermediate colours. Example: with 5 entries,
                    // GetRange(1, 3) passes entries 2 to 4; with 1 or 2 entries there are none.
                    colorSettings.MinColor = colorCollector[0].Color;
                    colorSettings.MaxColor = colorCollector[colorCollector.Count - 1].Color;
                    if (colorCollector.Count > 2)
                    {
                        colorSettings.SetIntermediateColors(colorCollector.GetRange(1, colorCollector.Count - 2));
                    }
                }
                else if (colorSettings.ColorSettingsType.Equals(AnalysisDisplayStyleColorSettingsType.SolidColorRanges))
                {
                    List<AnalysisDisplayColorEntry> colorRangeSettings = new List<AnalysisDisplayColorEntry>();

                    colorRangeSettings.Add(new AnalysisDisplayColorEntry(new Color(255, 255, 255), 0.001d)); //MinColor Entry

                    double maxValue = 0;

                    for (int i = 0; i < colorCollector.Count; i++)
                    {
                        AnalysisDisplayColorEntry analysisDisplayColorEntry = colorCollector[i];
                        AnalysisDisplayColorEntry newEntry = new AnalysisDisplayColorEntry(new Color(analysisDisplayColorEntry.Color.Red, analysisDisplayColorEntry.Color.Green, analysisDisplayColorEntry.Color.Blue), analysisDisplayColorEntry.Value + 0.001);
                        colorRangeSettings.Add(newEntry); // Color Entries
                         if(maxValue < analysisDisplayColorEntry.Value)
                        {
                            maxValue = analysisDisplayColorEntry.Value;
                        }
                    }

                    colorRangeSettings.Add(new AnalysisDisplayColorEntry(new Color(255, 255, 255), maxValue + 1 + 0.001)); //MaxColor Entry

                    colorSettings.MaxColor = colorRangeSettings[colorRangeSettings.Count - 1].Color;
                    colorSettings.SetIntermediateColors(colorRangeSettings.GetRange(0, colorRangeSettings.Count - 2));
                }

                AnalysisDisplayDiagramSettings diagramSettings = new AnalysisDisplayDiagramSettings();
                diagramSettings.FenceType = default(AnalysisDisplayStyleDiagramFenceType);
                diagramSettings.Transparency = 50;


                AnalysisDisplayLegendSettings legendSettings = new AnalysisDisplayLegendSettings();
                legendSettings.ShowLegend = true;
                // Rounding to 1 makes the legend show whole numbers, matching the integer position
                // values.
                legendSettings.Rounding = 1d;




                // Built the same way as the result schema name in PaintAvfColoredSolids.
                string analysisDisplayStyleName = "solroFen AV: " + view.Name + " " + parameterName;

                AnalysisDisplayStyle avfDisplayStyle = null;

                

                // FindByName returns InvalidElementId when no style has this name, which leads to
                // creating a new one.
                analysisDisplayStyleId = AnalysisDisplayStyle.FindByName(doc, analysisDisplayStyleName);
                if (analysisDisplayStyleId.Equals(ElementId.InvalidElementId))
                {
                    avfDisplayStyle = AnalysisDisplayStyle.CreateAnalysisDisplayStyle(
                      doc, analysisDisplayStyleName, colSettings, colorSettings, legendSettings);

                    analysisDisplayStyleId = avfDisplayStyle.Id;
                }
                else
                {
                    avfDisplayStyle = doc.GetElement(analysisDisplayStyleId) as AnalysisDisplayStyle;
                    // An existing style gets all three settings replaced, so the new colours win
                    // on a repeat run.
                    avfDisplayStyle.SetColoredSurfaceSettings(colSettings);
                    avfDisplayStyle.SetColorSettings(colorSettings);
                    avfDisplayStyle.SetLegendSettings(legendSettings);
                    analysisDisplayStyleId = avfDisplayStyle.Id;
                }
                
                // The view shows its analysis results with this style from now on.
                view.AnalysisDisplayStyleId = avfDisplayStyle.Id;
                

                if (avfDisplayStyle != null)
                {
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Shows each solid's faces in the active view through the spatial field manager under a
        /// named result schema that uses the given style. Existing primitives are cleared first, so
        /// only this run is shown. Returns true unless an exception is caught.
        /// </summary>
        public static bool PaintAvfColoredSolids(Document doc, List<SolidAndColoredValue> solids, string parameterName, ElementId analysisDisplayStyleId)
        {
            try
            {
                View view = doc.ActiveView;
                string spatialFieldName = "solroFen AV: " + view.Name + " " + parameterName;
                // Groups solids by value and label, keeping one per pair, to build the
                // description. Example: "1 = Open" and "2 = Closed", one per line.
                var gb  = solids.GroupBy(sacv => new { sacv.ColoredValue, sacv.ColoredValueLabel });
                var subSolid = gb.Select(sacv_groups => sacv_groups.FirstOrDefault());

                string newLine = System.Environment.NewLine;
                string description = "";
                foreach (SolidAndColoredValue coloredSolid in subSolid)
                {
                    // The cast drops any fraction; position values are whole numbers, so nothing
                    // is lost.
                    description = description + ((int)coloredSolid.ColoredValue).ToString() + " = " + coloredSolid.ColoredValueLabel + newLine;
                }


                Autodesk.Revit.ApplicationServices.Application app = doc.Application;
                SpatialFieldManager sfm = SpatialFieldManager.GetSpatialFieldManager(view);
                // If present, spatial field manager will contain all the previously stored data;
                // its primitives are cleared so that only this run's solids are shown.
                // Otherwise, a new manager will be created and initialized. 
                if (sfm == null)
                    sfm = SpatialFieldManager.CreateSpatialFieldManager(view, 1);
                else
                    sfm.Clear();

                //
                //  http://help.autodesk.com/view/RVT/2017/ENU/?guid=GUID-BC670A40-BFB9-442F-9224-3F2C04506EC0
                //

                // Look for an existing analysis result.
                AnalysisResultSchema result = null;
                // Holds the result index; it ends as either the matching schema's id or the index
                // returned by RegisterResult below.
                int idx = 0;
                foreach (int id in sfm.GetRegisteredResults())
                {
                    idx = id; // Store the last index we found.
                    if (sfm.GetResultSchema(id).Name.Equals(spatialFieldName))
                    {
                        result = sfm.GetResultSchema(id);
                        break;
                    }
                }
                
                if (result != null)
                {
                    // Update result settings if an existing schema found.
                    result.Description = description;
                    result.AnalysisDisplayStyleId = analysisDisplayStyleId;
                    // Writes the updated description and style back under the index of the
                    // matching schema.
                    sfm.SetResultSchema(idx, result);
                }
                else
                {
                    // Create new result schema if an existing schema not found.
                    result = new AnalysisResultSchema(spatialFieldName, description);
                    result.AnalysisDisplayStyleId = analysisDisplayStyleId;
                    idx = sfm.RegisterResult(result);
                }
                
                // Retrieve information about point measurements.
                foreach (SolidAndColoredValue coloredSolid in solids)
                {
                    FaceArray faceArray = coloredSolid.Solid.Faces;
                    Transform trf = Transform.Identity;

                    foreach (Face face in faceArray)
                    {
                        // Registering data for analysis.
                        int spatialId = sfm.AddSpatialFieldPrimitive(face, trf);
                        // Each face gets one sample point at the corner of its UV box carrying one
                        // value, so the whole face shows that value's colour.
                        IList<UV> uvPts = new List<UV>(1);
                        uvPts.Add(face.GetBoundingBox().Min);
                        FieldDomainPointsByUV pnts = new FieldDomainPointsByUV(uvPts);
                        List<double> doubleList = new List<double>(1);
                        doubleList.Add(coloredSolid.ColoredValue);
                        IList<ValueAtPoint> valList = new List<ValueAtPoint>(1);
                        valList.Add(new ValueAtPoint(doubleList));
                        FieldValues vals = new FieldValues(valList);
                        // The index ties the primitive's values to this run's result schema.
                        sfm.UpdateSpatialFieldPrimitive(spatialId, pnts, vals, idx);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }


        /// <summary>
        /// Makes one colour entry per colour table key, with the key as the entry's value, in the
        /// dictionary's enumeration order.
        /// </summary>
        public static List<AnalysisDisplayColorEntry> AcadAvfDisplayColorEntries()
        {
            List<AnalysisDisplayColorEntry> colorEntryDict = new List<AnalysisDisplayColorEntry>();

            foreach (int key in UnitConversions.AcadColorIndexDict.Keys)
            {
                UnitConversions.RGB rgb = UnitConversions.AcadColorIndexDict[key];
                AnalysisDisplayColorEntry analysisDisplayColorEntry = new AnalysisDisplayColorEntry(rgb.rvtColor, key);
                colorEntryDict.Add(analysisDisplayColorEntry);
            }
            return colorEntryDict;
        }




        /// <summary>
        /// Finds the elements of the first category that match the parameter rule, selects them,
        /// and isolates them when asked. The category's first instance serves as the template for
        /// FilterElements, and nothing is caught here. An empty category makes FirstElement return
        /// null, and the next line then throws.
        /// </summary>
        public static void CreateViewFilter(UIApplication uiApp, List<ElementId> categories, string parameterkey, string filtervalue, BIMCollectors.ParameterFilterRuleType ruleType, bool isolateElements, bool advancedSettings)
        {
            Document rvtDoc = uiApp.ActiveUIDocument.Document;
            View activeView = uiApp.ActiveUIDocument.ActiveView;

            FilteredElementCollector collector = new FilteredElementCollector ( rvtDoc );
            Element element = collector.OfCategoryId(categories[0]).WhereElementIsNotElementType().FirstElement();

            // Showing, selecting and isolating happen only for categories whose visibility the
            // active view can control.
            bool visibilityIsControllable = element.Category.get_AllowsVisibilityControl(activeView);
            bool isAreaSchedule = element.Category.Id.Equals(new ElementId(BuiltInCategory.OST_Rooms));
            
            // FilterElements receives the template element, parameter, value, rule and advanced
            // flag; only the ids of the results are kept.
            var elementIds = BIMCollectors.FilterElements(element, parameterkey, filtervalue, ruleType, advancedSettings).Select(element => element.Id);
            List<ElementId> elementIdList = elementIds.ToList();
            if (elementIdList != null && elementIdList.Count() > 0)
            {
                UIDocument activeUIDoc = uiApp.ActiveUIDocument;

                if (isAreaSchedule & isolateElements)
                {
                }

                if (visibilityIsControllable)
                {
                    // Brings the matched elements into view before the selection is replaced with
                    // them.
                    activeUIDoc.ShowElements(elementIdList);
                    activeUIDoc.Selection.GetElementIds().Clear();
                    activeUIDoc.Selection.SetElementIds(elementIdList);
                    if (isolateElements)
                    {
                        // The isolation is temporary, so the view's permanent settings stay
                        // unchanged.
                        activeView.IsolateElementsTemporary(elementIdList);
                    }
                }
                
                // Redraws so the selection and isolation show at once.
                activeUIDoc.RefreshActiveView();
            }
        }


        /// <summary>
        /// Sets the view's crop shape from room boundaries; the breaks mean only the first boundary
        /// loop of the first room is used. A null view does nothing.
        /// </summary>
        public static void CropAroundRooms(List<Room> rooms, View view)
        {
            if (view!=null)
            {              
                Autodesk.Revit.DB.CurveLoop curveLoop = new CurveLoop();

                foreach (Room room in rooms)
                {   
                    // Default boundary options are used; the result is null for rooms without a
                    // boundary.
                    IList<IList<BoundarySegment>> roomBoundarys = room.GetBoundarySegments(new SpatialElementBoundaryOptions());
                    if (roomBoundarys == null)
                    {
                        break;
                    }
                    foreach (IList<BoundarySegment> boundarys in roomBoundarys)
                    {
                        foreach (BoundarySegment boundary in boundarys)
                        {
                            // Boundary segments follow one another end to end, so appending them
                            // in order builds one closed loop.
                            curveLoop.Append(boundary.GetCurve());
                        }
                        break;
                    }
                    break;
                }

                ViewCropRegionShapeManager vcrsManager = view.GetCropRegionShapeManager();
                // The crop region takes the shape of the collected loop.
                vcrsManager.SetCropShape(curveLoop);
            }
        }
    }
}
