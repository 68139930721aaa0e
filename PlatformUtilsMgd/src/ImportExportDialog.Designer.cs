using System;
using System.Windows.Forms;
using System.Drawing;

namespace PlatformUtilsMgd
{
    partial class ImportExportDialog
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
            this.txtPath = new System.Windows.Forms.TextBox();
            this.butBrowse = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.cobScheduleTypes = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cobCategories = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.cobPhases = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.butOK = new System.Windows.Forms.Button();
            this.butCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // txtPath
            // 
            this.txtPath.Location = new System.Drawing.Point(140, 12);
            this.txtPath.Margin = new System.Windows.Forms.Padding(2);
            this.txtPath.Name = "txtPath";
            this.txtPath.Size = new System.Drawing.Size(222, 20);
            this.txtPath.TabIndex = 0;
            this.txtPath.TextChanged += new System.EventHandler(this.txtPath_TextChanged);
            // 
            // butBrowse
            // 
            this.butBrowse.Location = new System.Drawing.Point(366, 11);
            this.butBrowse.Margin = new System.Windows.Forms.Padding(2);
            this.butBrowse.Name = "butBrowse";
            this.butBrowse.Size = new System.Drawing.Size(36, 22);
            this.butBrowse.TabIndex = 1;
            this.butBrowse.Text = "...";
            this.butBrowse.UseVisualStyleBackColor = true;
            this.butBrowse.Click += new System.EventHandler(this.butBrowse_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(7, 15);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(34, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Datei:";
            // 
            // cobScheduleTypes
            // 
            this.cobScheduleTypes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cobScheduleTypes.FormattingEnabled = true;
            this.cobScheduleTypes.Location = new System.Drawing.Point(140, 41);
            this.cobScheduleTypes.Margin = new System.Windows.Forms.Padding(2);
            this.cobScheduleTypes.Name = "cobScheduleTypes";
            this.cobScheduleTypes.Size = new System.Drawing.Size(262, 21);
            this.cobScheduleTypes.TabIndex = 3;
            this.cobScheduleTypes.SelectedIndexChanged += new System.EventHandler(this.cobScheduleTypes_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(7, 44);
            this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(65, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Tabellentyp:";
            // 
            // cobCategories
            // 
            this.cobCategories.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cobCategories.FormattingEnabled = true;
            this.cobCategories.Location = new System.Drawing.Point(140, 70);
            this.cobCategories.Margin = new System.Windows.Forms.Padding(2);
            this.cobCategories.Name = "cobCategories";
            this.cobCategories.Size = new System.Drawing.Size(262, 21);
            this.cobCategories.TabIndex = 5;
            this.cobCategories.SelectedIndexChanged += new System.EventHandler(this.cobCategories_SelectedIndexChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(7, 73);
            this.label3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(55, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "Kategorie:";
            // 
            // cobPhases
            // 
            this.cobPhases.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cobPhases.FormattingEnabled = true;
            this.cobPhases.Location = new System.Drawing.Point(140, 99);
            this.cobPhases.Margin = new System.Windows.Forms.Padding(2);
            this.cobPhases.Name = "cobPhases";
            this.cobPhases.Size = new System.Drawing.Size(262, 21);
            this.cobPhases.TabIndex = 7;
            this.cobPhases.SelectedIndexChanged += new System.EventHandler(this.cobPhases_SelectedIndexChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(7, 102);
            this.label4.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(40, 13);
            this.label4.TabIndex = 8;
            this.label4.Text = "Phase:";
            // 
            // butOK
            // 
            this.butOK.Enabled = false;
            this.butOK.Location = new System.Drawing.Point(9, 130);
            this.butOK.Margin = new System.Windows.Forms.Padding(2);
            this.butOK.Name = "butOK";
            this.butOK.Size = new System.Drawing.Size(194, 23);
            this.butOK.TabIndex = 9;
            this.butOK.Text = "OK";
            this.butOK.UseVisualStyleBackColor = true;
            this.butOK.Click += new System.EventHandler(this.butOK_Click);
            // 
            // butCancel
            // 
            this.butCancel.Location = new System.Drawing.Point(208, 130);
            this.butCancel.Margin = new System.Windows.Forms.Padding(2);
            this.butCancel.Name = "butCancel";
            this.butCancel.Size = new System.Drawing.Size(194, 23);
            this.butCancel.TabIndex = 10;
            this.butCancel.Text = "Abbrechen";
            this.butCancel.UseVisualStyleBackColor = true;
            this.butCancel.Click += new System.EventHandler(this.butCancel_Click);
            // 
            // ImportExportDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.butCancel;
            this.ClientSize = new System.Drawing.Size(412, 162);
            this.Controls.Add(this.butCancel);
            this.Controls.Add(this.butOK);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.cobPhases);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.cobCategories);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cobScheduleTypes);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.butBrowse);
            this.Controls.Add(this.txtPath);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ImportExportDialog";
            this.Text = "Tabelle aus CSV-Datei erstellen";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ImportExportDialog_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox txtPath;
        private System.Windows.Forms.Button butBrowse;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cobScheduleTypes;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cobCategories;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cobPhases;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button butOK;
        private System.Windows.Forms.Button butCancel;
    }
}
