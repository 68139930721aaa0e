using System;
using System.Windows.Forms;
using System.Drawing;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace PlatformUtilsMgd
{
    partial class MetaDataDialog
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
            if (disposing && (components != null))
            {
                components.Dispose();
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
            this.MetaDataGridView = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.MetaDataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // MetaDataGridView
            // 
            this.MetaDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.MetaDataGridView.Location = new System.Drawing.Point(12, 12);
            this.MetaDataGridView.Name = "MetaDataGridView";
            this.MetaDataGridView.Size = new System.Drawing.Size(852, 337);
            this.MetaDataGridView.TabIndex = 0;
            // 
            // MetaDataDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(876, 361);
            this.Controls.Add(this.MetaDataGridView);
            this.Name = "MetaDataDialog";
            this.Text = "solroFen Metadaten";
            this.Load += new System.EventHandler(this.MetaDataDialog_Load);
            ((System.ComponentModel.ISupportInitialize)(this.MetaDataGridView)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.DataGridView MetaDataGridView;
    }
}
