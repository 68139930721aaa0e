/*
 * Shows a modal form where the user picks a project phase of the active Revit document and sets
 * four filter flags, storing each choice in a matching property. The constructor copies the
 * incoming values into the properties and then into the controls while the initialization flag is
 * set. That keeps the change handlers, which write control state back into the properties, silent
 * until the form is fully built. The phase combo box is filled from the document's phases plus an
 * "<all>" entry, and a selection is mapped back to a phase by its id.
 */
using Autodesk.Revit.UI;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using Form = System.Windows.Forms.Form;
using View = Autodesk.Revit.DB.View;


namespace SybeTra
{
    /// <summary>
    /// Modal settings form. Each change to a control is written straight to its property, so the
    /// caller reads PhaseId and the four check box settings after any kind of close,
    /// including the window's close box.
    /// </summary>
    public class RevitConfigDialog : Form
    {
        private UIApplication uiApp;
        private Autodesk.Revit.ApplicationServices.Application rvtApp;
        /// <summary>
        /// Document of the active UI document; its Phases collection feeds the phase list.
        /// </summary>
        private Document rvtDoc;
        private View rvtView;
        /// <summary>
        /// Id value of the chosen phase; ElementId.InvalidElementId.Value stands for the
        /// "&lt;all&gt;" entry.
        /// </summary>
        private long phaseId;
        private bool buildinglevelsOnly;
        private bool applyViewPhaseFilter;
        private bool ignoreDeleted;
        private bool ignoreUnplacedRooms;
        public long PhaseId {
            get { return phaseId; }
            set { phaseId = value; }
        }
        public bool BuildinglevelsOnly {
            get { return buildinglevelsOnly; }
            set { buildinglevelsOnly = value; }
        }
        public bool ApplyViewPhaseFilter {
            get { return applyViewPhaseFilter; }
            set { applyViewPhaseFilter = value; }
        }
        public bool IgnoreDeleted {
            get { return ignoreDeleted; }
            set { ignoreDeleted = value; }
        }
        public bool IgnoreUnplacedRooms {
            get { return ignoreUnplacedRooms; }
            set { ignoreUnplacedRooms = value; }
        }
        /// <summary>
        /// True only while the constructor runs; each change handler checks it, so events raised
        /// while the controls are filled do not overwrite the properties.
        /// </summary>
        private bool initialization;
        private IContainer components;
        private System.Windows.Forms.Button butOK;
        private System.Windows.Forms.CheckBox chkBuildinglevelsOnly;
        private System.Windows.Forms.ComboBox cobPhases;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox chkApplyViewPhaseFilter;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckBox chkIgnoreDeleted;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.CheckBox chkIgnoreUnplacedRooms;

        /// <summary>
        /// Needs an active UI document in _uiApp, because the document and its active view are read
        /// from ActiveUIDocument right away.
        /// </summary>
        public RevitConfigDialog(
                            UIApplication _uiApp
                            , long phaseId
                            , bool buildinglevelsOnly
                            , bool applyViewPhaseFilter
                            , bool ignoreDeleted
                            , bool ignoreUnplacedRooms
            ) // Constructor
        {
            initialization = true;

            // The controls must exist before the values below are pushed into them; the layout
            // code checks chkBuildinglevelsOnly by default, and the assignment from
            // BuildinglevelsOnly below replaces that.
            InitializeComponent();

            this.uiApp = _uiApp;
            this.rvtDoc = this.uiApp.ActiveUIDocument.Document;
            this.rvtApp = this.rvtDoc.Application;
            this.rvtView = this.rvtDoc.ActiveView;

            this.BuildinglevelsOnly = buildinglevelsOnly;
            this.ApplyViewPhaseFilter = applyViewPhaseFilter;
            this.IgnoreDeleted = ignoreDeleted;
            this.IgnoreUnplacedRooms = ignoreUnplacedRooms;

            this.chkBuildinglevelsOnly.Checked = this.BuildinglevelsOnly;
            this.chkApplyViewPhaseFilter.Checked = this.ApplyViewPhaseFilter;
            this.chkIgnoreDeleted.Checked = this.IgnoreDeleted;
            this.chkIgnoreUnplacedRooms.Checked = this.IgnoreUnplacedRooms;

            // PhaseId must be set before the combo box is filled, because cobPhases_Initialize
            // reads the phaseId field to choose the selected row.
            this.PhaseId = phaseId;
            this.cobPhases_Initialize();

            initialization = false;
        }

