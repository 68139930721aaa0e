/*
 * Runs a Revit WinForms dialog in which the user picks, in a fixed order, an area scheme, then a
 * level, then a room parameter to group by, and optionally a reference value and filter rule. Each
 * combo box is filled from the active document as a sorted key/value list with a blank first
 * entry. Its SelectedIndexChanged handler copies the chosen key and text into fields and fills the
 * next combo box. butOK_Enabler runs after each step and enables OK only when scheme, level and
 * parameter are all set. The caller reads the results from the read-only properties once the form
 * has closed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;

namespace PlatformUtilsMgd
{
    /// <summary>
    /// Dialog for creating area plans:
    /// - AreaScheme / Level item data
    /// - grouping parameter of the rooms
    /// - Parameter filter (rules + refValue)
    /// </summary>
    public class CreateAreaPlan : System.Windows.Forms.Form
    {
        // Revit context
        private readonly UIApplication uiApp;
        private readonly Autodesk.Revit.ApplicationServices.Application rvtApp;
        private readonly Document rvtDoc;
        private readonly Autodesk.Revit.DB.View rvtView;

        // Output values
        private int levelId;
        private string levelName;

        /// <summary>
        /// The key -1 marks the blank entry and 0 asks for a new scheme. Until a scheme is picked
        /// the field keeps its default 0, which butOK_Enabler also treats as nothing chosen.
        /// </summary>
        private long areaschemaId;
        /// <summary>
        /// Set only by the key-0 path in cobAreaSchema_SelectedIndexChanged, which also closes the
        /// form right away.
        /// </summary>
        public bool CreateNewAreaScheme { get; private set; }
        
        private string areaschemaName;

        /// <summary>
        /// Empty until a parameter is picked. With chkPitOnly checked it holds a shared-parameter
        /// GUID string; otherwise it holds the string form of the parameter's ElementId.
        /// </summary>
        private string parameterId;
        private string parameterName;
        /// <summary>
        /// Reference value for the filter, taken either from a picked entry in cobParameterLabel or
        /// from text typed into it.
        /// </summary>
        private string parameterSearch;

        /// <summary>
        /// Copied from chkIsolate only when OK is clicked.
        /// </summary>
        private bool isolateElements;

        // filter rule from ComboBox item
        private BIMCollectors.ParameterFilterRuleType ruleType;

        // controls
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ComboBox cobParameter;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button butOK;
        private System.Windows.Forms.ComboBox cobLevels;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cobParameterLabel;
        private System.Windows.Forms.ComboBox cobFilterRules;
        private System.Windows.Forms.CheckBox chkIsolate;
        private System.Windows.Forms.CheckBox chkPitOnly;
        private System.Windows.Forms.ComboBox cobAreaSchema;
        private System.Windows.Forms.Label label4;

        public string AreaschemaName
        {
            get
            {
                return areaschemaName;
            }
        }
        
        public long AreaschemaId
        {
            get
            {
                return areaschemaId;
            }
        }
        
        public bool IsolateElements
        {
            get
            {
                return isolateElements;
            }
        }
        
        /// <summary>
        /// Public setter, so a caller can preset or override the rule; the combo handler also
        /// writes it.
        /// </summary>
        public BIMCollectors.ParameterFilterRuleType RuleType
        {
            get { return ruleType; }
            set { ruleType = value; }
        }
        
        public string ParameterSearch
        {
            get {
                return parameterSearch;
            }
        }

        public int LevelId
        {
            get { return levelId; }
        }

        public string LevelName
        {
            get { return levelName; }
        }
        
        public string ParameterId
        {
            get { return parameterId; }
        }
      
        public string ParameterName
        {
            get { return parameterName; }
        }
        /// <summary>
        /// Replaces the designer's fixed German texts with localized strings looked up by key. It
        /// must run after InitializeComponent, because the labels and checkboxes are created there.
        /// </summary>
        private void CorrectUIString()
        {
            label1.Text = UILanguageStrings.GetUiString("UICAP_GroupBy");
            label2.Text = UILanguageStrings.GetUiString("UICAP_Level");
            label3.Text = UILanguageStrings.GetUiString("UICAP_RefValue");
            label4.Text = UILanguageStrings.GetUiString("UICAP_AreaSchedule");
            chkIsolate.Text = UILanguageStrings.GetUiString("UICAP_AreaRestrict");
            chkPitOnly.Text = UILanguageStrings.GetUiString("UICAP_ParamRestrict");

            Text = UILanguageStrings.GetUiString("UICAP_AnalyseSelect");
            
        }
        
        /// <summary>
        /// InitializeComponent must come first so the controls exist. The Revit context must be
        /// stored before cobAreaSchema_Initialize, which queries rvtDoc.
        /// </summary>
        public CreateAreaPlan(UIApplication _uiApp)
        {
            InitializeComponent();

            CorrectUIString();

            // Set the Form Icon: 
            Icon = System.Drawing.Icon.ExtractAssociatedIcon(Assembly.GetExecutingAssembly().Location);

            // state init
            this.parameterId = "";
            this.parameterName = "";
            this.parameterSearch = "";
            this.levelId = -1;
            this.levelName = "";

            this.isolateElements = false;
            this.CreateNewAreaScheme = false;
            this.ruleType = BIMCollectors.ParameterFilterRuleType.EQUALS;

            // Get the Context
            uiApp = _uiApp;
            rvtDoc = uiApp.ActiveUIDocument.Document;
            rvtApp = rvtDoc.Application;

            rvtView = rvtDoc.ActiveView;

            // Builds one entry per enum name, with the enum value as key and its name as the shown
            // text. For example, EQUALS is listed as "EQUALS".
            var allFilterrules =
                new Dictionary<BIMCollectors.ParameterFilterRuleType, string>();

            foreach (var enumName in Enum.GetNames(typeof(BIMCollectors.ParameterFilterRuleType)))
            {
                var enumValue = (BIMCollectors.ParameterFilterRuleType)Enum.Parse(
                    typeof(BIMCollectors.ParameterFilterRuleType),
                    enumName
                );
                allFilterrules.Add(enumValue, enumName);
            }

            cobFilterRules.DataSource = new BindingSource(allFilterrules, null);
            cobFilterRules.ValueMember = "Key";
            cobFilterRules.DisplayMember = "Value";
            // Preselects EQUALS so the combo box matches the default already stored in ruleType.
            cobFilterRules.SelectedValue = BIMCollectors.ParameterFilterRuleType.EQUALS;
            cobFilterRules.Refresh();
            
            // AreaSchemas:
            cobAreaSchema_Initialize();
        }

        /// <summary>
        /// Lists every area scheme in the document under its ElementId value, adds a blank
        /// placeholder with key -1, and binds the list sorted by name. It ends with butOK_Enabler
        /// so the OK state matches the refreshed list.
        /// </summary>
        private void cobAreaSchema_Initialize()
        {
            var _areaSchemes = BIMCollectors.getElementsByCategoryId(rvtDoc, new ElementId(BuiltInCategory.OST_AreaSchemes)).Cast<AreaScheme>().ToList();

            Dictionary<long, string> _dictAreaSchemes = new Dictionary<long, string>();
            // The empty name sorts before any non-empty one, so after ordering the placeholder is
            // the first item.
            _dictAreaSchemes.Add(-1, "");
            foreach (AreaScheme _areaScheme in _areaSchemes)
            {
                _dictAreaSchemes.Add(_areaScheme.Id.Value, _areaScheme.Name);
            }

            var _dictAreaSchemesSorted = _dictAreaSchemes.OrderBy(entry => entry.Value).ToList();

            // Binding a BindingSource over KeyValuePair items makes SelectedItem a
            // KeyValuePair<long, string>, which the selection handler casts back.
            cobAreaSchema.DataSource = new BindingSource(_dictAreaSchemesSorted, null);
            cobAreaSchema.ValueMember = "Key";
            cobAreaSchema.DisplayMember = "Value";

            cobAreaSchema.Enabled = true;
            cobAreaSchema.Refresh();

            butOK_Enabler();
        }
        
        /// <summary>
        /// Stores the picked scheme and drives the next step. The key -1 leaves levels disabled, 0
        /// closes the dialog with a new-scheme request, and any other key fills the level list.
        /// </summary>
        private void cobAreaSchema_SelectedIndexChanged(object sender, EventArgs e)
        {
            var cb = (KeyValuePair<long, string>) cobAreaSchema.SelectedItem;
            this.areaschemaId = cb.Key;
            this.areaschemaName = cb.Value;

            // Disabled first, and enabled again only by cobLevels_Initialize for a real scheme.
            cobLevels.Enabled = false;
            
            // Marks the request for a new scheme and closes the dialog through the same path as
            // OK. It then rebinds the scheme list.
            if (areaschemaId == 0)
            {
                CreateNewAreaScheme = true;
                butOK_Click(sender, e);
                cobAreaSchema_Initialize();
            }
            
            if (areaschemaId != -1 && areaschemaId != 0)
            {
                cobLevels_Initialize();
            }

            butOK_Enabler();
        }

        /// <summary>
        /// Lists all levels of the document, whatever scheme was chosen, with a blank placeholder
        /// keyed -1 that sorts first.
        /// </summary>
        private void cobLevels_Initialize()
        {
            var _levels = BIMCollectors.getLevels(rvtDoc);

            Dictionary<long, string> dictlevels = new Dictionary<long, string>();
            dictlevels.Add(-1, "");
            foreach (Level _level in _levels)
            {
                dictlevels.Add(_level.Id.Value, _level.Name);
            }

            var sorteddictlevels = dictlevels
                                        .OrderBy(entry => entry.Value).ToList();

            cobLevels.DataSource = new BindingSource(sorteddictlevels, null);
            cobLevels.ValueMember = "Key";
            cobLevels.DisplayMember = "Value";

            cobLevels.Enabled = true;
            cobLevels.Refresh();
        }

        private void cobLevels_SelectedIndexChanged(object sender, EventArgs e)
        {
            var cb = (KeyValuePair<long, string>)cobLevels.SelectedItem;
            // The long key is narrowed to int; the -1 placeholder stays -1 after the cast.
            this.levelId = (int)cb.Key;
            this.levelName = cb.Value;

            // The parameter controls stay off unless a real level is picked; then the parameter
            // list is rebuilt and the pit option can be toggled.
            cobParameter.Enabled = false;
            chkPitOnly.Enabled = false;

            if (levelId != -1)
            {
                cobParameter_Initialize();
                chkPitOnly.Enabled = true;
            }

            butOK_Enabler();
        }

        /// <summary>
        /// Rebuilds the parameter list when the source switches between pit shared parameters and
        /// room parameters. Before a level is chosen there is nothing to rebuild.
        /// </summary>
        private void chkPitOnly_CheckedChanged(object sender, EventArgs e)
        {
            if (levelId != -1)
            {
                cobParameter_Initialize();
            }
        }

        /// <summary>
        /// Fills cobParameter from one of two sources, chosen by chkPitOnly. The first source is
        /// shared parameters of the "pit" group that are bound as instance parameters to rooms. The
        /// second is the parameters of the first room and of the first room type. Only the blank
        /// entry is listed if the shared-parameter file is not set or no level is chosen. It also
        /// disables the reference-value and isolate controls, since the old parameter choice no
        /// longer applies.
        /// </summary>
        private void cobParameter_Initialize()
        {
            Dictionary<string, string> dictparameters = new Dictionary<string, string>();
            dictparameters.Add("", "");

            cobParameter.Enabled = false;
            cobParameterLabel.Enabled = false;
            chkIsolate.Enabled = false;

            if (chkPitOnly.Checked)
            {
                // Checked before OpenSharedParameterFile, so the file is only opened when one is
                // configured.
                if (SharedParameter.SharedParameterFileIsSet(uiApp))
                {
                    // Open shared parameters
                    Autodesk.Revit.ApplicationServices.Application app = uiApp.Application;
                    DefinitionFile definitionFile = app.OpenSharedParameterFile();
                    
                    if (levelId != -1)
                    {
                        Category materialstand = rvtDoc.Settings.Categories.get_Item((BuiltInCategory.OST_Rooms));

                        var existingParameterBindingMap = rvtDoc.ParameterBindings;
                        
                        //  Take every parameter that is bound to the rooms category; a file without the
                        //  "pit" group (a model never prepared) gives none
                        foreach (ExternalDefinition extDef in definitionFile.Groups.get_Item("pit")?.Definitions ?? Enumerable.Empty<Definition>())
                        {
                            // A binding that is not an InstanceBinding becomes null through the as
                            // cast, so type bindings are skipped.
                            InstanceBinding instanceBinding = existingParameterBindingMap.get_Item(extDef) as InstanceBinding;

                            if(instanceBinding != null)
                            {
                                var bindingCategories = instanceBinding.Categories;
                                if (bindingCategories.Contains(materialstand))
                                {
                                    // Pit entries are keyed by GUID string, unlike the ElementId
                                    // keys used for room parameters below.
                                    dictparameters.Add(extDef.GUID.ToString(), extDef.Name);
                                }
                            }
                        }
                        cobParameter.Enabled = true;
                    }
                }
            }
            else
            {
                if (levelId != -1)
                {
                    // Attribute des ersten Elementes:
                    Category materialstand = rvtDoc.Settings.Categories.get_Item((BuiltInCategory.OST_Rooms));
                    // A project without rooms lists no room parameters. Parameters are read from
                    // the first room only, so parameters that other rooms carry are not listed.
                    Element _dummy = BIMCollectors.getElementsByCategoryId(rvtDoc, materialstand.Id).FirstOrDefault();

                    if (_dummy != null)
                    {
                        // Keys are the parameter ElementIds as strings, and the shown text is the
                        // definition name.
                        foreach (Parameter param in _dummy.ParametersMap)
                        {
                            dictparameters.Add(param.Id.ToString(), param.Definition.Name);
                        }
                    }

                    // Attribute des ersten ElementTypes:
                    var eltypes = BIMCollectors.getElementTypesByCategoryId(rvtDoc, materialstand.Id);

                    // The type parameters come from the first room element type found, when there
                    // is one.
                    if (eltypes.Count() > 0)
                    {
                        _dummy = eltypes.First();

                        foreach (Parameter param in _dummy.ParametersMap)
                        {
                            dictparameters.Add(param.Id.ToString(), param.Definition.Name);
                        }
                    }

                    cobParameter.Enabled = true;
                }
            }
            
            // Ordering by name puts the blank entry first, so no parameter is selected until the
            // user picks one.
            var sorteddictparameters = dictparameters
                                          .OrderBy(entry => entry.Value).ToList();

            cobParameter.DataSource = new BindingSource(sorteddictparameters, null);
            cobParameter.ValueMember = "Key";
            cobParameter.DisplayMember = "Value";

            cobParameter.Refresh();
        }

        /// <summary>
        /// For a chosen parameter, gathers every distinct non-empty value it has across all rooms
        /// into cobParameterLabel, then enables the isolate option. A blank choice disables that
        /// option.
        /// </summary>
        private void cobParameter_SelectedIndexChanged(object sender, EventArgs e)
        {
            var cb = (KeyValuePair<string, string>)cobParameter.SelectedItem;
            this.parameterId = cb.Key;
            this.parameterName = cb.Value;

            if (!parameterId.Equals(""))
            {
                // get all room elements in the project:
                List<Element> listWallElements = BIMCollectors.getElementsByCategoryId(rvtDoc, new ElementId(BuiltInCategory.OST_Rooms));

                // get the parameter key of the element
                Dictionary<int, string> dictLabels = new Dictionary<int, string>();
                int counter = 0;
                dictLabels.Add(counter, "");
                counter += 1;

                // get all unique parameters
                foreach (Element elem in listWallElements)
                {
                    // The value is looked up by the parameter's display name, not by the stored
                    // key, so the same lookup works for both GUID and ElementId keys.
                    var paramvalue = BIMCollectors.getParameterValueString(elem, this.parameterName);

                    if (paramvalue != null && !paramvalue.Equals(""))
                    {
                        // Keeps the first occurrence of each value under consecutive int keys
                        // after the blank key 0. For example, room values "A", "B", "A" and ""
                        // give {0:"", 1:"A", 2:"B"}.
                        if (!dictLabels.Values.Contains(paramvalue))
                        {
                            dictLabels.Add(counter, paramvalue);
                            counter += 1;
                        }
                    }
                }

                // The key type here is int, matching the cast in
                // cobParameterLabel_SelectedIndexChanged.
                cobParameterLabel.DataSource = new BindingSource(dictLabels, null);
                cobParameterLabel.ValueMember = "Key";
                cobParameterLabel.DisplayMember = "Value";

                cobParameterLabel.Refresh();

                chkIsolate.Enabled = true;

            }
            else
            {
                chkIsolate.Enabled = false;
            }
            
            butOK_Enabler();

        }


        /// <summary>
        /// The filter rule and reference value can only be edited while isolation is checked.
        /// </summary>
        private void chkIsolate_CheckedChanged(object sender, EventArgs e)
        {
            if (chkIsolate.Checked)
            {
                cobFilterRules.Enabled = true;
                cobParameterLabel.Enabled = true;
            }
            else
            {
                cobFilterRules.Enabled = false;
                cobParameterLabel.Enabled = false;
            }

            butOK_Enabler();

        }

        /// <summary>
        /// Requires a real scheme (neither -1 nor 0), a real level (not -1) and a non-empty
        /// parameter key. The isolate option and reference value do not affect it.
        /// </summary>
        private void butOK_Enabler()
        {
            if (areaschemaId != -1 && areaschemaId != 0 && levelId != -1 && !parameterId.Equals(""))
            {
                butOK.Enabled = true;
            }
            else
            {
                butOK.Enabled = false;
            }
            butOK.Refresh();
        }
        
        /// <summary>
        /// Only isolateElements is captured here; the other results were already stored by the
        /// selection handlers.
        /// </summary>
        private void butOK_Click(object sender, EventArgs e)
        {
            isolateElements = chkIsolate.Checked;

            Close();
        }

        /// <summary>
        /// Only the text is kept; the int key is just the list position built in
        /// cobParameter_SelectedIndexChanged.
        /// </summary>
        private void cobParameterLabel_SelectedIndexChanged(object sender, EventArgs e)
        {
            var cb = (KeyValuePair<int, string>)cobParameterLabel.SelectedItem;
            this.parameterSearch = cb.Value;

        }

        /// <summary>
        /// Wired to the form's Load event in InitializeComponent and does nothing.
        /// </summary>
        private void InkAreaDialog_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Cast matches the Dictionary&lt;ParameterFilterRuleType, string&gt; bound in the
        /// constructor.
        /// </summary>
        private void cobFilterRules_SelectedIndexChanged(object sender, EventArgs e)
        {
            var cb = (KeyValuePair<BIMCollectors.ParameterFilterRuleType, string>)cobFilterRules.SelectedItem;
            this.ruleType = cb.Key;
        }

        /// <summary>
        /// Typed text replaces the stored reference value, so a value not found in any room can
        /// still be entered.
        /// </summary>
        private void cobParameterLabel_TextUpdate(object sender, EventArgs e)
        {
            parameterSearch = cobParameterLabel.Text;
        }

        /// <summary>
        /// Disposes the designer container before the base form releases its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the controls. Every input except the scheme combo starts disabled
        /// and is enabled step by step by the handlers. chkPitOnly starts checked, so the pit
        /// source is used by default.
        /// </summary>
        private void InitializeComponent()
        {
            this.cobParameter = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.butOK = new System.Windows.Forms.Button();
            this.cobLevels = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.cobParameterLabel = new System.Windows.Forms.ComboBox();
            this.cobFilterRules = new System.Windows.Forms.ComboBox();
            this.chkIsolate = new System.Windows.Forms.CheckBox();
            this.chkPitOnly = new System.Windows.Forms.CheckBox();
            this.cobAreaSchema = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // cobParameter
            // 
            this.cobParameter.Enabled = false;
            this.cobParameter.FormattingEnabled = true;
            this.cobParameter.Location = new System.Drawing.Point(128, 110);
            this.cobParameter.Margin = new System.Windows.Forms.Padding(2);
            this.cobParameter.Name = "cobParameter";
            this.cobParameter.Size = new System.Drawing.Size(300, 21);
            this.cobParameter.TabIndex = 0;
            this.cobParameter.SelectedIndexChanged += new System.EventHandler(this.cobParameter_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(7, 113);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(89, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Gruppieren nach:";
            // 
            // butOK
            // 
            this.butOK.Enabled = false;
            this.butOK.Location = new System.Drawing.Point(9, 196);
            this.butOK.Margin = new System.Windows.Forms.Padding(2);
            this.butOK.Name = "butOK";
            this.butOK.Size = new System.Drawing.Size(419, 19);
            this.butOK.TabIndex = 2;
            this.butOK.Text = "OK";
            this.butOK.UseVisualStyleBackColor = true;
            this.butOK.Click += new System.EventHandler(this.butOK_Click);
            // 
            // cobLevels
            // 
            this.cobLevels.Enabled = false;
            this.cobLevels.FormattingEnabled = true;
            this.cobLevels.Location = new System.Drawing.Point(128, 58);
            this.cobLevels.Margin = new System.Windows.Forms.Padding(2);
            this.cobLevels.Name = "cobLevels";
            this.cobLevels.Size = new System.Drawing.Size(300, 21);
            this.cobLevels.TabIndex = 4;
            this.cobLevels.SelectedIndexChanged += new System.EventHandler(this.cobLevels_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(7, 61);
            this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(41, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Ebene:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(8, 166);
            this.label3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(79, 13);
            this.label3.TabIndex = 7;
            this.label3.Text = "Vergleichswert:";
            // 
            // cobParameterLabel
            // 
            this.cobParameterLabel.Enabled = false;
            this.cobParameterLabel.FormattingEnabled = true;
            this.cobParameterLabel.Location = new System.Drawing.Point(256, 162);
            this.cobParameterLabel.Margin = new System.Windows.Forms.Padding(2);
            this.cobParameterLabel.Name = "cobParameterLabel";
            this.cobParameterLabel.Size = new System.Drawing.Size(172, 21);
            this.cobParameterLabel.TabIndex = 6;
            this.cobParameterLabel.SelectedIndexChanged += new System.EventHandler(this.cobParameterLabel_SelectedIndexChanged);
            this.cobParameterLabel.TextUpdate += new System.EventHandler(this.cobParameterLabel_TextUpdate);
            // 
            // cobFilterRules
            // 
            this.cobFilterRules.Enabled = false;
            this.cobFilterRules.FormattingEnabled = true;
            this.cobFilterRules.Location = new System.Drawing.Point(128, 162);
            this.cobFilterRules.Name = "cobFilterRules";
            this.cobFilterRules.Size = new System.Drawing.Size(123, 21);
            this.cobFilterRules.TabIndex = 8;
            this.cobFilterRules.SelectedIndexChanged += new System.EventHandler(this.cobFilterRules_SelectedIndexChanged);
            // 
            // chkIsolate
            // 
            this.chkIsolate.AutoSize = true;
            this.chkIsolate.Enabled = false;
            this.chkIsolate.Location = new System.Drawing.Point(130, 141);
            this.chkIsolate.Margin = new System.Windows.Forms.Padding(2);
            this.chkIsolate.Name = "chkIsolate";
            this.chkIsolate.Size = new System.Drawing.Size(190, 17);
            this.chkIsolate.TabIndex = 9;
            this.chkIsolate.Text = "Nur bestimmte Flächen ausweisen:";
            this.chkIsolate.UseVisualStyleBackColor = true;
            this.chkIsolate.CheckedChanged += new System.EventHandler(this.chkIsolate_CheckedChanged);
            // 
            // chkPitOnly
            // 
            this.chkPitOnly.AutoSize = true;
            this.chkPitOnly.Checked = true;
            this.chkPitOnly.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkPitOnly.Enabled = false;
            this.chkPitOnly.Location = new System.Drawing.Point(130, 90);
            this.chkPitOnly.Margin = new System.Windows.Forms.Padding(2);
            this.chkPitOnly.Name = "chkPitOnly";
            this.chkPitOnly.Size = new System.Drawing.Size(156, 17);
            this.chkPitOnly.TabIndex = 10;
            this.chkPitOnly.Text = "nur pit Parameter / Attribute";
            this.chkPitOnly.UseVisualStyleBackColor = true;
            this.chkPitOnly.CheckedChanged += new System.EventHandler(this.chkPitOnly_CheckedChanged);
            // 
            // cobAreaSchema
            // 
            this.cobAreaSchema.Enabled = false;
            this.cobAreaSchema.FormattingEnabled = true;
            this.cobAreaSchema.Location = new System.Drawing.Point(127, 23);
            this.cobAreaSchema.Name = "cobAreaSchema";
            this.cobAreaSchema.Size = new System.Drawing.Size(300, 21);
            this.cobAreaSchema.TabIndex = 11;
            this.cobAreaSchema.SelectedIndexChanged += new System.EventHandler(this.cobAreaSchema_SelectedIndexChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 23);
            this.label4.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(85, 13);
            this.label4.TabIndex = 12;
            this.label4.Text = "Flächenschema:";
            // 
            // CreateAreaPlan
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(438, 222);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.cobAreaSchema);
            this.Controls.Add(this.chkPitOnly);
            this.Controls.Add(this.chkIsolate);
            this.Controls.Add(this.cobFilterRules);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.cobParameterLabel);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cobLevels);
            this.Controls.Add(this.butOK);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cobParameter);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CreateAreaPlan";
            this.Text = "Analysieren & Selektieren";
            this.Load += new System.EventHandler(this.InkAreaDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
