/*
 * Shows a fixed dialog without a control box or taskbar entry, holding a message label above a
 * progress bar that runs from 0 to 100. The caller creates it with the message and calls
 * UpdateProgress as work completes, so steps adding up to 100 fill the bar.
 */
using System.Windows.Forms;

namespace BIMReview
{
    /// <summary>
    /// Modeless window showing a message and a progress bar of 100 steps while a job runs.
    /// </summary>
    public class ProgressForm : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label mMessageLabel;
        private System.Windows.Forms.ProgressBar mProgressBar;

        public ProgressForm(string message)
        {
            InitializeComponent();
            // Set after InitializeComponent, which is where the label is created.
            mMessageLabel.Text = message;
        }

        /// <summary>
        /// Advances the bar by the given number of steps (it stops at its end) and repaints, since
        /// the job keeps the window's thread busy.
        /// </summary>
        public void UpdateProgress(int steps)
        {
            mProgressBar.Increment(steps);
            this.Refresh();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.mMessageLabel = new System.Windows.Forms.Label();
            this.mProgressBar = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // mMessageLabel
            // 
            this.mMessageLabel.Location = new System.Drawing.Point(12, 9);
            this.mMessageLabel.Name = "mMessageLabel";
            this.mMessageLabel.Size = new System.Drawing.Size(360, 20);
            this.mMessageLabel.TabIndex = 0;
            this.mMessageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // mProgressBar
            // 
            this.mProgressBar.Location = new System.Drawing.Point(12, 35);
            this.mProgressBar.Maximum = 100;
            this.mProgressBar.Name = "mProgressBar";
            this.mProgressBar.Size = new System.Drawing.Size(360, 20);
            this.mProgressBar.TabIndex = 1;
            // 
            // ProgressForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(384, 67);
            this.ControlBox = false;
            this.Controls.Add(this.mProgressBar);
            this.Controls.Add(this.mMessageLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "ProgressForm";
            this.ShowInTaskbar = false;
            this.Text = "BIMReview";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
