using System;
using System.Windows.Forms;
using System.Drawing;

namespace PlatformUtilsMgd
{
    partial class FilterElements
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
            this.cobCategories = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cobParameter = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cobFilterRules = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.cobValue = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.chkIsolate = new System.Windows.Forms.CheckBox();
            this.chkAdvancedSettings = new System.Windows.Forms.CheckBox();
            this.butOK = new System.Windows.Forms.Button();
            this.butCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // cobCategories
            // 
            this.cobCategories.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cobCategories.FormattingEnabled = true;
            this.cobCategories.Location = new System.Drawing.Point(140, 12);
            this.cobCategories.Margin = new System.Windows.Forms.Padding(2);
            this.cobCategories.Name = "cobCategories";
            this.cobCategories.Size = new System.Drawing.Size(262, 21);
            this.cobCategories.TabIndex = 0;
            this.cobCategories.SelectedIndexChanged += new System.EventHandler(this.cobCategories_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(7, 15);
            this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(97, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Kategorie / Klasse:";
            // 
            // cobParameter
            // 
            this.cobParameter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cobParameter.Enabled = false;
            this.cobParameter.FormattingEnabled = true;
            this.cobParameter.Location = new System.Drawing.Point(140, 41);
            this.cobParameter.Margin = new System.Windows.Forms.Padding(2);
            this.cobParameter.Name = "cobParameter";
            this.cobParameter.Size = new System.Drawing.Size(262, 21);
            this.cobParameter.TabIndex = 2;
            this.cobParameter.SelectedIndexChanged += new System.EventHandler(this.cobParameter_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(7, 44);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(102, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Parameter / Attribut:";
            // 
            // cobFilterRules
            // 
            this.cobFilterRules.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cobFilterRules.Enabled = false;
            this.cobFilterRules.FormattingEnabled = true;
            this.cobFilterRules.Location = new System.Drawing.Point(140, 70);
            this.cobFilterRules.Margin = new System.Windows.Forms.Padding(2);
            this.cobFilterRules.Name = "cobFilterRules";
            this.cobFilterRules.Size = new System.Drawing.Size(262, 21);
            this.cobFilterRules.TabIndex = 4;
            this.cobFilterRules.SelectedIndexChanged += new System.EventHandler(this.cobFilterRules_SelectedIndexChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(7, 73);
            this.label3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(59, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "Filterregel:";
            // 
            // cobValue
            // 
            this.cobValue.Enabled = false;
            this.cobValue.FormattingEnabled = true;
            this.cobValue.Location = new System.Drawing.Point(140, 99);
            this.cobValue.Margin = new System.Windows.Forms.Padding(2);
            this.cobValue.Name = "cobValue";
            this.cobValue.Size = new System.Drawing.Size(262, 21);
            this.cobValue.TabIndex = 6;
            this.cobValue.TextChanged += new System.EventHandler(this.cobValue_TextChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(7, 102);
            this.label4.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(79, 13);
            this.label4.TabIndex = 7;
            this.label4.Text = "Vergleichswert:";
            // 
            // chkIsolate
            // 
            this.chkIsolate.AutoSize = true;
            this.chkIsolate.Enabled = false;
            this.chkIsolate.Location = new System.Drawing.Point(140, 128);
            this.chkIsolate.Margin = new System.Windows.Forms.Padding(2);
            this.chkIsolate.Name = "chkIsolate";
            this.chkIsolate.Size = new System.Drawing.Size(180, 17);
            this.chkIsolate.TabIndex = 8;
            this.chkIsolate.Text = "Gefundene Elemente isolieren";
            this.chkIsolate.UseVisualStyleBackColor = true;
            // 
            // chkAdvancedSettings
            // 
            this.chkAdvancedSettings.AutoSize = true;
            this.chkAdvancedSettings.Enabled = false;
            this.chkAdvancedSettings.Location = new System.Drawing.Point(140, 150);
            this.chkAdvancedSettings.Margin = new System.Windows.Forms.Padding(2);
            this.chkAdvancedSettings.Name = "chkAdvancedSettings";
            this.chkAdvancedSettings.Size = new System.Drawing.Size(210, 17);
            this.chkAdvancedSettings.TabIndex = 9;
            this.chkAdvancedSettings.Text = "Erweiterte Filtereinstellungen anzeigen";
            this.chkAdvancedSettings.UseVisualStyleBackColor = true;
            // 
            // butOK
            // 
            this.butOK.Enabled = false;
            this.butOK.Location = new System.Drawing.Point(9, 178);
            this.butOK.Margin = new System.Windows.Forms.Padding(2);
            this.butOK.Name = "butOK";
            this.butOK.Size = new System.Drawing.Size(194, 23);
            this.butOK.TabIndex = 10;
            this.butOK.Text = "OK";
            this.butOK.UseVisualStyleBackColor = true;
            this.butOK.Click += new System.EventHandler(this.butOK_Click);
            // 
            // butCancel
            // 
            this.butCancel.Location = new System.Drawing.Point(208, 178);
            this.butCancel.Margin = new System.Windows.Forms.Padding(2);
            this.butCancel.Name = "butCancel";
            this.butCancel.Size = new System.Drawing.Size(194, 23);
            this.butCancel.TabIndex = 11;
            this.butCancel.Text = "Abbrechen";
            this.butCancel.UseVisualStyleBackColor = true;
            this.butCancel.Click += new System.EventHandler(this.butCancel_Click);
            // 
            // FilterElements
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.butCancel;
            this.ClientSize = new System.Drawing.Size(412, 210);
            this.Controls.Add(this.butCancel);
            this.Controls.Add(this.butOK);
            this.Controls.Add(this.chkAdvancedSettings);
            this.Controls.Add(this.chkIsolate);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.cobValue);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.cobFilterRules);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cobParameter);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cobCategories);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FilterElements";
            this.Text = "Elemente filtern";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FilterElements_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ComboBox cobCategories;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cobParameter;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cobFilterRules;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cobValue;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.CheckBox chkIsolate;
        private System.Windows.Forms.CheckBox chkAdvancedSettings;
        private System.Windows.Forms.Button butOK;
        private System.Windows.Forms.Button butCancel;
    }
}