        private void cobPhases_Initialize()
        {
            
            // ComboBox mit Projektphasen initialisieren
            Dictionary<long, string> listPhases = new Dictionary<long, string>();
            // Dictionary.Add throws ArgumentException on a repeated key, so every phase id must
            // differ from the others and from this key.
            listPhases.Add(
                ElementId.InvalidElementId.Value,
                "<all>"
            );
            foreach (Phase phase in this.rvtDoc.Phases)
            {
                listPhases.Add(
                   phase.Id.Value,
                   phase.Name
                );
            }

            // Sorting by id keeps the list order stable. Items stay KeyValuePair<long, string>,
            // which the casts below rely on.
            var sortedListPhases = listPhases.OrderBy(entry => entry.Key).ToList();

            // Binding the list selects a row and raises SelectedIndexChanged. Without the
            // initialization flag, the handler would replace phaseId with that row's key before
            // the lookup below. For example, with a stored phase id of 1234, the handler would set
            // PhaseId to the key of the selected row. The lookup would then match that key, and
            // the dialog would show that row instead of phase 1234.
            this.cobPhases.DataSource = new BindingSource(sortedListPhases, null);
            this.cobPhases.ValueMember = "Key";
            this.cobPhases.DisplayMember = "Value";
            this.cobPhases.Refresh();


            // if phase exists, set it to combobox
            if (listPhases.Keys.Contains(phaseId))
            {
                // A linear search over the bound rows finds the index whose key equals phaseId;
                // the Contains check above guarantees a match.
                int i = 0;
                for (i = 0; i < this.cobPhases.Items.Count; i++)
                {
                    if (((KeyValuePair<long, string>)this.cobPhases.Items[i]).Key.Equals(phaseId))
                    {
                        this.cobPhases.SelectedIndex = i;
                        break;
                    }
                }
            }
            else
            {
                // The stored PhaseId is not in the list, so the first entry ("<all>") is shown,
                // and PhaseId follows it.
                this.cobPhases.SelectedIndex = 0;
                this.PhaseId = ElementId.InvalidElementId.Value;
            }
        }

