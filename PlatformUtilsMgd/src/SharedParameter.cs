/*
 * Manages the "pit"-prefixed shared parameters of a Revit model. It points the Revit session at a
 * shared parameter file under the user path and creates definitions there with GUIDs derived from
 * a hash. It then binds those definitions to element categories as instance parameters and writes
 * values into them. Most writers go through SetSharedParameter, which checks the file, creates a
 * missing definition, extends or inserts the category binding, then converts and sets the value.
 * Metadata XML is parsed into tables or into per-element parameters, and the preparation and
 * date-check methods keep timestamps in project info that they compare with the model file's last
 * write time.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace PlatformUtilsMgd
{
    /// <summary>
    /// Static helpers with no fields of their own. The only shared state is the Revit session's
    /// SharedParametersFilename, which SetSharedParameterFile sets and the other methods read
    /// through OpenSharedParameterFile. SetSharedParameter changes the document, so its callers
    /// must have a transaction open, as both preparation methods do.
    /// </summary>
    public class SharedParameter
    {
        /// <summary>
        /// Added to parameter names as "pit_" and passed as the definition group name by the
        /// callers in this class. Shared parameter file paths must also contain it before
        /// definitions are read or written.
        /// </summary>
        public const string prefix = "pit"; 
        /// <summary>
        /// SharedParameterFileIsSet treats any current session path that does not contain this name
        /// as foreign and redirects Revit to this file.
        /// </summary>
        public const string sharedParametersFileName = "pit_SharedParameter.txt";
        private const string ProjectInformation_HasPitParameter = "ProjectInformation.HasPitParameter";

        /// <summary>
        /// Points the whole Revit session at the shared parameter file in the user's config folder,
        /// first creating an empty file there if none exists. It returns false if any step throws,
        /// for example when the config folder itself is missing, because File.Create does not
        /// create directories.
        /// </summary>
        public static bool SetSharedParameterFile(UIApplication uiApp)
        {
            try
            {
                Autodesk.Revit.ApplicationServices.Application rvtApp = uiApp.Application;

                string DB_GlobalPath = GlobalStrings.UserPath;
                string tempPath = DB_GlobalPath + @"\apps\PitAppISRevitInterface\config\" + sharedParametersFileName;

                if (!File.Exists(tempPath))
                {
                    // An empty file is the starting point, and groups and definitions are added to
                    // it later by UpdateOrCreateSharedParameter. The stream is closed at once so
                    // no handle stays open on the file.
                    FileStream FS = File.Create(tempPath);
                    FS.Close();
                }

                rvtApp.SharedParametersFilename = tempPath;
                // Any exception raised while Revit opens the newly set file is reported as false
                // by the catch below.
                DefinitionFile pitDefinitionFile = rvtApp.OpenSharedParameterFile();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Decides whether the model should be configured again, where true means proceed. It
        /// returns true when the file cannot be set, when project info lacks either marker
        /// parameter, when anything throws, or when the user answers Yes. It returns false when the
        /// configuration time is at or after the file's last write time, or when the user answers
        /// No. A dialog result other than Yes or No falls through to the final true.
        /// </summary>
        public static bool PreparationBeforeSaveDate (UIApplication uiApp)
        {
            try
            {
                Autodesk.Revit.ApplicationServices.Application rvtApp = uiApp.Application;
                Autodesk.Revit.DB.Document doc = uiApp.ActiveUIDocument.Document;

                // When the shared parameter file cannot be set, the caller is told to proceed
                // rather than skip.
                if (!SetSharedParameterFile(uiApp)) return true;
                ProjectInfo projectInfo = BIMCollectors.getProjectInfo(doc);

                if (projectInfo.ParametersMap.Contains("pit_HasSharedParameter")
                    && projectInfo.ParametersMap.Contains("pit_SharedParameterSetOn"))
                {
                    // The stored value is text, written by the preparation methods with
                    // DateTime.Now.ToString(), and it is read back with DateTime.Parse. A parse
                    // failure lands in the catch and yields true.
                    string str = projectInfo.GetParameters("pit_SharedParameterSetOn")[0].AsString();
                    DateTime SharedParameterSetOn = DateTime.Parse(str);
                    DateTime modelModificationDate = System.IO.File.GetLastWriteTime(doc.PathName);
                    // Milliseconds are dropped so the file time has whole-second precision like
                    // the stored text. Example: a configuration at 10:15:30 and a file written at
                    // 10:15:30.742, truncated to 10:15:30, make Compare return 0, so the method
                    // returns false.
                    modelModificationDate = new DateTime(modelModificationDate.Year, modelModificationDate.Month, modelModificationDate.Day, modelModificationDate.Hour, modelModificationDate.Minute, modelModificationDate.Second, 0);

                    // A configuration time equal to or later than the last save means nothing was
                    // saved since, so no prompt is shown.
                    if (DateTime.Compare(SharedParameterSetOn, modelModificationDate) >= 0)
                    {
                        return false;
                    }
                    else
                    {
                        // The prompt shows both timestamps and asks whether to configure the
                        // project again. Its Yes and No buttons map to true and false.
                        string strNewLine = Environment.NewLine;
                        string strMsg = $"Das Projekt wurde am {SharedParameterSetOn.ToString()} für pitFM konfiguriert, {strNewLine}bevor es am {modelModificationDate.ToString()} gespeichert wurde.";
                        strMsg += strNewLine + strNewLine;
                        strMsg += $"Soll das Projekt erneut konfiguriert werden?";
                        strMsg += strNewLine;
                        Autodesk.Windows.TaskDialog aTaskDialog = new Autodesk.Windows.TaskDialog();
                        aTaskDialog.CommonButtons = Autodesk.Windows.TaskDialogCommonButtons.Yes | Autodesk.Windows.TaskDialogCommonButtons.No;
                        aTaskDialog.MainInstruction = strMsg;
                        int res = aTaskDialog.Show();
                        if (res == (int)System.Windows.Forms.DialogResult.Yes)
                        {
                            return true;
                        }
                        if (res == (int)System.Windows.Forms.DialogResult.No)
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return true;
        }

        /// <summary>
        /// Makes the same decision as PreparationBeforeSaveDate, but keyed on pit_LastPitExchange,
        /// and true means the exchange should run again. It returns false only when the last
        /// exchange time is at or after the model file's whole-second write time, or when the user
        /// answers No. Missing markers, a failed file setup, an exception or any other dialog
        /// result all give true.
        /// </summary>
        public static bool FMExchangeBeforeSaveDate(UIApplication uiApp)
        {
            try
            {
                Autodesk.Revit.ApplicationServices.Application rvtApp = uiApp.Application;
                Autodesk.Revit.DB.Document doc = uiApp.ActiveUIDocument.Document;

                if (!SetSharedParameterFile(uiApp)) return true;
                ProjectInfo projectInfo = BIMCollectors.getProjectInfo(doc);

                if (projectInfo.ParametersMap.Contains("pit_HasSharedParameter")
                    && projectInfo.ParametersMap.Contains("pit_LastPitExchange"))
                {
                    string str = projectInfo.GetParameters("pit_LastPitExchange")[0].AsString();
                    DateTime LastPitExchange = DateTime.Parse(str);
                    DateTime modelModificationDate = System.IO.File.GetLastWriteTime(doc.PathName);
                    // Truncated to whole seconds as in PreparationBeforeSaveDate, so an exchange
                    // stamped in the same second as the save counts as current.
                    modelModificationDate = new DateTime(modelModificationDate.Year, modelModificationDate.Month, modelModificationDate.Day, modelModificationDate.Hour, modelModificationDate.Minute, modelModificationDate.Second, 0);

                    if (DateTime.Compare(LastPitExchange, modelModificationDate) >= 0)
                    {
                        return false;
                    }
                    else
                    {
                        // The prompt shows both timestamps and asks whether to run the exchange
                        // again. Its Yes and No buttons map to true and false.
                        string strNewLine = Environment.NewLine;
                        string strMsg = $"Das Projekt wurde am {LastPitExchange.ToString()} mit pitFM abgeglichen, {strNewLine}bevor es am {modelModificationDate.ToString()} gespeichert wurde.";
                        strMsg += strNewLine + strNewLine;
                        strMsg += $"Soll erneut ein Abgleich durchgeführt werden?";
                        strMsg += strNewLine;
                        Autodesk.Windows.TaskDialog aTaskDialog = new Autodesk.Windows.TaskDialog();
                        aTaskDialog.CommonButtons = Autodesk.Windows.TaskDialogCommonButtons.Yes | Autodesk.Windows.TaskDialogCommonButtons.No;
                        aTaskDialog.MainInstruction = strMsg;
                        int res = aTaskDialog.Show();
                        if (res == (int)System.Windows.Forms.DialogResult.Yes)
                        {
                            return true;
                        }
                        if (res == (int)System.Windows.Forms.DialogResult.No)
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return true;
        }

        /// <summary>
        /// Reports true unless project info carries both pit_HasSharedParameter and
        /// pit_LastPitExchange. A failure to set the shared parameter file, or any exception, also
        /// counts as a first exchange.
        /// </summary>
        public static bool isFirstFMExchange(UIApplication uiApp)
        {
            try
            {
                Autodesk.Revit.ApplicationServices.Application rvtApp = uiApp.Application;
                Autodesk.Revit.DB.Document doc = uiApp.ActiveUIDocument.Document;

                if (!SetSharedParameterFile(uiApp)) return true;
                ProjectInfo projectInfo = BIMCollectors.getProjectInfo(doc);

                if (projectInfo.ParametersMap.Contains("pit_HasSharedParameter")
                    && projectInfo.ParametersMap.Contains("pit_LastPitExchange"))
                {
                    return false;
                }
            }
            catch (Exception)
            {
            }
            return true;
        }

        /// <summary>
        /// Makes sure the session uses this tool's file. A null path, a path that does not contain
        /// sharedParametersFileName, or a path to a file that no longer exists is replaced through
        /// SetSharedParameterFile, and that call's result is returned. A session pointing at an
        /// unrelated shared parameter file is therefore redirected for the rest of the Revit
        /// session.
        /// </summary>
        public static bool SharedParameterFileIsSet(UIApplication uiApp)
        {
            try
            {
                Autodesk.Revit.ApplicationServices.Application rvtApp = uiApp.Application;
                string sharedParameterFileName = rvtApp.SharedParametersFilename;
                if (sharedParameterFileName == null)
                {
                    return SetSharedParameterFile(uiApp);
                }
                if (!sharedParameterFileName.Contains(SharedParameter.sharedParametersFileName) || sharedParameterFileName.Equals(""))
                {
                    return SetSharedParameterFile(uiApp);
                }
                if (!File.Exists(sharedParameterFileName))
                {
                    return SetSharedParameterFile(uiApp);
                }
                // The session is already set to an existing file with the expected name, so
                // nothing is changed.
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Checks whether any definition in the file's "pit" group is bound to the given category
        /// through an instance binding in the active document. Unlike SharedParameterFileIsSet it
        /// never redirects the file path: a null, non-matching or missing path simply gives false.
        /// Any exception is also reported as false.
        /// </summary>
        public static bool CategoryBindsSharedParameter(UIApplication uiApp, Category checkCategory)
        {
            try
            {
                string sharedParameterFileName = uiApp.Application.SharedParametersFilename;
                if (sharedParameterFileName == null)
                {
                    return false;
                }
                // Here any path containing "pit" passes, which is looser than the file-name check
                // in SharedParameterFileIsSet.
                if (!sharedParameterFileName.Contains(SharedParameter.prefix) || sharedParameterFileName.Equals(""))
                {
                    return false;
                }
                if (!File.Exists(sharedParameterFileName))
                {
                    return false;
                }
                DefinitionFile pitDefinitionFile = uiApp.Application.OpenSharedParameterFile();
                // A category without a valid id cannot match any binding, so the scan is skipped
                // and false is returned.
                if (!checkCategory.Id.Equals(ElementId.InvalidElementId))
                {
                    BindingMap bm = uiApp.ActiveUIDocument.Document.ParameterBindings;

                    foreach (ExternalDefinition externalDefinition in pitDefinitionFile.Groups[prefix].Definitions)
                    {
                        // Only instance bindings pass this pattern match. Anything else, including
                        // a null lookup result, is skipped.
                        if (bm[externalDefinition] is InstanceBinding binding)
                        {
                            if (binding.Categories.Contains(checkCategory))
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Searches the active document's parameter bindings for a definition with the given name,
        /// after normalizing it to the prefixed form. So "RoomGUID" and "pit_RoomGUID" both look
        /// for "pit_RoomGUID". The comparison is exact and case-sensitive, and exceptions give
        /// false.
        /// </summary>
        public static bool BindingMapContainsParameter(UIApplication uiApp, string parameterName)
        {
            try
            {
                if (!parameterName.StartsWith(SharedParameter.prefix + "_"))
                {
                    parameterName = SharedParameter.prefix + "_" + parameterName;
                }
                Autodesk.Revit.DB.Document doc = uiApp.ActiveUIDocument.Document;
                BindingMap bm = doc.ParameterBindings;
                // The forward iterator walks every definition bound in the document, whatever its
                // binding kind, and stops at the first name match.
                DefinitionBindingMapIterator iterator = bm.ForwardIterator();
                while (iterator.MoveNext())
                {
                    Definition definiton = iterator.Key;
                    if (definiton.Name.Equals(parameterName))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Creates a shared parameter definition in the telrofen file, if not already present, restricted to be of a certain type.
        /// </summary>
        /// <param name="group">The group, into which the parameter is added.</param>
        /// <param name="name">The pit parameter name to set. A prefix "pit_" is added if not already present.</param>
        /// <param name="type">The type of the parameter.</param>
        /// <param name="bUserModifiable">Indicates whether the value of the parameter can be changed by the user in the Properties palette and thus indirectly by the Edit Type dialog or not.</param>
        /// <param name="bVisible">Indicates whether the parameter (when it is an instance parameter) should be listed within the Element Properties tooltip or not.</param>
        /// <returns>True at success, false at failure</returns>
        public static bool UpdateOrCreateSharedParameter(UIApplication uiApp, string group, string name, ForgeTypeId type, bool bUserModifiable, bool bVisible)
        {
            try
            {
                // This may redirect the session's shared parameter file before anything is
                // written.
                if (!SharedParameterFileIsSet(uiApp)) return false;

                if (!name.StartsWith(SharedParameter.prefix + "_"))
                {
                    name = SharedParameter.prefix + "_" + name;
                }
                Autodesk.Revit.ApplicationServices.Application rvtApp = uiApp.Application;
                DefinitionFile pitDefinitionFile = rvtApp.OpenSharedParameterFile();
                // Definitions are written only into a file whose name contains the prefix, so
                // nothing is added to a file of a different name.
                if (pitDefinitionFile is null || !pitDefinitionFile.Filename.Contains(prefix))
                {
                    return false;
                }

                #region DefinitionGroup
                DefinitionGroup defGroup = null;
                // The group indexer is wrapped so that a lookup that throws is treated like a
                // missing group, which is then created in the file.
                try
                {
                    defGroup = pitDefinitionFile.Groups[@group];
                }
                catch (Exception)
                {
                }
                if (defGroup is null)
                {
                    defGroup = pitDefinitionFile.Groups.Create(@group);
                }
                #endregion

                #region ExternalDefinition
                if (!name.StartsWith(SharedParameter.prefix + "_"))
                {
                    name = SharedParameter.prefix + "_" + name;
                }
                // The name and spec type in these options are used both for the hash and for a new
                // definition. UserModifiable and Visible matter only when a definition is created.
                ExternalDefinitionCreationOptions parameterOptions = new ExternalDefinitionCreationOptions(name, type);
                parameterOptions.UserModifiable = bUserModifiable;
                parameterOptions.Visible = bVisible;

                ExternalDefinition externalDef = null;
                try
                {
                    externalDef = defGroup.Definitions[parameterOptions.Name] as ExternalDefinition;
                }
                catch (Exception)
                {
                }
                // Only a missing definition is created. An existing definition with the same name
                // is left as it is, even if its type or flags differ, and the method still reports
                // success.
                if (externalDef is null)
                {
                    // NOTE: The GUID is part of the file format for shared parameter files.It is automatically generated when a Definition is created.

                    // set the GUID deterministically
                    byte[] hash;
                    using (var cryptoProvider = new SHA1CryptoServiceProvider())
                    {
                        // The GUID is the SHA-1 of the group, name and type text joined by
                        // underscores, so the same triple always yields the same GUID in any file.
                        // Example: group "pit" and name "pit_LevelGUID" hash the text
                        // "pit_pit_LevelGUID_" followed by the type's string form.
                        hash = cryptoProvider.ComputeHash(Encoding.UTF8.GetBytes(@group + "_" + parameterOptions.Name + "_" + type.ToString()));
                    }
                    // Array.Resize keeps the first 16 of the 20 SHA-1 bytes, which is the exact
                    // length the Guid constructor requires.
                    Array.Resize(ref hash, 16);
                    parameterOptions.GUID = new Guid(hash);

                    // Create the parameter:
                    externalDef = defGroup.Definitions.Create(parameterOptions) as ExternalDefinition;
                }
                #endregion

                // Also true when the definition already existed. Binding the definition to
                // categories is left to the callers.
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Read-only check that a definition exists in the named group of the current shared
        /// parameter file. Unlike UpdateOrCreateSharedParameter it never redirects the file and
        /// never creates anything. A file whose name lacks the prefix, a missing group, a lookup
        /// that throws, or a missing definition all give false. The name is normalized to the
        /// prefixed form first.
        /// </summary>
        public static bool SharedParameterIsDefined(UIApplication uiApp, string group, string name)
        {
            try
            {
                if (!name.StartsWith(SharedParameter.prefix + "_"))
                {
                    name = SharedParameter.prefix + "_" + name;
                }
                Autodesk.Revit.ApplicationServices.Application rvtApp = uiApp.Application;
                DefinitionFile pitDefinitionFile = rvtApp.OpenSharedParameterFile();
                if (pitDefinitionFile is null || !pitDefinitionFile.Filename.Contains(prefix))
                {
                    return false;
                }

                #region DefinitionGroup
                DefinitionGroup defGroup = null;
                try
                {
                    defGroup = pitDefinitionFile.Groups[@group];
                }
                catch (Exception)
                {
                    return false;
                }
                if (defGroup is null)
                {
                    return false;
                }
                #endregion

                #region ExternalDefinition
                ExternalDefinition externalDef = null;

                try
                {
                    externalDef = defGroup.Definitions[name] as ExternalDefinition;
                }
                catch (Exception)
                {
                }
                if (externalDef is null)
                {
                    return false;
                }
                #endregion

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Overload for text values. If the definition has to be created, it becomes a
        /// user-modifiable, visible text parameter.
        /// </summary>
        public static bool SetSharedParameter(UIApplication uiApp, Element element, string group, string name, object value)
        {
            return SetSharedParameter(uiApp, element, group, name, value, SpecTypeId.String.Text, true, true);
        }

        /// <summary>
        /// Writes a value to an element's shared parameter, creating and binding the definition as
        /// needed. It ensures the file, creates the definition in the group if it is missing, and
        /// binds it to the element's category when the element lacks the parameter. It then
        /// converts the value to the parameter's storage type and sets it. It returns false when
        /// the category does not allow bound parameters, when the parameter is still missing after
        /// binding, for StorageType.None, or on any exception.
        /// </summary>
        public static bool SetSharedParameter(UIApplication uiApp, Element element, string group, string name, object value, ForgeTypeId type, bool bUserModifiable, bool bVisible)
        {
            try
            {
                if (SharedParameterFileIsSet(uiApp) == false)
                {
                    return false;
                }

                Autodesk.Revit.ApplicationServices.Application rvtApp = uiApp.Application;
                DefinitionFile pitDefinitionFile = rvtApp.OpenSharedParameterFile();
                if (pitDefinitionFile is null)
                {
                    return false;
                }
                if (!name.StartsWith(SharedParameter.prefix + "_"))
                {
                    name = SharedParameter.prefix + "_" + name;
                }
                if (!SharedParameterIsDefined(uiApp, group, name))
                {
                    if (!UpdateOrCreateSharedParameter(uiApp, group, name, type, bUserModifiable, bVisible))
                    {
                        return false;
                    }
                    // The definition file is reopened after a definition was created, before that
                    // definition is looked up by name below.
                    pitDefinitionFile = rvtApp.OpenSharedParameterFile();
                }

                // Binding is attempted only when the element does not already expose the
                // parameter. Elements of an already bound category go straight to setting the
                // value.
                if (!element.ParametersMap.Contains(name))
                {
                    CategorySet myCategories = new CategorySet();
                    if (element.Category.AllowsBoundParameters)
                    {
                        myCategories.Insert(element.Category);
                        // This new binding is used only when the definition is not yet bound in
                        // the document.
                        InstanceBinding newIB = rvtApp.Create.NewInstanceBinding(myCategories);

                        BindingMap bm = element.Document.ParameterBindings;
                        // First throws when the group holds no definition with this name, which
                        // ends in the catch with a false result.
                        Definition definition = pitDefinitionFile.Groups[@group].Definitions.Where(x => x.Name.Equals(name)).First();
                        // An existing instance binding gets this category added and is
                        // re-inserted, so categories bound earlier are kept. A binding of another
                        // kind is left unchanged, and the element then still lacks the parameter.
                        // Bound parameters are placed in the Identity Data group.
                        if (bm.Contains(definition))
                        {
                            Binding binding = bm[definition];
                            if (binding.GetType().Equals(typeof(InstanceBinding)))
                            {
                                InstanceBinding oldBinding = binding as InstanceBinding;
                                if (oldBinding is not null)
                                {
                                    oldBinding.Categories.Insert(element.Category);
                                    bool reInserted = bm.ReInsert(definition, oldBinding, GroupTypeId.IdentityData);
                                }
                            }
                        }
                        else
                        {
                            bm.Insert(definition, newIB, GroupTypeId.IdentityData);
                        }
                    }
                    else
                    {
                        return false;
                    }
                }

                // Checked again after binding, because a successful binding makes the parameter
                // appear on the element. If it still does not appear, the method ends with false.
                if (element.ParametersMap.Contains(name))
                {
                    Parameter param = element.ParametersMap[name];
                    // Numeric values are converted through their ToString text. Doubles are parsed
                    // with the current culture, and text that does not parse throws into the
                    // catch.
                    if (param.StorageType.Equals(StorageType.Double))
                    {
                        double val = double.Parse(value.ToString());
                        param.Set(val);
                    }
                    else if (param.StorageType.Equals(StorageType.ElementId))
                    {
                        param.Set(value as ElementId);
                    }
                    else if (param.StorageType.Equals(StorageType.Integer))
                    {
                        int val;
                        // Booleans map to 1 and 0 through their text form. Passing true gives
                        // "True", which equals bool.TrueString, so a Yes/No parameter receives 1.
                        // Any other text must parse as an integer.
                        if (value.ToString().Equals(bool.TrueString)) val = 1;
                        else if (value.ToString().Equals(bool.FalseString)) val = 0;
                        else val = int.Parse(value.ToString());
                        param.Set(val);
                    }
                    else if (param.StorageType.Equals(StorageType.String))
                    {
                        param.Set(value.ToString());
                    }
                    else if (param.StorageType.Equals(StorageType.None))
                    {
                        return false;
                    }

                    // The element's document is regenerated after each successful set, before
                    // returning true.
                    element.Document.Regenerate();
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Binds a shared parameter to a whole category in the active document without setting any
        /// value, creating the definition first if needed. It follows the element overload's
        /// binding rules: an existing instance binding gains the category, and an unbound
        /// definition gets a new instance binding under Identity Data. A category that does not
        /// allow bound parameters gives false.
        /// </summary>
        public static bool SetSharedParameter(UIApplication uiApp, Category category, string group, string name, ForgeTypeId type, bool bUserModifiable, bool bVisible)
        {
            try
            {
                if (!SharedParameterFileIsSet(uiApp)) return false;

                Autodesk.Revit.ApplicationServices.Application rvtApp = uiApp.Application;
                DefinitionFile pitDefinitionFile = rvtApp.OpenSharedParameterFile();
                if (pitDefinitionFile is null)
                {
                    return false;
                }
                if (!name.StartsWith(SharedParameter.prefix + "_"))
                {
                    name = SharedParameter.prefix + "_" + name;
                }
                if (!SharedParameterIsDefined(uiApp, group, name))
                {
                    if (!UpdateOrCreateSharedParameter(uiApp, group, name, type, bUserModifiable, bVisible))
                    {
                        return false;
                    }
                    pitDefinitionFile = rvtApp.OpenSharedParameterFile();
                }

                CategorySet myCategories = new CategorySet();
                if (category.AllowsBoundParameters)
                {
                    myCategories.Insert(category);
                    InstanceBinding newIB = rvtApp.Create.NewInstanceBinding(myCategories);

                    BindingMap bm = uiApp.ActiveUIDocument.Document.ParameterBindings;
                    Definition definition = pitDefinitionFile.Groups[@group].Definitions.Where(x => x.Name.Equals(name)).First();
                    if (bm.Contains(definition))
                    {
                        Binding binding = bm[definition];
                        if (binding.GetType().Equals(typeof(InstanceBinding)))
                        {
                            InstanceBinding oldBinding = binding as InstanceBinding;
                            if (oldBinding is not null)
                            {
                                oldBinding.Categories.Insert(category);
                                bool reInserted = bm.ReInsert(definition, oldBinding, GroupTypeId.IdentityData);
                            }
                        }
                    }
                    else
                    {
                        bm.Insert(definition, newIB, GroupTypeId.IdentityData);
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            // Reached on every path without an early return. That includes the case where an
            // existing binding was not an instance binding and nothing changed.
            uiApp.ActiveUIDocument.Document.Regenerate();
            return true;
        }

        /// <summary>
        /// Looks for an exact, unprefixed definition name among all bindings in the active
        /// document. Unlike BindingMapContainsParameter it does not add the prefix. An exception
        /// reports true rather than false, so a failed check reads as defined.
        /// </summary>
        public static bool CheckIfProjectParameterIsDefined(UIApplication uiApp, string name)
        {
            try
            {
                Autodesk.Revit.DB.Document doc = uiApp.ActiveUIDocument.Document;
                BindingMap bm = doc.ParameterBindings;
                DefinitionBindingMapIterator iterator = bm.ForwardIterator();
                while (iterator.MoveNext())
                {
                    Definition definiton = iterator.Key;
                    if (definiton.Name.ToString().Equals(name))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return true;
            }
        }
        /// <summary>
        /// Wraps the metadata string in an XmlReader with default settings and a parser context
        /// whose xml:lang is "de" and whose encoding is UTF-8. The caller gets the reader, and
        /// neither it nor the StringReader is disposed here.
        /// </summary>
        public static XmlReader GetMetaDataXMLReader(string metaData)
        {
            TextReader tr = new StringReader(metaData);
            XmlParserContext context = new XmlParserContext(null, null, "de", XmlSpace.Default, Encoding.UTF8);
            XmlReaderSettings xrs = new XmlReaderSettings();
            return XmlReader.Create(tr, xrs, context);
        }

        /// <summary>
        /// Turns every XML element that has attributes into a row of a table named after that
        /// element, with one string column per attribute name. Columns grow as new attribute names
        /// appear, so earlier rows hold DBNull in columns added later. Example: &lt;A
        /// x="1"/&gt;&lt;A y="2"/&gt; gives table A with columns x and y and rows (1, null) and
        /// (null, 2). Elements without attributes add nothing, and any exception returns null
        /// instead of a partial DataSet.
        /// </summary>
        public static DataSet GetMetaDataDataSet(string metaData)
        {
            try
            {
                DataSet ds = new DataSet("MetaData");
                XmlReader xml = GetMetaDataXMLReader(metaData);
                while (xml.Read())
                {
                    if (xml.HasAttributes)
                    {
                        string tblName = xml.Name;
                        DataTable tbl;
                        if (ds.Tables.Contains(tblName))
                        {
                            tbl = ds.Tables[tblName];
                        }
                        else
                        {
                            tbl = ds.Tables.Add(tblName);
                        }
                        Dictionary<string, string> attributes = new Dictionary<string, string>();
                        // HasAttributes guarantees at least one attribute, so the do-while runs at
                        // least once and collects every attribute before the row is built.
                        xml.MoveToFirstAttribute();
                        do
                        {
                            attributes.Add(xml.Name, xml.Value);
                        } while (xml.MoveToNextAttribute());
                        foreach (var key in attributes.Keys)
                        {
                            if (!tbl.Columns.Contains(key))
                            {
                                tbl.Columns.Add(key);
                            }
                        }
                        DataRow dr = tbl.NewRow();
                        foreach (var key in attributes.Keys)
                        {
                            dr[key] = attributes[key];
                        }
                        tbl.Rows.Add(dr);
                    }
                }
                return ds;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Distributes exchange metadata onto one element. Elements whose name contains "FmXchg"
        /// are read attribute by attribute: dbid and dbclass are written at once as pit_pitID and
        /// pit_pitClass, timestamp dates that element's entries, and args attributes become
        /// name/value rows. Afterwards the newest row per name is written as a text parameter, and
        /// every pit_Mängelliste row is expanded into count and list parameters. The result of each
        /// SetSharedParameter call is ignored, and false comes only from an escaping exception.
        /// </summary>
        public static bool UpdateOrCreateMetaDataParameter(UIApplication uiApp, Element element, string metaData)
        {
            try
            {
                DataTable metaDictTable = new DataTable("metaDict");
                metaDictTable.Columns.Add("timestamp", typeof(DateTime));
                metaDictTable.Columns.Add("name", typeof(string));
                metaDictTable.Columns.Add("value", typeof(string));
                XmlReader xml = GetMetaDataXMLReader(metaData);
                while (xml.Read())
                {
                    if (xml.Name.Contains("FmXchg") && xml.HasAttributes)
                    {
                        Dictionary<string, string> metaAttribs = new Dictionary<string, string>();
                        // All entries from one FmXchg element share this timestamp. It stays
                        // MinValue when the attribute is absent or cannot be parsed, so such
                        // entries lose to any dated entry when the newest is picked.
                        DateTime timestamp = DateTime.MinValue;
                        xml.MoveToFirstAttribute();
                        do
                        {
                            string name = xml.Name;
                            string value = xml.Value;

                            if (name.Equals("dbid"))
                            {
                                // Empty ids and the all-zero id are not written.
                                if (!value.Equals("") && !value.Equals("00000000:00000000"))
                                {
                                    SetSharedParameter(uiApp, element, SharedParameter.prefix, "pitID", value, SpecTypeId.String.Text, false, true);
                                }
                                // A continue inside a do-while jumps to the while condition, so
                                // MoveToNextAttribute still advances to the next attribute.
                                continue;
                            }
                            if (name.StartsWith("dbclass"))
                            {
                                if (!value.Equals(""))
                                {
                                    SetSharedParameter(uiApp, element, SharedParameter.prefix, "pitClass", value, SpecTypeId.String.Text, false, true);
                                }
                                continue;
                            }
                            if (name.StartsWith("timestamp"))
                            {
                                try
                                {
                                    timestamp = DateTime.Parse(value);
                                }
                                catch (Exception)
                                {
                                }
                                continue;
                            }
                            if (name.StartsWith("dbid") || name.StartsWith("dbinstance") || name.StartsWith("xchgrules") || name.StartsWith("timestamp") || name.StartsWith("mapping"))
                            {
                                //  not needed in this case
                                continue;
                            }
                            // Attributes not handled above and not starting with "args" are
                            // ignored. An args value is split on semicolons: the first part is the
                            // entry name, and the rest is joined again with semicolons as the
                            // value. Example: "Color;A;B" gives the name "Color" and the value
                            // "A;B".
                            if (name.StartsWith("args"))
                            {
                                string[] split = value.Split(';');
                                name = split[0];
                                value = string.Empty;
                                for (int i = 1; i < split.Length; i++)
                                {
                                    value += split[i];
                                    if (i < split.Length - 1) value += ";";
                                }
                                int j = 1;
                                // Duplicate names within one element get a suffix that builds up.
                                // A second "Color" becomes "Color_1", and if "Color_1" is also
                                // taken it becomes "Color_1_2".
                                while (metaAttribs.ContainsKey(name))
                                {
                                    name = name + "_" + j.ToString();
                                    j++;
                                }
                                metaAttribs.Add(name, value);
                            }
                        } while (xml.MoveToNextAttribute());

                        foreach (var metaEntry in metaAttribs)
                        {
                            // Rows are added only after all attributes have been read, so the
                            // timestamp applies wherever it appears among the attributes.
                            DataRow r = metaDictTable.NewRow();
                            r["timestamp"] = timestamp;
                            r["name"] = metaEntry.Key;
                            r["value"] = metaEntry.Value;
                            metaDictTable.Rows.Add(r);
                        }
                    }
                }

                // select distinct
                List<string> metaEntryNames = metaDictTable.AsEnumerable().Select(dr => dr["name"].ToString()).Distinct().ToList();
                // for each distinct name take newest entry
                foreach (var name in metaEntryNames)
                {
                    // OrderByDescending is stable, so among rows with equal timestamps the one
                    // added first wins. Names that differ only by a duplicate suffix are separate
                    // entries here.
                    DataRow newestDataRow = metaDictTable.AsEnumerable().Where(dr => dr["name"].ToString().Equals(name)).OrderByDescending(dr => (DateTime)dr["timestamp"]).First();
                    string paramName = (string)newestDataRow["name"];
                    // The parameter is written when the element lacks either the raw name or the
                    // prefixed name, and the entry is skipped only when both exist. Example: an
                    // element with pit_Color but no Color still gets pit_Color updated.
                    bool hasPitPrefixParameter = !element.ParametersMap.Contains(paramName);
                    if (!paramName.StartsWith(SharedParameter.prefix + "_"))
                    {
                        paramName = SharedParameter.prefix + "_" + paramName;
                    }
                    hasPitPrefixParameter |= !element.ParametersMap.Contains(paramName);
                    if (hasPitPrefixParameter)
                    {
                        // This uses the text overload, so a newly created definition becomes a
                        // user-modifiable, visible text parameter.
                        SetSharedParameter(uiApp, element, SharedParameter.prefix, paramName, newestDataRow["value"]);
                    }
                }

                // fault specific handling: for each Element restructure metadata entry "pit_Mängelliste"
                foreach (DataRow r in metaDictTable.Rows)
                {
                    string name = r["name"].ToString();
                    if (!name.StartsWith(SharedParameter.prefix + "_")) name = SharedParameter.prefix + "_" + name;
                    string val = r["value"].ToString();
                    // An entry written to pit_Mängelliste triggers this. Every such row is
                    // processed, not only the newest one.
                    if (name.Equals("pit_Mängelliste"))
                    {
                        string fault = val.ToString();
                        fault = fault.Trim();
                        // Only values beginning with FAULT_DATA_START are expanded.
                        if (fault.StartsWith("FAULT_DATA_START"))
                        {
                            string[] faultAry = fault.Split(';');
                            string newFaultList = "";
                            // The loop skips the first token and the last two. Example:
                            // "FAULT_DATA_START;Anzahl:2;a;b;x;y" has six tokens, so i runs from 1
                            // to 3. "Anzahl:2" writes "2" to pit_Mängel_Anzahl, and "a" and "b"
                            // become the lines of pit_Mängel_Liste.
                            for (int i = 1; i < faultAry.Length - 2; i++)
                            {
                                string faultItem = faultAry[i].Trim();
                                if (faultItem.StartsWith("Anzahl"))
                                {
                                    // Only the text after the first colon is used. A token without
                                    // a colon makes item[1] throw, and the whole method returns
                                    // false.
                                    string[] item = faultItem.Split(':');
                                    SetSharedParameter(uiApp, element, SharedParameter.prefix, "Mängel_Anzahl", item[1]);
                                }
                                else
                                {
                                    newFaultList += faultItem + " " + Environment.NewLine;
                                }
                            }
                            SetSharedParameter(uiApp, element, SharedParameter.prefix, "Mängel_Liste", newFaultList);
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes GUID and room-link parameters on project info, levels, rooms, furniture,
        /// casework, doors, windows, walls and stairs in one transaction, updating a progress
        /// dialog per step. It returns true without changes when the shared parameter file cannot
        /// be set or when PreparationBeforeSaveDate says no new configuration is needed.
        /// Definitions it creates are hidden and not user-modifiable, except where true is passed
        /// explicitly. On an exception the dialog is closed, the using block disposes the
        /// uncommitted transaction, and false is returned.
        /// </summary>
        public static bool PrepareModellForFMExchange_OLD(UIApplication uiApp)
        {
            bool PITEveryChange = false;
            ProgressDialog progress = null;
            try
            {
                Autodesk.Revit.ApplicationServices.Application rvtApp = uiApp.Application;
                Autodesk.Revit.DB.Document doc = uiApp.ActiveUIDocument.Document;

                if (!SetSharedParameterFile(uiApp)) return true;
                if (!PreparationBeforeSaveDate(uiApp)) return true;

                int countElements = BIMCollectors.CountElements(doc);
                progress = new ProgressDialog(countElements);

                List<Room> rooms = new List<Room>();

                List<Level> levels = BIMCollectors.getLevels(doc);
                progress.Update();
                List<FamilyInstance> doors = BIMCollectors.getDoors(doc);
                progress.Update();
                List<FamilyInstance> windows = BIMCollectors.getWindows(doc);
                progress.Update();
                List<Wall> walls = BIMCollectors.getWalls(doc);
                progress.Update();
                List<Element> stairs = BIMCollectors.getStairs(doc);
                progress.Update();

                using (Transaction t = new Transaction(doc))
                {
                    t.Start("PrepareModellForFMExchange");

                    ProjectInfo projectInfo = BIMCollectors.getProjectInfo(doc);
                    progress.Update();

                    // A stored building GUID is kept, and a random one is made only when none is
                    // stored. Either way the value is written back to project info.
                    string strBuildingGUID = "";
                    if (projectInfo.ParametersMap.Contains("pit_BuildingGUID"))
                    {
                        strBuildingGUID = projectInfo.GetParameters("pit_BuildingGUID")[0].AsString();
                    }
                    if (strBuildingGUID.Equals(""))
                    {
                        strBuildingGUID = System.Guid.NewGuid().ToString();
                    }
                    SetSharedParameter(uiApp, projectInfo, SharedParameter.prefix, "pit_BuildingGUID", strBuildingGUID, SpecTypeId.String.Text, PITEveryChange, PITEveryChange);
                    progress.Update();

                    foreach (Level level in levels)
                    {
                        BIMCollectors.levelPolygon(level, true);

                        string uuidLevel = level.UniqueId;
                        SetSharedParameter(uiApp, level, SharedParameter.prefix, "pit_BuildingGUID", strBuildingGUID, SpecTypeId.String.Text, PITEveryChange, PITEveryChange);
                        progress.Update();

                        List<Autodesk.Revit.DB.Architecture.Room> rms = BIMCollectors.getRoomsInLevel(doc, level.Id);

                        foreach (Autodesk.Revit.DB.Architecture.Room room in rms)
                        {
                            string uuidRoom = room.UniqueId;
                            SetSharedParameter(uiApp, room, SharedParameter.prefix, "pit_LevelGUID", uuidLevel, SpecTypeId.String.Text, PITEveryChange, PITEveryChange);
                            progress.Update();
                            rooms.Add(room);

                            // Furniture, casework, doors and windows found in the room all get the
                            // room's UniqueId as pit_RoomGUID.
                            List<FamilyInstance> furnitures = BIMCollectors.getFurnitureInRoom(doc, room.Id);
                            furnitures.AddRange(BIMCollectors.getFamilyInstancesInRoom(doc, room.Id, BuiltInCategory.OST_Casework));
                            furnitures.AddRange(BIMCollectors.getFamilyInstancesInRoom(doc, room.Id, BuiltInCategory.OST_Doors));
                            furnitures.AddRange(BIMCollectors.getFamilyInstancesInRoom(doc, room.Id, BuiltInCategory.OST_Windows));

                            foreach (FamilyInstance furniture in furnitures)
                            {
                                string uuidElement = furniture.UniqueId;
                                SetSharedParameter(uiApp, furniture, SharedParameter.prefix, "pit_RoomGUID", uuidRoom, SpecTypeId.String.Text, PITEveryChange, PITEveryChange);
                                progress.Update();
                            }

                            // Each stair in the room gets its element and building GUIDs. The
                            // room's UniqueId is appended to the stair's pit_RoomGUID list unless
                            // it is already there, so a stair found in rooms R1 and R2 ends with
                            // "R1;R2".
                            List<Element> stairsInRoom = BIMCollectors.getStairsInRoom(doc, room.Id, -1);
                            string nbStairs = "";

                            if (stairsInRoom.Count > 0)
                            {
                                for (int i = 0; i < stairsInRoom.Count; i++)
                                {
                                    Element stair = stairsInRoom[i];
                                    SetSharedParameter(uiApp, stair, SharedParameter.prefix, "pit_ElementGUID", stair.UniqueId, SpecTypeId.String.Text, PITEveryChange, PITEveryChange);
                                    progress.Update();
                                    SetSharedParameter(uiApp, stair, SharedParameter.prefix, "pit_BuildingGUID", strBuildingGUID, SpecTypeId.String.Text, PITEveryChange, PITEveryChange);
                                    if (!nbStairs.Contains(stair.UniqueId))
                                    {
                                        nbStairs += stair.UniqueId;
                                        if (i < stairsInRoom.Count - 1) nbStairs += ";";
                                    }
                                    if (stair.ParametersMap.Contains("pit_RoomGUID"))
                                    {
                                        Parameter RoomGUID = stair.ParametersMap["pit_RoomGUID"];
                                        string AllRoomUids = RoomGUID.AsString();
                                        if (AllRoomUids == null) AllRoomUids = "";
                                        if (!AllRoomUids.Contains(room.UniqueId))
                                        {
                                            if (!AllRoomUids.Equals(""))
                                            {
                                                AllRoomUids = AllRoomUids + ";";
                                            }
                                            AllRoomUids = AllRoomUids + room.UniqueId;
                                            RoomGUID.Set(AllRoomUids);
                                        }
                                    }
                                    else
                                    {
                                        SetSharedParameter(uiApp, stair, SharedParameter.prefix, "pit_RoomGUID", room.UniqueId, SpecTypeId.String.Text, PITEveryChange, true);
                                    }
                                }
                                SetSharedParameter(uiApp, room, SharedParameter.prefix, "pit_pit_ElementGUIDs", nbStairs, SpecTypeId.String.Text, PITEveryChange, true);
                            }
                            // The room's stair id list is passed to roomCAD_Data, and that list is
                            // empty for rooms without stairs.
                            SetSharedParameter(uiApp, room, SharedParameter.prefix, "pit_CAD_Data", BIMCollectors.roomCAD_Data(room, SpatialElementBoundaryLocation.Center, nbStairs), SpecTypeId.String.Text, PITEveryChange, PITEveryChange);
                        }
                    }
                    progress.Update();

                    foreach (FamilyInstance window in windows)
                    {
                        string uuidElement = window.UniqueId;
                        SetSharedParameter(uiApp, window, SharedParameter.prefix, "pit_ElementGUID", uuidElement, SpecTypeId.String.Text, PITEveryChange, PITEveryChange);
                        progress.Update();

                        // Room and host links are written only for rooms and hosts that are not
                        // null and have a non-empty UniqueId.
                        if (window.Room is not null && !window.Room.UniqueId.Equals(""))
                            SetSharedParameter(uiApp, window, SharedParameter.prefix, "pit_RoomGUID", window.Room.UniqueId, SpecTypeId.String.Text, PITEveryChange, PITEveryChange);
                        if (window.ToRoom is not null && !window.ToRoom.UniqueId.Equals(""))
                            SetSharedParameter(uiApp, window, SharedParameter.prefix, "pit_ToRoomGUID", window.ToRoom.UniqueId, SpecTypeId.String.Text, PITEveryChange, PITEveryChange);
                        if (window.FromRoom is not null && !window.FromRoom.UniqueId.Equals(""))
                            SetSharedParameter(uiApp, window, SharedParameter.prefix, "pit_FromRoomGUID", window.FromRoom.UniqueId, SpecTypeId.String.Text, PITEveryChange, PITEveryChange);
                        if (window.Host is not null && !window.Host.UniqueId.Equals(""))
                            SetSharedParameter(uiApp, window, SharedParameter.prefix, "pit_HostGUID", window.Host.UniqueId, SpecTypeId.String.Text, PITEveryChange, PITEveryChange);

                        if (window.Category.Id.Value.Equals((long)BuiltInCategory.OST_Windows))
                        {
                            Parameter paramHeight = window.get_Parameter(BuiltInParameter.FAMILY_HEIGHT_PARAM);
                            Parameter paramSillHeight = window.get_Parameter(BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM);
                            Parameter paramHeadHeight = window.get_Parameter(BuiltInParameter.INSTANCE_HEAD_HEIGHT_PARAM);
                            Parameter paramWidth = window.get_Parameter(BuiltInParameter.FAMILY_WIDTH_PARAM);
                            Parameter paramBaseElevation = window.get_Parameter(BuiltInParameter.INSTANCE_ELEVATION_PARAM);
                            Parameter paramTopElevation = window.get_Parameter(BuiltInParameter.WALL_TOP_ELEV);
                        }
                        progress.Update();
                    }

                    foreach (FamilyInstance door in doors)
                    {
                        string uuidElement = door.UniqueId;
                        SetSharedParameter(uiApp, door, SharedParameter.prefix, "pit_ElementGUID", uuidElement, SpecTypeId.String.Text, PITEveryChange, PITEveryChange);
                        progress.Update();

                        if (door.Room is not null && !door.Room.UniqueId.Equals(""))
                            SetSharedParameter(uiApp, door, SharedParameter.prefix, "pit_RoomGUID", door.Room.UniqueId, SpecTypeId.String.Text, PITEveryChange, PITEveryChange);
                        if (door.ToRoom is not null && !door.ToRoom.UniqueId.Equals(""))
                            SetSharedParameter(uiApp, door, SharedParameter.prefix, "pit_ToRoomGUID", door.ToRoom.UniqueId, SpecTypeId.String.Text, PITEveryChange, PITEveryChange);
                        if (door.FromRoom is not null && !door.FromRoom.UniqueId.Equals(""))
                            SetSharedParameter(uiApp, door, SharedParameter.prefix, "pit_FromRoomGUID", door.FromRoom.UniqueId, SpecTypeId.String.Text, PITEveryChange, PITEveryChange);
                        if (door.Host is not null && !door.Host.UniqueId.Equals(""))
                            SetSharedParameter(uiApp, door, SharedParameter.prefix, "pit_HostGUID", door.Host.UniqueId, SpecTypeId.String.Text, PITEveryChange, PITEveryChange);
                    }

                    foreach (Wall wall in walls)
                    {
                        SetSharedParameter(uiApp, wall, SharedParameter.prefix, "pit_ElementGUID", wall.UniqueId, SpecTypeId.String.Text, PITEveryChange, PITEveryChange);
                        progress.Update();
                        SetSharedParameter(uiApp, wall, SharedParameter.prefix, "pit_BuildingGUID", strBuildingGUID, SpecTypeId.String.Text, PITEveryChange, PITEveryChange);
                        progress.Update();
                    }

                    // Runs after the room loop, so each stair's pit_RoomGUID already lists its
                    // rooms, which are wrapped as ROOMKEYS(...) for elementCAD_Data.
                    foreach (Element stair in stairs)
                    {
                        progress.Update();
                        string roomAndAreas = "";
                        if (stair.ParametersMap.Contains("pit_RoomGUID"))
                        {
                            Parameter param = stair.ParametersMap["pit_RoomGUID"];
                            roomAndAreas = "ROOMKEYS(" + param.AsString() + ")";
                        }
                        SetSharedParameter(uiApp, stair, SharedParameter.prefix, "pit_CAD_Data", BIMCollectors.elementCAD_Data(stair, roomAndAreas), SpecTypeId.String.Text, true, true);
                    }

                    // The markers read by PreparationBeforeSaveDate are written last. Here true is
                    // stored as 1 in the Yes/No parameter through SetSharedParameter's integer
                    // branch.
                    SetSharedParameter(uiApp, projectInfo, SharedParameter.prefix, "pit_HasSharedParameter", true, SpecTypeId.Boolean.YesNo, PITEveryChange, PITEveryChange);
                    SetSharedParameter(uiApp, projectInfo, SharedParameter.prefix, "pit_SharedParameterSetOn", DateTime.Now.ToString(), SpecTypeId.String.Text, PITEveryChange, PITEveryChange);

                    t.Commit();
                }
                return true;
            }
            catch (Exception)
            {
                // The dialog is closed here only on failure.
                if (progress is not null)
                {
                    progress.Close();
                }
                return false;
            }
        }

        /// <summary>
        /// Prepares the active model for the exchange in its own transaction and saves the document
        /// on success. It ensures project-level building and real-estate GUIDs and a GUID per
        /// level, records which rooms each stair touches, writes CAD data for rooms and stairs, and
        /// stamps the configuration markers. Definitions it creates are not user-modifiable, and
        /// most are visible because PITEveryChange is true, while pit_CAD_Data is created hidden.
        /// On an exception only the current transaction is rolled back.
        /// </summary>
        public static bool PrepareModellForFMExchange(UIApplication uiApp)
        {
            bool PITEveryChange = true;

            Autodesk.Revit.ApplicationServices.Application rvtApp = uiApp.Application;
            Autodesk.Revit.DB.Document doc = uiApp.ActiveUIDocument.Document;

            Transaction t = new Transaction(doc);

            try
            {
                t.Start("PrepareModellForFMExchange");

                // If the shared parameter file cannot be set, the empty transaction is committed,
                // the document is saved anyway, and the method still reports true.
                if (!SetSharedParameterFile(uiApp))
                {
                    t.Commit();
                    doc.Save();
                    return true;
                }

                ProjectInfo projectInfo = BIMCollectors.getProjectInfo(doc);

                string strBuildingGUID = "";
                string strRealEstateGUID = "";
                if (projectInfo.ParametersMap.Contains("pit_BuildingGUID"))
                {
                    strBuildingGUID = projectInfo.GetParameters("pit_BuildingGUID")[0].AsString();
                }
                if (projectInfo.ParametersMap.Contains("pit_RealEstateGUID"))
                {
                    strRealEstateGUID = projectInfo.GetParameters("pit_RealEstateGUID")[0].AsString();
                }
                // A missing building GUID is derived from the SHA-1 of the model path, cut to 16
                // bytes, so the same path always yields the same GUID.
                if (string.IsNullOrEmpty(strBuildingGUID))
                {
                    byte[] hash;
                    // set the GUID deterministically
                    using (var cryptoProvider = new SHA1CryptoServiceProvider())
                    {
                        hash = cryptoProvider.ComputeHash(Encoding.UTF8.GetBytes(doc.PathName));
                    }
                    Array.Resize(ref hash, 16);
                    strBuildingGUID = new Guid(hash).ToString();
                    SetSharedParameter(uiApp, projectInfo, SharedParameter.prefix, "pit_BuildingGUID", strBuildingGUID, SpecTypeId.String.Text, false, PITEveryChange);
                    doc.Regenerate();
                    // Committing here and starting a new transaction with the same name keeps the
                    // new GUID even if a later step fails and the current transaction is rolled
                    // back.
                    t.Commit();
                    t = new Transaction(doc);
                    t.Start("PrepareModellForFMExchange");
                }
                if (string.IsNullOrEmpty(strRealEstateGUID))
                {
                    // Unlike the building and level GUIDs, the real-estate GUID is random, so it
                    // differs each time one has to be created.
                    strRealEstateGUID = System.Guid.NewGuid().ToString();
                    SetSharedParameter(uiApp, projectInfo, SharedParameter.prefix, "pit_RealEstateGUID", strRealEstateGUID, SpecTypeId.String.Text, false, PITEveryChange);
                    doc.Regenerate();
                    t.Commit();
                    t = new Transaction(doc);
                    t.Start("PrepareModellForFMExchange");
                }

                List<Level> levels = BIMCollectors.getLevels(doc);
                List<Element> stairs = BIMCollectors.getStairs(doc);

                foreach (Level level in levels)
                {
                    string uuidLevel = "";

                    if (level.ParametersMap.Contains("pit_LevelGUID"))
                    {
                        uuidLevel = level.GetParameters("pit_LevelGUID")[0].AsString();
                    }
                    if (string.IsNullOrEmpty(uuidLevel))
                    {
                        byte[] hash;
                        // set the GUID deterministically
                        using (var cryptoProvider = new SHA1CryptoServiceProvider())
                        {
                            // Hashing the path together with the level's UniqueId gives each level
                            // its own GUID, which stays the same for the same file path.
                            hash = cryptoProvider.ComputeHash(Encoding.UTF8.GetBytes(doc.PathName + level.UniqueId));
                        }
                        Array.Resize(ref hash, 16);
                        uuidLevel = new Guid(hash).ToString();
                        SetSharedParameter(uiApp, level, SharedParameter.prefix, "pit_LevelGUID", uuidLevel, SpecTypeId.String.Text, false, PITEveryChange);
                        doc.Regenerate();
                        t.Commit();
                        t = new Transaction(doc);
                        t.Start("PrepareModellForFMExchange");
                    }

                    List<Autodesk.Revit.DB.Architecture.Room> rms = BIMCollectors.getRoomsInLevel(doc, level.Id);

                    foreach (Autodesk.Revit.DB.Architecture.Room room in rms)
                    {
                        string uuidRoom = room.UniqueId;

                        List<Element> stairsInRoom = BIMCollectors.getStairsInRoom(doc, room.Id, -1);
                        string strStairGUIDs = "";

                        if (stairsInRoom.Count > 0)
                        {
                            // For each stair, its UniqueId is added once to the room's
                            // semicolon-separated list. The room's UniqueId is appended to the
                            // stair's pit_ConnectedRooms unless it is already present. Example: a
                            // stair found in rooms R1 and then R2 ends with "R1;R2".
                            for (int i = 0; i < stairsInRoom.Count; i++)
                            {
                                Element stair = stairsInRoom[i];

                                if (!strStairGUIDs.Contains(stair.UniqueId))
                                {
                                    strStairGUIDs += stair.UniqueId;
                                    if (i < stairsInRoom.Count - 1) strStairGUIDs += ";";
                                }
                                if (stair.ParametersMap.Contains("pit_ConnectedRooms"))
                                {
                                    Parameter RoomGUID = stair.ParametersMap["pit_ConnectedRooms"];
                                    string AllRoomUids = RoomGUID.AsString();
                                    if (AllRoomUids == null) AllRoomUids = "";
                                    if (!AllRoomUids.Contains(room.UniqueId))
                                    {
                                        if (!AllRoomUids.Equals(""))
                                        {
                                            AllRoomUids = AllRoomUids + ";";
                                        }
                                        AllRoomUids = AllRoomUids + room.UniqueId;
                                    }
                                    // Set also runs when the room was already listed, writing the
                                    // unchanged value back.
                                    RoomGUID.Set(AllRoomUids);
                                }
                                else
                                {
                                    // The first room found creates and binds pit_ConnectedRooms on
                                    // the stair as a visible parameter that is not
                                    // user-modifiable.
                                    SetSharedParameter(uiApp, stair, SharedParameter.prefix, "pit_ConnectedRooms", room.UniqueId, SpecTypeId.String.Text, false, true);
                                }
                            }
                        }
                        SetSharedParameter(uiApp, room, SharedParameter.prefix, "pit_CAD_Data", BIMCollectors.roomCAD_Data(room, SpatialElementBoundaryLocation.Center, strStairGUIDs), SpecTypeId.String.Text, false, false);
                    }
                }

                // Must follow the room loop, because pit_ConnectedRooms is complete only after
                // every room has been visited. Its value is wrapped as ROOMKEYS(...) for
                // elementCAD_Data.
                foreach (Element stair in stairs)
                {
                    string roomAndAreas = "";
                    if (stair.ParametersMap.Contains("pit_ConnectedRooms"))
                    {
                        Parameter param = stair.ParametersMap["pit_ConnectedRooms"];
                        roomAndAreas = "ROOMKEYS(" + param.AsString() + ")";
                    }
                    SetSharedParameter(uiApp, stair, SharedParameter.prefix, "pit_CAD_Data", BIMCollectors.elementCAD_Data(stair, roomAndAreas), SpecTypeId.String.Text, false, false);
                }

                // These markers are what PreparationBeforeSaveDate and isFirstFMExchange look for.
                // They are written visible because PITEveryChange is true.
                SetSharedParameter(uiApp, projectInfo, SharedParameter.prefix, "pit_HasSharedParameter", true, SpecTypeId.Boolean.YesNo, false, PITEveryChange);
                SetSharedParameter(uiApp, projectInfo, SharedParameter.prefix, "pit_SharedParameterSetOn", DateTime.Now.ToString(), SpecTypeId.String.Text, false, PITEveryChange);

                doc.Regenerate();
                t.Commit();

                // The save happens after pit_SharedParameterSetOn was stamped, so the file's write
                // time is not earlier than that stored time.
                doc.Save();

                return true;
            }
            catch (Exception)
            {
                // Only the transaction that is still open is rolled back, and GUID writes
                // committed earlier stay in the document. HasStarted covers the case where Start
                // itself threw.
                if (t.HasStarted()) t.RollBack();
                return false;
            }
        }
    }

}
