/*
 * Imports a semicolon-separated text file into Revit as a new schedule. ExecuteScheduleCreation
 * asks for the file, schedule type, category and phase, reads the header line and the data lines,
 * and hands them to CreateAndAddSchedules. That method parks them in static fields, which
 * CreateSchedules and the ShouldSkip filters then read. For a key schedule the data lines become
 * keys with their values; for a regular schedule of rooms each data line becomes a new unplaced
 * room. When a header is present, only fields named in it are added to the schedule.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace PlatformUtilsMgd
{
    public class ScheduleCreationUtility
    {
        /// <summary>
        /// Only VST_Schedule and VST_CreateKeySchedule get past ExecuteScheduleCreation. In
        /// CreateSchedules, VST_SheetList, VST_RevisionSchedule, VST_CreateNoteBlock and
        /// VST_CreateKeynoteLegend have no case of their own and produce a regular schedule.
        /// </summary>
        public enum ViewScheduleType : int
        {
            VST_ViewList = 0,
            VST_SheetList = 1,
            VST_Schedule = 2,
            VST_RevisionSchedule = 3,
            VST_CreateNoteBlock = 4,
            VST_CreateMaterialTakeoff = 5,
            VST_CreateKeySchedule = 6,
            VST_CreateKeynoteLegend = 7
        };

        /// <summary>
        /// Parameters that are never added as schedule fields, whatever the header says;
        /// ShouldSkip(ElementId) checks each field against this list.
        /// </summary>
        private static BuiltInParameter[] s_skipParameters = new BuiltInParameter[] { BuiltInParameter.ALL_MODEL_MARK };
        /// <summary>
        /// s_header and s_rows are static and shared by all instances. CreateAndAddSchedules only
        /// overwrites them with non-null arguments, so a call passing null reuses the arrays of the
        /// previous import. s_rows[0] is the header line itself, which is why every row loop starts
        /// at 1.
        /// </summary>
        private static string[] s_header = null;
        private static string[] s_rows = null;
        private static ViewScheduleType s_scheduleType = ViewScheduleType.VST_Schedule;
        /// <summary>
        /// Holds a phase element id; -1 matches no element, which makes room creation fall back to
        /// the last phase of the document.
        /// </summary>
        private static long i_phaseId = -1;

        /// <summary>
        /// Shows the import dialog, makes sure the header parameters exist, then builds the
        /// schedule; a file that was not read, and any exception, is reported as false.
        /// </summary>
        public static bool ExecuteScheduleCreation(Autodesk.Revit.UI.UIDocument uiDocument)
        {
            // The document changes made below need a transaction that the caller has already
            // started; without one Revit throws, and the catch turns that into false.
            try
            {
                ImportExportDialog dialog = new ImportExportDialog(uiDocument.Application);
                dialog.ShowDialog();
                Document doc = uiDocument.Document;
                string filename = dialog.Path;
                string[] header = null;
                string[] lines = null;
                // A cancelled dialog hands back no file name; with no file read nothing is built.
                if (File.Exists(filename))
                {
                    // Encoding.Default is the system's ANSI code page on .NET Framework; a file
                    // with a byte order mark is read in the encoding that the mark names.
                    lines = File.ReadAllLines(filename, Encoding.Default);
                    header = lines[0].Replace("\"", "").Split(';');
                    int start = 0;
                    // For a key schedule, column 0 holds the key names and every later column must
                    // already exist as a project parameter, because the keys' parameters are later
                    // looked up by those names.
                    if (dialog.ViewScheduleType.Equals(ScheduleCreationUtility.ViewScheduleType.VST_CreateKeySchedule))
                    {
                        start = 1;
                        bool showFailure = false;

                        string dialogText = "Bitte legen Sie folgende Projektparameter an, " + System.Environment.NewLine;
                        dialogText += "damit die Schlüsselliste importiert werden kann: " + System.Environment.NewLine;
                        for (int i = start; i < header.Length; i++)
                        {
                            if (!SharedParameter.CheckIfProjectParameterIsDefined(uiDocument.Application, header[i]))
                            {
                                showFailure = true;
                                dialogText += "- " + header[i] + System.Environment.NewLine;
                            }
                        }

                        // Any missing parameter stops the import before anything is created; the
                        // message lists each missing name on its own line.
                        if (showFailure)
                        {
                            MessageBox.Show(dialogText);
                            return false;
                        }
                    }
                    else if (dialog.ViewScheduleType.Equals(ScheduleCreationUtility.ViewScheduleType.VST_Schedule))
                    {
                        // The columns are checked against the fields of the category when the
                        // schedule is built (CreateSchedules).
                        start = 0;
                    }
                    else
                    {
                        // Types other than key schedule and regular schedule are refused here.
                        return false;
                    }
                }
                else
                {
                    return false;
                }
                doc.Regenerate();
                // lines, header line included, becomes s_rows. header becomes s_header by
                // reference, so the prefixing done for a regular schedule also changes this array.
                new ScheduleCreationUtility().CreateAndAddSchedules(uiDocument, new ElementId(dialog.CategoryId), System.IO.Path.GetFileNameWithoutExtension(filename), header, lines, dialog.ViewScheduleType, dialog.PhaseId);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Stores the import data in the static fields before building, because CreateSchedules and
        /// ShouldSkip read it from there rather than from parameters. The created schedules are
        /// neither returned nor placed on a sheet here.
        /// </summary>
        public void CreateAndAddSchedules(Autodesk.Revit.UI.UIDocument uiDocument, ElementId categoryId, string scheduleName, string[] header = null, string[] rows = null, ViewScheduleType scheduleType = ViewScheduleType.VST_Schedule, long phaseId = -1)
        {
            if (header != null)
                s_header = header;
            if (rows != null)
                s_rows = rows;
            s_scheduleType = scheduleType;
            i_phaseId = phaseId;
            ICollection<ViewSchedule> schedules = CreateSchedules(uiDocument, categoryId, scheduleName);
        }

        /// <summary>
        /// Creates a sheet named after the schedule, using the first title block type found, and
        /// places the schedule near the title block's top-left corner.
        /// </summary>
        private void AddScheduleToNewSheet(Document document, ViewSchedule schedule)
        {
            FilteredElementCollector collector = new FilteredElementCollector(document);
            collector.OfCategory(BuiltInCategory.OST_TitleBlocks);
            collector.WhereElementIsElementType();
            ElementId id = collector.FirstElementId();

            // Create a new view sheet
            ViewSheet viewSheet = ViewSheet.Create(document, id);
            viewSheet.Name = "Sheet for " + schedule.Name;
            document.Regenerate();

            XYZ trans = new XYZ();
            // With no title block type, FirstElementId gives the invalid id, the sheet has no
            // title block, and the schedule is placed at the origin.
            if (id != ElementId.InvalidElementId)
            {
                collector = new FilteredElementCollector(document);
                collector.OfCategory(BuiltInCategory.OST_TitleBlocks);
                collector.OwnedByView(viewSheet.Id);

                Element eTitleblock = collector.FirstElement();
                var box = eTitleblock.get_BoundingBox(viewSheet);
                // Takes the top-left corner of the title block's box on the sheet and moves it 1/6
                // ft (2 inches) right and down, since Revit's internal length unit is the foot. A
                // box with Min (0,0) and Max (2.75,1.75) puts the schedule at (0.1667,1.5833).
                trans = new XYZ(box.Min.X, box.Max.Y, box.Min.Z);
                trans += new XYZ((double)1 / 6, (double)-1 / 6, 0);
            }

            // A key schedule gets one appended body row per data line after the header and is
            // placed only when rows are set; other schedules are placed straight away.
            if (schedule.Definition.IsKeySchedule)
            {
                if (s_rows != null)
                {
                    TableSectionData tableSectionData = schedule.GetTableData().GetSectionData(SectionType.Body);
                    for (int i = 1; i < s_rows.Length; i++)
                    {
                        int countRow = tableSectionData.NumberOfRows;
                        if (tableSectionData.CanInsertRow(countRow))
                        {
                            tableSectionData.InsertRow(countRow);
                            string[] cells = s_rows[i].Replace("\"", "").Split(';');
                            for (int j = 1; j < cells.Length; j++)
                            {
                                if (j < tableSectionData.NumberOfColumns)
                                {
                                    if (tableSectionData.NeedsRefresh)
                                        tableSectionData.RefreshData();
                                }
                            }
                        }
                    }
                    ScheduleSheetInstance tableView = ScheduleSheetInstance.Create(document, viewSheet.Id, schedule.Id, trans);
                }
            }
            else
            {
                ScheduleSheetInstance tableView = ScheduleSheetInstance.Create(document, viewSheet.Id, schedule.Id, trans);
            }
        }

        /// <summary>
        /// Builds a schedule of the stored type for categoryId and names it scheduleName, then
        /// fills it by type. Key schedules get fields and keys from the file. Regular schedules get
        /// fields, shared parameters for unknown columns and, for rooms, new rooms. Other types
        /// only get fields. The returned list holds only this one schedule.
        /// </summary>
        private ICollection<ViewSchedule> CreateSchedules(Autodesk.Revit.UI.UIDocument uiDocument, ElementId categoryId, string scheduleName)
        {
            int iTry = 0;
            Document doc = uiDocument.Document;
            List<ViewSchedule> schedules = new List<ViewSchedule>();
            Element newTemplate = null;

            ViewSchedule viewSchedule = null;
            switch (s_scheduleType)
            {
                case ViewScheduleType.VST_Schedule:
                    // The third argument is the area scheme, left as the invalid id.
                    viewSchedule = ViewSchedule.CreateSchedule(doc, categoryId, ElementId.InvalidElementId);
                    break;
                case ViewScheduleType.VST_CreateKeySchedule:
                    viewSchedule = ViewSchedule.CreateKeySchedule(doc, categoryId);
                    break;
                case ViewScheduleType.VST_CreateMaterialTakeoff:
                    viewSchedule = ViewSchedule.CreateMaterialTakeoff(doc, categoryId);
                    break;
                case ViewScheduleType.VST_ViewList:
                    viewSchedule = ViewSchedule.CreateViewList(doc);
                    break;
                default:
                    viewSchedule = ViewSchedule.CreateSchedule(doc, categoryId, ElementId.InvalidElementId);
                    break;
            }

            iTry = 0;
            bool bFailure = false;
            do
            {
                try
                {
                    bFailure = false;
                    viewSchedule.Name = scheduleName;
                }
                catch (System.Exception)
                {
                    iTry++;
                    scheduleName += iTry;
                }
            } while (bFailure);
            schedules.Add(viewSchedule);

            // Special handling of key schedules
            if (viewSchedule.Definition.IsKeySchedule && s_scheduleType.Equals(ViewScheduleType.VST_CreateKeySchedule))
            {
                // Maps each field's parameter id to its column name. pId ends as the id of the
                // last field the new key schedule already has, which is then used as the key-name
                // field. Add throws on a repeated parameter id.
                Dictionary<ElementId, string> dSchedulableFields = new Dictionary<ElementId, string>();
                ElementId pId = ElementId.InvalidElementId;
                if (s_header != null)
                {
                    for (iTry = 0; iTry < viewSchedule.Definition.GetFieldCount(); iTry++)
                    {
                        ScheduleField field = viewSchedule.Definition.GetField(iTry);
                        dSchedulableFields.Add(field.ParameterId, field.GetName());
                        pId = field.ParameterId;
                    }
                    // The first header column names the key parameter that elements of the
                    // category use to pick a key.
                    viewSchedule.KeyScheduleParameterName = s_header[0];
                    // Adds each instance field whose name is in the header, except the Mark
                    // parameter; a name that differs in case or spacing from its column is not
                    // added.
                    foreach (SchedulableField field in viewSchedule.Definition.GetSchedulableFields())
                    {
                        if (field.FieldType == ScheduleFieldType.Instance)
                        {
                            ElementId paramId = field.ParameterId;
                            if (!ShouldSkip(paramId))
                            {
                                String name = field.GetName(doc);
                                if (!ShouldSkip(name))
                                {
                                    ScheduleField _nfield = viewSchedule.Definition.AddField(field);
                                }
                            }
                        }
                    }

                    // Records the fields just added as well; ContainsKey guards against ids
                    // already recorded in the first pass.
                    for (iTry = 0; iTry < viewSchedule.Definition.GetFieldCount(); iTry++)
                    {
                        ScheduleField field = viewSchedule.Definition.GetField(iTry);
                        if (!dSchedulableFields.ContainsKey(field.ParameterId))
                            dSchedulableFields.Add(field.ParameterId, field.GetName());
                    }

                    if (s_rows != null)
                    {
                        TableSectionData tableSectionData = viewSchedule.GetTableData().GetSectionData(SectionType.Body);
                        // Each row inserted into a key schedule's body is a new key element, one
                        // per data line after the header; the collector on the schedule view finds
                        // these keys further down.
                        for (iTry = 1; iTry < s_rows.Length; iTry++)
                        {
                            int countRow = tableSectionData.NumberOfRows;
                            if (tableSectionData.CanInsertRow(countRow))
                            {
                                tableSectionData.InsertRow(countRow);
                                string[] cells = s_rows[iTry].Replace("\"", "").Split(';');
                                for (int j = 1; j < cells.Length; j++)
                                {
                                    if (j < tableSectionData.NumberOfColumns)
                                    {
                                        if (tableSectionData.NeedsRefresh)
                                            tableSectionData.RefreshData();
                                    }
                                }
                            }
                        }
                        doc.Regenerate();
                        // Without a field recorded from the initial schedule there is no key-name
                        // parameter to read, and the keys keep their default values.
                        if (!pId.Equals(ElementId.InvalidElementId))
                        {
                            FilteredElementCollector collector = new FilteredElementCollector(doc, viewSchedule.Id);
                            List<Element> elements = collector.ToElements().ToList();
                            foreach (Element key in elements)
                            {
                                // A key whose name parses as n takes its values from s_rows[n];
                                // since s_rows[0] is the header, key 1 reads the first data line.
                                // A number outside the array throws, and ExecuteScheduleCreation
                                // then reports false. A name that is not a number is left alone.
                                // GetParameters(..).First() throws when the key has no parameter
                                // of that name.
                                String _keyName = dSchedulableFields[pId];
                                int _keyValue = -1;
                                Parameter _ParamKey = key.GetParameters(_keyName).First();
                                if (Int32.TryParse(_ParamKey.AsString(), out _keyValue))
                                {
                                    string[] _keyRow = s_rows[_keyValue].Split(';');
                                    // Cells past the end of a short line are left unset.
                                    for (iTry = 1; iTry < s_header.Length && iTry < _keyRow.Length; iTry++)
                                    {
                                        string _paramName = s_header[iTry];
                                        string _paramValue = _keyRow[iTry].Replace("\"", "");
                                        Parameter _Param = key.GetParameters(_paramName).First();

                                        if (_Param != null)
                                        {
                                            // An integer parameter gets the parsed number, so "12"
                                            // becomes 12; a cell that does not parse is passed as
                                            // text instead.
                                            if (_Param.StorageType.Equals(StorageType.Integer))
                                            {
                                                int _paramInt = -1;
                                                if (Int32.TryParse(_paramValue, out _paramInt))
                                                {
                                                    _Param.Set(_paramInt);
                                                }
                                                else
                                                {
                                                    _Param.Set(_paramValue);
                                                }
                                            }
                                            else
                                            {
                                                _Param.Set(_paramValue);
                                            }
                                        }
                                    }

                                    // Only after the values are written is the key renamed from
                                    // its number to column 0, so "1" becomes "Oak". Room imports
                                    // later look keys up by this name.
                                    Parameter _ParamTitle = key.GetParameters(_keyName).First();
                                    _ParamTitle.Set(_keyRow[0].Replace("\"", ""));
                                }
                            }
                        }
                    }
                }
            }

            else if (s_scheduleType.Equals(ViewScheduleType.VST_Schedule))
            {
                // A column that names a parameter of the category's elements (built-in, project or
                // key parameter: an instance field of the schedule) is written to it. Any other
                // column is created as a text shared parameter in the group "pit" for the category;
                // SetSharedParameter names it with the prefix, so rows and fields are found by it.
                List<string> fieldNames = viewSchedule.Definition.GetSchedulableFields().Where(f => f.FieldType == ScheduleFieldType.Instance).Select(f => f.GetName(doc)).ToList();
                var category = Autodesk.Revit.DB.Category.GetCategory(doc, categoryId);
                for (int i = 0; i < s_header.Length; i++)
                {
                    if (!fieldNames.Contains(s_header[i]))
                    {
                        SharedParameter.SetSharedParameter(uiDocument.Application, category, "pit", s_header[i], SpecTypeId.String.Text, true, true);
                        // The new name is written into s_header itself, so a missing column Cost
                        // becomes SharedParameter.prefix followed by _Cost. The room loop and
                        // ShouldSkip below therefore look up parameters and fields under the
                        // prefixed name. Columns that are existing fields keep their names.
                        if (!s_header[i].StartsWith(SharedParameter.prefix + "_")) s_header[i] = SharedParameter.prefix + "_" + s_header[i];
                    }
                }

                long cId = categoryId.Value;
                // Only the Rooms category turns data lines into elements; for any other category
                // the file only decides which fields are shown.
                if (cId == (long)BuiltInCategory.OST_Rooms)
                {
                    for (iTry = 1; iTry < s_rows.Length; iTry++)
                    {
                        try
                        {
                            // An i_phaseId of -1, or any id that is not a phase, falls back to the
                            // last phase in the document's phase list.
                            Phase lastPhase = doc.GetElement(new ElementId(i_phaseId)) as Phase;
                            if (lastPhase == null)
                                lastPhase = doc.Phases[doc.Phases.Size - 1];
                            // Creates one unplaced room in that phase for each data line.
                            var newRoom = doc.Create.NewRoom(lastPhase);
                            if (newRoom != null)
                            {
                                // Cells are matched to header columns by position, and a line with
                                // fewer cells leaves the remaining parameters unset. Any exception
                                // in a line, such as a column with no parameter of that name on
                                // the room, drops the rest of that line, while the room already
                                // created stays.
                                string[] cells = s_rows[iTry].Split(';');
                                for (int j = 0; j < s_header.Length; j++)
                                {
                                    var paramTitle = s_header[j];
                                    Parameter _Param = newRoom.GetParameters(paramTitle).First();
                                    if (_Param != null)
                                    {
                                        if (j < cells.Length)
                                        {
                                            // ElementId parameters take a key. The value is
                                            // matched against key names in the key schedule whose
                                            // key parameter has this parameter's name, and the
                                            // first matching key's id is set. With no such
                                            // schedule, the text itself is passed to Set.
                                            if (_Param.StorageType.Equals(StorageType.ElementId))
                                            {
                                                bool bFound = false;
                                                var param = cells[j];
                                                string value = param.Replace("\"", "");
                                                var iBuiltInParameter = _Param.Definition as InternalDefinition;
                                                var viewCollector = new FilteredElementCollector(doc);
                                                var levelViews = viewCollector.OfClass(typeof(ViewSchedule)).ToElements().Select(m => m as ViewSchedule).ToList();
                                                foreach (var levelView in levelViews)
                                                {
                                                    try
                                                    {
                                                        // The empty catch passes over schedules where this
                                                        // comparison throws, for example when the parameter
                                                        // definition is not an InternalDefinition.
                                                        if (levelView.KeyScheduleParameterName.Equals(iBuiltInParameter.Name))
                                                        {
                                                            bFound = true;
                                                            var levelViewCollector = new FilteredElementCollector(doc, levelView.Id);
                                                            levelViewCollector = levelViewCollector.WherePasses(
                                                                new ElementParameterFilter(
                                                                    ParameterFilterRuleFactory.CreateEqualsRule(
                                                                        new ElementId(BuiltInParameter.REF_TABLE_ELEM_NAME),
                                                                        value)));
                                                            // With no key of that name, FirstElementId gives the
                                                            // invalid id, and that id is what is set.
                                                            _Param.Set(levelViewCollector.FirstElementId());
                                                            break;
                                                        }
                                                    }
                                                    catch (System.Exception)
                                                    {
                                                    }
                                                }

                                                if (!bFound)
                                                {
                                                    _Param.Set(value);
                                                }
                                            }
                                            else
                                            {
                                                _Param.Set(cells[j].Replace("\"", ""));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (System.Exception)
                        {
                        }
                    }
                }

                // Runs the same field pass as for key schedules, showing only header columns.
                // Built-in text and element-id fields are made three times as wide (1.0 becomes
                // 3.0) and left-aligned, and other built-in fields are centred. Shared or project
                // parameters, whose ids are not BuiltInParameter values, keep Revit's defaults.
                foreach (SchedulableField field in viewSchedule.Definition.GetSchedulableFields())
                {
                    if (field.FieldType == ScheduleFieldType.Instance)
                    {
                        ElementId paramId = field.ParameterId;
                        if (!ShouldSkip(paramId))
                        {
                            String name = field.GetName(doc);
                            if (!ShouldSkip(name))
                            {
                                ScheduleField _nfield = viewSchedule.Definition.AddField(field);
                                if (System.Enum.IsDefined(typeof(BuiltInParameter), (int)paramId.Value))
                                {
                                    BuiltInParameter _BuiltInParam = (BuiltInParameter)paramId.Value;
                                    if (doc.get_TypeOfStorage(_BuiltInParam).Equals(StorageType.ElementId) || doc.get_TypeOfStorage(_BuiltInParam).Equals(StorageType.String))
                                    {
                                        _nfield.GridColumnWidth = 3.0 * _nfield.GridColumnWidth;
                                        _nfield.HorizontalAlignment = ScheduleHorizontalAlignment.Left;
                                    }
                                    else
                                    {
                                        _nfield.HorizontalAlignment = ScheduleHorizontalAlignment.Center;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Other schedule types get the same field pass; ShouldSkip(string) uses whatever
                // s_header holds, including a header left from an earlier import.
                foreach (SchedulableField field in viewSchedule.Definition.GetSchedulableFields())
                {
                    if (field.FieldType == ScheduleFieldType.Instance)
                    {
                        ElementId paramId = field.ParameterId;
                        if (!ShouldSkip(paramId))
                        {
                            String name = field.GetName(doc);
                            if (!ShouldSkip(name))
                            {
                                ScheduleField _nfield = viewSchedule.Definition.AddField(field);
                                if (System.Enum.IsDefined(typeof(BuiltInParameter), (int)paramId.Value))
                                {
                                    BuiltInParameter _BuiltInParam = (BuiltInParameter)paramId.Value;
                                    if (doc.get_TypeOfStorage(_BuiltInParam).Equals(StorageType.ElementId) || doc.get_TypeOfStorage(_BuiltInParam).Equals(StorageType.String))
                                    {
                                        _nfield.GridColumnWidth = 3.0 * _nfield.GridColumnWidth;
                                        _nfield.HorizontalAlignment = ScheduleHorizontalAlignment.Left;
                                    }
                                    else
                                    {
                                        _nfield.HorizontalAlignment = ScheduleHorizontalAlignment.Center;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return schedules;
        }

        /// <summary>
        /// Returns true only for the parameters listed in s_skipParameters.
        /// </summary>
        private bool ShouldSkip(ElementId parameterId)
        {
            foreach (BuiltInParameter _parameter in s_skipParameters)
            {
                if (new ElementId(_parameter).Equals(parameterId))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Works as a whitelist. With a header, every name not found in it exactly (case-sensitive)
        /// is skipped, so for the header Key;Finish only fields named Key or Finish pass. Without a
        /// header, nothing is skipped.
        /// </summary>
        private bool ShouldSkip(String name)
        {
            if (s_header != null)
            {
                foreach (String item in s_header)
                {
                    if (item.Equals(name))
                        return false;
                }
                return true;
            }
            return false;
        }
    }
}
