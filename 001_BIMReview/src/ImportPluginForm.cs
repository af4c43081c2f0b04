/*
 * Dialog for an import plugin that lets the user pick an input file. The check box and the text
 * box both bind to the input_file_path attribute, with the check box acting as its filter, and OK
 * applies and modifies before closing.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using Tekla.Structures.Dialog;

namespace BIMReview
{
    public class ImportPluginForm : PluginFormBase
    {
        private System.ComponentModel.IContainer components;
        private Tekla.Structures.Dialog.UIControls.OkCancel mControlButtons;
        private Tekla.Structures.Dialog.UIControls.SaveLoad mTemplateButtons;
        private System.Windows.Forms.CheckBox mInputFileCheckBox;
        private System.Windows.Forms.TextBox mInputFileTextBox;
        private System.Windows.Forms.Button mBrowseButton;

        public ImportPluginForm()
        {
            InitializeComponent();
            // Set after InitializeComponent, which creates the check box and gives it a fixed
            // caption.
            mInputFileCheckBox.Text = BIMReviewStrings.InputFilePathCaption;
        }

        #region Overriden methods

        /// <summary>
        /// Opens topic 2 of the compiled help file expected beside the plugin assembly, and marks
        /// the event handled so no other help is shown.
        /// </summary>
        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            string helpFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            helpFilePath = Path.Combine(helpFilePath, "BIMReviewPluginHelp.chm");

            Help.ShowHelp(this, helpFilePath, HelpNavigator.TopicId, "2");

            hevent.Handled = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Event handlers

        private void ControlButtons_OkClicked(object sender, EventArgs e)
        {
            // Apply stores the current control values before Modify uses them, so this order must
            // be kept.
            Apply();
            Modify();

            this.Close();
        }

        private void ControlButtons_CancelClicked(object sender, EventArgs e)
        {
            this.Close();
        }

        #endregion

        private void BrowseButton_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog fileDialog = new OpenFileDialog())
            {
                fileDialog.Filter = "BIM-Review file (*.bswx)|*.bswx";

                if (fileDialog.ShowDialog() == DialogResult.OK)
                {
                    // Sets the path through the plugin attribute helper rather than the Text
                    // property alone, so the bound input_file_path value follows it.
                    this.SetAttributeValue(mInputFileTextBox, fileDialog.FileName);
                }
            }
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImportPluginForm));
            this.mControlButtons = new Tekla.Structures.Dialog.UIControls.OkCancel();
            this.mTemplateButtons = new Tekla.Structures.Dialog.UIControls.SaveLoad();
            this.mInputFileCheckBox = new System.Windows.Forms.CheckBox();
            this.mInputFileTextBox = new System.Windows.Forms.TextBox();
            this.mBrowseButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // mControlButtons
            // 
            this.structuresExtender.SetAttributeName(this.mControlButtons, null);
            this.structuresExtender.SetAttributeTypeName(this.mControlButtons, null);
            this.structuresExtender.SetBindPropertyName(this.mControlButtons, null);
            this.mControlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.mControlButtons.Location = new System.Drawing.Point(0, 84);
            this.mControlButtons.Name = "mControlButtons";
            this.mControlButtons.Size = new System.Drawing.Size(484, 30);
            this.mControlButtons.TabIndex = 0;
            this.mControlButtons.OkClicked += new System.EventHandler(this.ControlButtons_OkClicked);
            this.mControlButtons.CancelClicked += new System.EventHandler(this.ControlButtons_CancelClicked);
            // 
            // mTemplateButtons
            // 
            this.structuresExtender.SetAttributeName(this.mTemplateButtons, null);
            this.structuresExtender.SetAttributeTypeName(this.mTemplateButtons, null);
            this.mTemplateButtons.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.structuresExtender.SetBindPropertyName(this.mTemplateButtons, null);
            this.mTemplateButtons.Dock = System.Windows.Forms.DockStyle.Top;
            this.mTemplateButtons.HelpKeyword = "";
            this.mTemplateButtons.HelpUrl = "";
            this.mTemplateButtons.Location = new System.Drawing.Point(0, 0);
            this.mTemplateButtons.Name = "mTemplateButtons";
            this.mTemplateButtons.SaveAsText = "";
            this.mTemplateButtons.Size = new System.Drawing.Size(484, 43);
            this.mTemplateButtons.TabIndex = 1;
            // 
            // mInputFileCheckBox
            // 
            this.structuresExtender.SetAttributeName(this.mInputFileCheckBox, "input_file_path");
            this.structuresExtender.SetAttributeTypeName(this.mInputFileCheckBox, "Boolean");
            this.structuresExtender.SetBindPropertyName(this.mInputFileCheckBox, "Checked");
            this.mInputFileCheckBox.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.mInputFileCheckBox.Checked = true;
            this.mInputFileCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.structuresExtender.SetIsFilter(this.mInputFileCheckBox, true);
            this.mInputFileCheckBox.Location = new System.Drawing.Point(12, 49);
            this.mInputFileCheckBox.Name = "mInputFileCheckBox";
            this.mInputFileCheckBox.Size = new System.Drawing.Size(190, 20);
            this.mInputFileCheckBox.TabIndex = 2;
            this.mInputFileCheckBox.Text = "Input file path";
            this.mInputFileCheckBox.UseVisualStyleBackColor = true;
            // 
            // mInputFileTextBox
            // 
            this.mInputFileTextBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.structuresExtender.SetAttributeName(this.mInputFileTextBox, "input_file_path");
            this.structuresExtender.SetAttributeTypeName(this.mInputFileTextBox, "String");
            this.structuresExtender.SetBindPropertyName(this.mInputFileTextBox, "Text");
            this.mInputFileTextBox.Location = new System.Drawing.Point(208, 49);
            this.mInputFileTextBox.Name = "mInputFileTextBox";
            this.mInputFileTextBox.Size = new System.Drawing.Size(232, 20);
            this.mInputFileTextBox.TabIndex = 3;
            // 
            // mBrowseButton
            // 
            this.structuresExtender.SetAttributeName(this.mBrowseButton, null);
            this.structuresExtender.SetAttributeTypeName(this.mBrowseButton, null);
            this.mBrowseButton.AutoEllipsis = true;
            this.structuresExtender.SetBindPropertyName(this.mBrowseButton, null);
            this.mBrowseButton.Location = new System.Drawing.Point(446, 49);
            this.mBrowseButton.Name = "mBrowseButton";
            this.mBrowseButton.Size = new System.Drawing.Size(26, 20);
            this.mBrowseButton.TabIndex = 4;
            this.mBrowseButton.Text = "...";
            this.mBrowseButton.UseVisualStyleBackColor = true;
            this.mBrowseButton.Click += new System.EventHandler(this.BrowseButton_Click);
            // 
            // ImportPluginForm
            // 
            this.structuresExtender.SetAttributeName(this, null);
            this.structuresExtender.SetAttributeTypeName(this, null);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.structuresExtender.SetBindPropertyName(this, null);
            this.ClientSize = new System.Drawing.Size(484, 114);
            this.Controls.Add(this.mBrowseButton);
            this.Controls.Add(this.mInputFileTextBox);
            this.Controls.Add(this.mInputFileCheckBox);
            this.Controls.Add(this.mTemplateButtons);
            this.Controls.Add(this.mControlButtons);
            this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            this.Name = "ImportPluginForm";
            this.Text = "BIMReviewImportPlugin";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
