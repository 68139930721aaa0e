using System;
using System.Windows.Forms;

namespace PlatformUtilsMgd
{
    /// <summary>
    /// Small modeless window with a progress bar, shown on construction. Each Update advances the bar
    /// by one step; when the bar reaches the total, the window closes itself. Close ends it early.
    /// </summary>
    public class ProgressDialog : System.Windows.Forms.Form
    {
        private System.Windows.Forms.ProgressBar progressBar;

        public ProgressDialog(int pi_iTotal)
        {
            InitializeComponent();
            // Math.Max keeps the maximum at 1 or more, so a total of zero or less still closes the
            // window after the first Update.
            progressBar.Maximum = Math.Max(pi_iTotal, 1);
            Show();
            Refresh();
        }

        public new void Update()
        {
            // After the window has closed itself, later calls return here and never touch the
            // disposed bar.
            if (IsDisposed)
            {
                return;
            }

            progressBar.PerformStep();
            if (progressBar.Value >= progressBar.Maximum)
            {
                Close();
                return;
            }
            progressBar.Refresh();
        }

        private void InitializeComponent()
        {
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(12, 12);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(360, 23);
            this.progressBar.Step = 1;
            this.progressBar.TabIndex = 0;
            // 
            // ProgressDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(384, 47);
            this.ControlBox = false;
            this.Controls.Add(this.progressBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "ProgressDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Modell vorbereiten";
            this.ResumeLayout(false);

        }
    }
}
