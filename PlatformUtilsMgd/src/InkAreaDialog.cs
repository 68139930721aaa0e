/*
 * A Windows Forms dialog in which the user picks a Revit category, then one of its parameters and
 * a label parameter, and the choices are left in the public properties for the caller to read
 * after the dialog closes. The constructor fills the category list. Choosing a category rebuilds
 * both parameter lists from one sorted list. Choosing a parameter copies its index to the label
 * list, and the OK button is enabled only once both a category and a parameter are set. The "pit
 * only" checkbox limits categories to those binding shared parameters, and parameters to
 * definitions in the shared parameter file's "pit" group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;

namespace PlatformUtilsMgd
{
    public partial class InkAreaDialog : System.Windows.Forms.Form
    {
        private UIApplication uiApp;
        private Autodesk.Revit.ApplicationServices.Application rvtApp;
        private Document rvtDoc;
        private Autodesk.Revit.DB.View rvtView;
        /// <summary>
        /// -1 means no category is chosen and matches the blank entry that cobCategories_Initialize
        /// adds.
        /// </summary>
        private long categoryId;
        private string categoryName;
        private bool useAVF;
        /// <summary>
        /// Empty means no parameter is chosen; in pit mode the key is a shared parameter GUID
        /// string, otherwise a Parameter Id string.
        /// </summary>
        private string parameterId;
        private string parameterName;
        private string parameterLabel;

        public string ParameterLabel
        {
            get { return this.parameterLabel; }
            set { this.parameterLabel = value; }
        }
        public long CategoryId
        {
            get { return this.categoryId; }
            set { this.categoryId = value; }
        }
        public string CategoryName
        {
            get { return this.categoryName; }
            set { this.categoryName = value; }
        }
        public bool UseAVF
        {
            get { return this.useAVF; }
            set { this.useAVF = value; }
        }
        public string ParameterId
        {
            get { return this.parameterId; }
            set { this.parameterId = value; }
        }
        public string ParameterName
        {
            get { return this.parameterName; }
            set { this.parameterName = value; }
        }


        /// <summary>
        /// Replaces the designer's fixed captions with strings looked up by key through
        /// UILanguageStrings.
        /// </summary>
        private void CorrectUIString()
        {
            label1.Text = UILanguageStrings.GetUiString("UIIA_ParameterAttribute");
            chkUseAVF.Text = UILanguageStrings.GetUiString("UIIA_AVFVisualisation");
            label2.Text = UILanguageStrings.GetUiString("UIIA_CategoryClass");
            label3.Text = UILanguageStrings.GetUiString("UIIA_Label");
            chkPitOnly.Text = UILanguageStrings.GetUiString("UIIA_OnlyPitClassAtts");
            this.Text = UILanguageStrings.GetUiString("UIIA_AnalyseVisualise");
        }
        public InkAreaDialog(UIApplication _uiApp)
        {
            InitializeComponent();
            CorrectUIString();
            this.Icon = Icon.ExtractAssociatedIcon(Assembly.GetExecutingAssembly().Location);
            // These defaults mean "nothing selected"; butOK_Enabler tests exactly -1 and "".
            parameterId = "";
            parameterName = "";
            parameterLabel = "";
            categoryId = -1;
            categoryName = "";
            this.uiApp = _uiApp;
            rvtDoc = uiApp.ActiveUIDocument.Document;
            rvtApp = rvtDoc.Application;
            rvtView = rvtDoc.ActiveView;
            // Must come after rvtDoc is set, since filling the list reads
            // rvtDoc.Settings.Categories.
            cobCategories_Initialize();
        }
        
        private void cobCategories_Initialize()
        {
            // Key -1 with an empty name is the blank "no choice" entry; sorting by name puts it
            // first, because the empty string sorts before any other name.
            Dictionary<long, string> categories = new Dictionary<long, string>();
            categories.Add(-1, "");
            foreach (Category ct in rvtDoc.Settings.Categories)
            {
                // In pit mode a category is kept only if it allows bound parameters and
                // SharedParameter.CategoryBindsSharedParameter accepts it.
                if (chkPitOnly.Checked)
                {
                    if (ct.AllowsBoundParameters)
                    {
                        if ( SharedParameter.CategoryBindsSharedParameter(uiApp, ct) )
                            categories.Add(ct.Id.Value, ct.Name);
                    }
                }
                else
                {
                    categories.Add(ct.Id.Value, ct.Name);
                }
            }
            // The items are KeyValuePair<long,string>, so "Key"/"Value" map the pair's properties,
            // and cobCategories_SelectedIndexChanged casts SelectedItem back to that type.
            var sortedCategories = categories.OrderBy(entry => entry.Value).ToList();
            cobCategories.DataSource = new BindingSource(sortedCategories, null);
            cobCategories.ValueMember = "Key";
            cobCategories.DisplayMember = "Value";
            cobCategories.Refresh();
        }

        /// <summary>
        /// Both parameter combos stay disabled with only the blank entry unless a category is
        /// chosen and, in pit mode, a shared parameter file is set.
        /// </summary>
        private void cobParameter_Initialize()
        {
            // parameter: property or parameter
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("", "");
            cobParameter.Enabled = false;
            cobParameterLabel.Enabled = false;
            if (chkPitOnly.Checked)
            {
                if (SharedParameter.SharedParameterFileIsSet(uiApp) == true)
                {
                    Autodesk.Revit.ApplicationServices.Application rvtApp = uiApp.Application;
                    DefinitionFile df = rvtApp.OpenSharedParameterFile();
                    if (categoryId != -1)
                    {
                        // The category is found by its display name, not by categoryId.
                        Category ct = rvtDoc.Settings.Categories[categoryName];
                        BindingMap bm = rvtDoc.ParameterBindings;
                        // Only definitions in the group named "pit" are checked; a definition with
                        // no binding or a non-instance binding gives null here and is skipped.
                        foreach (ExternalDefinition ed in df.Groups["pit"].Definitions)
                        {
                            InstanceBinding ib = bm[ed] as InstanceBinding;
                            if (ib != null)
                            {
                                if (ib.Categories.Contains(ct))
                                {
                                    parameters.Add(ed.GUID.ToString(), ed.Name);
                                }
                            }
                        }
                        cobParameter.Enabled = true;
                        cobParameterLabel.Enabled = true;
                    }
                }
            }
            else
            {
                if (categoryId != -1)
                {
                    Category ct = rvtDoc.Settings.Categories[categoryName];
                    // Outside pit mode, parameters come from the first element instance and then
                    // the first element type of the category. The ContainsKey checks drop repeated
                    // ids, so the first name seen wins. A category with no elements leaves only
                    // the blank entry, but the combos are still enabled.
                    List<Element> elements = BIMCollectors.getElementsByCategoryId(rvtDoc, ct.Id);
                    if (Enumerable.Count(elements) > 0)
                    {
                        Element e = Enumerable.First(elements);
                        foreach (Parameter pm in e.ParametersMap)
                        {
                            if (!parameters.ContainsKey(pm.Id.ToString()))
                                parameters.Add(pm.Id.ToString(), pm.Definition.Name);
                        }
                    }
                    elements = BIMCollectors.getElementTypesByCategoryId(rvtDoc, ct.Id);
                    if (Enumerable.Count(elements) > 0)
                    {
                        Element e = Enumerable.First(elements);
                        foreach (Parameter pm in e.ParametersMap)
                        {
                            if (!parameters.ContainsKey(pm.Id.ToString()))
                                parameters.Add(pm.Id.ToString(), pm.Definition.Name);
                        }
                    }
                    cobParameter.Enabled = true;
                    cobParameterLabel.Enabled = true;
                }
            }
            // Both combos get the same sorted list in separate BindingSources, so their positions
            // are independent but their order matches. cobParameter_SelectedIndexChanged relies on
            // this when it copies an index from one combo to the other.
            var sortedParameters = parameters.OrderBy(entry => entry.Value).ToList();
            cobParameter.DataSource = new BindingSource(sortedParameters, null);
            cobParameter.ValueMember = "Key";
            cobParameter.DisplayMember = "Value";
            cobParameter.Refresh();
            cobParameterLabel.DataSource = new BindingSource(sortedParameters, null);
            cobParameterLabel.ValueMember = "Key";
            cobParameterLabel.DisplayMember = "Value";
            cobParameterLabel.Refresh();
        }

        private void butOK_Enabler()
        {
            // Choosing the blank entry in either list sets -1 or "", which disables OK and the AVF
            // checkbox again.
            if ( (categoryId != -1) && (!parameterId.Equals("")) )
            {
                butOK.Enabled = true;
                chkUseAVF.Enabled = true;
            }
            else
            {
                butOK.Enabled = false;
                chkUseAVF.Enabled = false;
            }
            butOK.Refresh();
            chkUseAVF.Refresh();

        }

        private void butOK_Click(object sender, EventArgs e)
        {
            // If no label was picked, or the blank entry was, the label falls back to the chosen
            // parameter's name.
            if (parameterLabel.Equals(""))
            {
                parameterLabel = parameterName;
            }
            // The AVF checkbox is hidden by the designer, so this normally reads its designer
            // default of checked.
            useAVF = chkUseAVF.Checked;
            this.Close();
        }

        private void cobCategories_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The blank entry gives Key -1 and an empty name, which resets the selection.
            KeyValuePair<long, string> kvp = (KeyValuePair<long, string>)cobCategories.SelectedItem;
            categoryId = kvp.Key;
            categoryName = kvp.Value;
            cobParameter_Initialize();
            butOK_Enabler();               
        }

        private void cobParameter_SelectedIndexChanged(object sender, EventArgs e)
        {
            KeyValuePair<string, string> kvp = (KeyValuePair<string, string>)cobParameter.SelectedItem;
            parameterId = kvp.Key;
            parameterName = kvp.Value;
            // Copying the index makes the label default to the same parameter; the user can then
            // pick a different label entry.
            if (cobParameterLabel.Items.Count > 0)
            {
                cobParameterLabel.SelectedIndex = cobParameter.SelectedIndex;
            }
            butOK_Enabler();
        }

        private void cobParameterLabel_SelectedIndexChanged(object sender, EventArgs e)
        {
            KeyValuePair<string, string> kvp = (KeyValuePair<string, string>)cobParameterLabel.SelectedItem;
            // Only the display name is kept as the label, not the key.
            parameterLabel = kvp.Value;
        }

        /// <summary>
        /// Only the category list is rebuilt here, applying the new filter.
        /// </summary>
        private void chkPitOnly_CheckedChanged(object sender, EventArgs e)
        {
            cobCategories_Initialize();
        }
    }
}
