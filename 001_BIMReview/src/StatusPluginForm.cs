using System;
using System.Windows.Forms;
using System.Security.Cryptography;
using Tekla.Structures.Dialog;
using Tekla.Structures.Plugins;
using Tekla.Structures;

using TSD = Tekla.Structures.Drawing;

using TSM = Tekla.Structures.Model;

using TSMUI = Tekla.Structures.Model.UI;

using TSG = Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using AC.Shared.StruCad;



namespace BIMReview
{
    /// <summary>
    /// Plugin form that runs its apply and modify steps as soon as it loads and then closes, so it
    /// never stays open for the user.
    /// </summary>
    public class StatusPluginForm : PluginFormBase
    {
        private System.ComponentModel.IContainer components = null;

        public StatusPluginForm()
        {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Apply must come before Modify so the plugin receives the current form values; Close
            // follows so the dialog is gone once both have run.
            this.Apply();
            this.Modify();
            Close();
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // StatusPluginForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(251, 84);
            this.Name = "StatusPluginForm";
            this.Text = "StatusPluginForm";
            this.ResumeLayout(false);
        }

        #endregion
    }

}
