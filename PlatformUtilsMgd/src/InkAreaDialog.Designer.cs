using System;
using System.Windows.Forms;
using System.Drawing;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace PlatformUtilsMgd
{
    partial class InkAreaDialog
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.cobParameter = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.butOK = new System.Windows.Forms.Button();
            this.chkUseAVF = new System.Windows.Forms.CheckBox();
            this.cobCategories = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.cobParameterLabel = new System.Windows.Forms.ComboBox();
            this.chkPitOnly = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // cobParameter
            // 
            this.cobParameter.Enabled = false;
            this.cobParameter.FormattingEnabled = true;
            this.cobParameter.Location = new System.Drawing.Point(140, 57);
            this.cobParameter.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.cobParameter.Name = "cobParameter";
            this.cobParameter.Size = new System.Drawing.Size(222, 21);
            this.cobParameter.TabIndex = 0;
            this.cobParameter.SelectedIndexChanged += new System.EventHandler(this.cobParameter_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(7, 60);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(102, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Parameter / Attribut:";
            // 
            // butOK
            // 
            this.butOK.Enabled = false;
            this.butOK.Location = new System.Drawing.Point(9, 130);
            this.butOK.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.butOK.Name = "butOK";
            this.butOK.Size = new System.Drawing.Size(353, 19);
            this.butOK.TabIndex = 2;
            this.butOK.Text = "OK";
            this.butOK.UseVisualStyleBackColor = true;
            this.butOK.Click += new System.EventHandler(this.butOK_Click);
            // 
            // chkUseAVF
            // 
            this.chkUseAVF.AutoSize = true;
            this.chkUseAVF.Checked = true;
            this.chkUseAVF.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkUseAVF.Enabled = false;
            this.chkUseAVF.Location = new System.Drawing.Point(9, 109);
            this.chkUseAVF.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.chkUseAVF.Name = "chkUseAVF";
            this.chkUseAVF.Size = new System.Drawing.Size(122, 17);
            this.chkUseAVF.TabIndex = 3;
            this.chkUseAVF.Text = "mit AVF visualisieren";
            this.chkUseAVF.UseVisualStyleBackColor = true;
            this.chkUseAVF.Visible = false;
            // 
            // cobCategories
            // 
            this.cobCategories.FormattingEnabled = true;
            this.cobCategories.Location = new System.Drawing.Point(140, 26);
            this.cobCategories.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.cobCategories.Name = "cobCategories";
            this.cobCategories.Size = new System.Drawing.Size(222, 21);
            this.cobCategories.TabIndex = 4;
            this.cobCategories.SelectedIndexChanged += new System.EventHandler(this.cobCategories_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(7, 29);
            this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(97, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Kategorie / Klasse:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(8, 92);
            this.label3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(36, 13);
            this.label3.TabIndex = 7;
            this.label3.Text = "Label:";
            // 
            // cobParameterLabel
            // 
            this.cobParameterLabel.Enabled = false;
            this.cobParameterLabel.FormattingEnabled = true;
            this.cobParameterLabel.Location = new System.Drawing.Point(140, 88);
            this.cobParameterLabel.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.cobParameterLabel.Name = "cobParameterLabel";
            this.cobParameterLabel.Size = new System.Drawing.Size(222, 21);
            this.cobParameterLabel.TabIndex = 6;
            this.cobParameterLabel.SelectedIndexChanged += new System.EventHandler(this.cobParameterLabel_SelectedIndexChanged);
            // 
            // chkPitOnly
            // 
            this.chkPitOnly.AutoSize = true;
            this.chkPitOnly.Checked = true;
            this.chkPitOnly.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkPitOnly.Location = new System.Drawing.Point(140, 5);
            this.chkPitOnly.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.chkPitOnly.Name = "chkPitOnly";
            this.chkPitOnly.Size = new System.Drawing.Size(145, 17);
            this.chkPitOnly.TabIndex = 8;
            this.chkPitOnly.Text = "nur pit Klassen / Attribute";
            this.chkPitOnly.UseVisualStyleBackColor = true;
            this.chkPitOnly.CheckedChanged += new System.EventHandler(this.chkPitOnly_CheckedChanged);
            // 
            // InkAreaDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(373, 160);
            this.Controls.Add(this.chkPitOnly);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.cobParameterLabel);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cobCategories);
            this.Controls.Add(this.chkUseAVF);
            this.Controls.Add(this.butOK);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cobParameter);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InkAreaDialog";
            this.Text = "Analysieren & Visualisieren";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ComboBox cobParameter;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button butOK;
        private System.Windows.Forms.CheckBox chkUseAVF;
        private System.Windows.Forms.ComboBox cobCategories;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cobParameterLabel;
        private System.Windows.Forms.CheckBox chkPitOnly;
    }
}