        private void cobPhases_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!initialization)
            {
                // SelectedItem is the bound KeyValuePair itself, so its Key is the phase id value.
                var item = (KeyValuePair<long, string>)this.cobPhases.SelectedItem;
                PhaseId = item.Key;  
            }
        }

        private void butOK_Click(object sender, EventArgs e)
        {
            // No DialogResult is set, so a caller using ShowDialog gets Cancel here, just as with
            // the close box; the properties already hold the choices.
            this.Close();
        }

        private void chkBuildinglevelsOnly_CheckedChanged(object sender, EventArgs e)
        {
            if (!initialization) {
                // Only CheckState.Checked counts as true; any other state, including
                // Indeterminate, stores false.
                if (this.chkBuildinglevelsOnly.CheckState.Equals(CheckState.Checked))
                    BuildinglevelsOnly = true;
                else
                    BuildinglevelsOnly = false;
            }
        }

        private void label2_Click(object sender, EventArgs e)
        {

        }

        private void chkApplyViewPhaseFilter_CheckedChanged(object sender, EventArgs e)
        {
            if (!initialization)
            {
                if (this.chkApplyViewPhaseFilter.CheckState.Equals(CheckState.Checked))
                    ApplyViewPhaseFilter = true;
                else
                    ApplyViewPhaseFilter = false;
            }
        }

        private void chkIgnoreDeleted_CheckedChanged(object sender, EventArgs e)
        {
            if (!initialization)
            {
                if (this.chkIgnoreDeleted.CheckState.Equals(CheckState.Checked))
                    IgnoreDeleted = true;
                else
                    IgnoreDeleted = false;
            }
        }

        private void chkIgnoreUnplacedRooms_CheckedChanged(object sender, EventArgs e)
        {
            if (!initialization)
            {
                if (this.chkIgnoreUnplacedRooms.CheckState.Equals(CheckState.Checked))
                    IgnoreUnplacedRooms = true;
                else
                    IgnoreUnplacedRooms = false;
            }
        }

        /// <summary>
        /// Releases the component container, if one was created, before the base form cleans up its
        /// controls.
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
        /// Places one row per setting, with labels at x 11 to 12 and their controls at x 179, and
        /// an OK button across the bottom. The form icon is the one associated with the executing
        /// assembly's file.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RevitConfigDialog));
            this.butOK = new System.Windows.Forms.Button();
            this.chkBuildinglevelsOnly = new System.Windows.Forms.CheckBox();
            this.cobPhases = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.chkApplyViewPhaseFilter = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.chkIgnoreDeleted = new System.Windows.Forms.CheckBox();
            this.label5 = new System.Windows.Forms.Label();
            this.chkIgnoreUnplacedRooms = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // butOK
            // 
            this.butOK.Location = new System.Drawing.Point(9, 146);
            this.butOK.Margin = new System.Windows.Forms.Padding(2);
            this.butOK.Name = "butOK";
            this.butOK.Size = new System.Drawing.Size(353, 19);
            this.butOK.TabIndex = 2;
            this.butOK.Text = "OK";
            this.butOK.UseVisualStyleBackColor = true;
            this.butOK.Click += new System.EventHandler(this.butOK_Click);
            // 
            // chkBuildinglevelsOnly
            // 
            this.chkBuildinglevelsOnly.AutoSize = true;
            this.chkBuildinglevelsOnly.Checked = true;
            this.chkBuildinglevelsOnly.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkBuildinglevelsOnly.Location = new System.Drawing.Point(179, 21);
            this.chkBuildinglevelsOnly.Margin = new System.Windows.Forms.Padding(2);
            this.chkBuildinglevelsOnly.Name = "chkBuildinglevelsOnly";
            this.chkBuildinglevelsOnly.Size = new System.Drawing.Size(15, 14);
            this.chkBuildinglevelsOnly.TabIndex = 8;
            this.chkBuildinglevelsOnly.UseVisualStyleBackColor = true;
            this.chkBuildinglevelsOnly.CheckedChanged += new System.EventHandler(this.chkBuildinglevelsOnly_CheckedChanged);
            // 
            // cobPhases
            // 
            this.cobPhases.FormattingEnabled = true;
            this.cobPhases.Location = new System.Drawing.Point(179, 68);
            this.cobPhases.Name = "cobPhases";
            this.cobPhases.Size = new System.Drawing.Size(183, 21);
            this.cobPhases.TabIndex = 11;
            this.cobPhases.SelectedIndexChanged += new System.EventHandler(this.cobPhases_SelectedIndexChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 71);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(92, 13);
            this.label4.TabIndex = 10;
            this.label4.Text = "Nur Projektphase:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(11, 21);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(125, 13);
            this.label1.TabIndex = 12;
            this.label1.Text = "Nur Gebäudegeschosse:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(11, 45);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(161, 13);
            this.label2.TabIndex = 13;
            this.label2.Text = "Ansichts-Phasenfilter anwenden:";
            this.label2.Click += new System.EventHandler(this.label2_Click);
            // 
            // chkApplyViewPhaseFilter
            // 
            this.chkApplyViewPhaseFilter.AutoSize = true;
            this.chkApplyViewPhaseFilter.Location = new System.Drawing.Point(179, 45);
            this.chkApplyViewPhaseFilter.Margin = new System.Windows.Forms.Padding(2);
            this.chkApplyViewPhaseFilter.Name = "chkApplyViewPhaseFilter";
            this.chkApplyViewPhaseFilter.Size = new System.Drawing.Size(15, 14);
            this.chkApplyViewPhaseFilter.TabIndex = 14;
            this.chkApplyViewPhaseFilter.UseVisualStyleBackColor = true;
            this.chkApplyViewPhaseFilter.CheckedChanged += new System.EventHandler(this.chkApplyViewPhaseFilter_CheckedChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(11, 97);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(150, 13);
            this.label3.TabIndex = 15;
            this.label3.Text = "Gelöschte Elemente ignorieren:";
            // 
            // chkIgnoreDeleted
            // 
            this.chkIgnoreDeleted.AutoSize = true;
            this.chkIgnoreDeleted.Location = new System.Drawing.Point(179, 97);
            this.chkIgnoreDeleted.Margin = new System.Windows.Forms.Padding(2);
            this.chkIgnoreDeleted.Name = "chkIgnoreDeleted";
            this.chkIgnoreDeleted.Size = new System.Drawing.Size(15, 14);
            this.chkIgnoreDeleted.TabIndex = 16;
            this.chkIgnoreDeleted.UseVisualStyleBackColor = true;
            this.chkIgnoreDeleted.CheckedChanged += new System.EventHandler(this.chkIgnoreDeleted_CheckedChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(11, 121);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(163, 13);
            this.label5.TabIndex = 17;
            this.label5.Text = "Nicht platzierte Räume ignorieren:";
            // 
            // chkIgnoreUnplacedRooms
            // 
            this.chkIgnoreUnplacedRooms.AutoSize = true;
            this.chkIgnoreUnplacedRooms.Location = new System.Drawing.Point(179, 121);
            this.chkIgnoreUnplacedRooms.Margin = new System.Windows.Forms.Padding(2);
            this.chkIgnoreUnplacedRooms.Name = "chkIgnoreUnplacedRooms";
            this.chkIgnoreUnplacedRooms.Size = new System.Drawing.Size(15, 14);
            this.chkIgnoreUnplacedRooms.TabIndex = 18;
            this.chkIgnoreUnplacedRooms.UseVisualStyleBackColor = true;
            this.chkIgnoreUnplacedRooms.CheckedChanged += new System.EventHandler(this.chkIgnoreUnplacedRooms_CheckedChanged);
            // 
            // RevitConfigDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(373, 176);
            this.Controls.Add(this.chkIgnoreUnplacedRooms);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.chkIgnoreDeleted);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.chkApplyViewPhaseFilter);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cobPhases);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.chkBuildinglevelsOnly);
            this.Controls.Add(this.butOK);
            this.Icon = System.Drawing.Icon.ExtractAssociatedIcon(Assembly.GetExecutingAssembly().Location);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "RevitConfigDialog";
            this.Text = "Konfigurieren";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
