using System;
using System.Windows.Forms;
using System.Drawing;

namespace PlatformUtilsMgd
{
    partial class InfoForm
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
            this.labAddinName = new System.Windows.Forms.Label();
            this.labVersion = new System.Windows.Forms.Label();
            this.labRevitVersion = new System.Windows.Forms.Label();
            this.butOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labAddinName
            // 
            this.labAddinName.AutoSize = true;
            this.labAddinName.Location = new System.Drawing.Point(12, 12);
            this.labAddinName.Name = "labAddinName";
            this.labAddinName.Size = new System.Drawing.Size(0, 13);
            this.labAddinName.TabIndex = 0;
            // 
            // labVersion
            // 
            this.labVersion.AutoSize = true;
            this.labVersion.Location = new System.Drawing.Point(12, 35);
            this.labVersion.Name = "labVersion";
            this.labVersion.Size = new System.Drawing.Size(0, 13);
            this.labVersion.TabIndex = 1;
            // 
            // labRevitVersion
            // 
            this.labRevitVersion.AutoSize = true;
            this.labRevitVersion.Location = new System.Drawing.Point(12, 58);
            this.labRevitVersion.Name = "labRevitVersion";
            this.labRevitVersion.Size = new System.Drawing.Size(0, 13);
            this.labRevitVersion.TabIndex = 2;
            // 
            // butOK
            // 
            this.butOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.butOK.Location = new System.Drawing.Point(12, 85);
            this.butOK.Name = "butOK";
            this.butOK.Size = new System.Drawing.Size(260, 23);
            this.butOK.TabIndex = 3;
            this.butOK.Text = "OK";
            this.butOK.UseVisualStyleBackColor = true;
            // 
            // InfoForm
            // 
            this.AcceptButton = this.butOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 120);
            this.Controls.Add(this.butOK);
            this.Controls.Add(this.labRevitVersion);
            this.Controls.Add(this.labVersion);
            this.Controls.Add(this.labAddinName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InfoForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Info";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label labAddinName;
        private System.Windows.Forms.Label labVersion;
        private System.Windows.Forms.Label labRevitVersion;
        private System.Windows.Forms.Button butOK;
    }
}
