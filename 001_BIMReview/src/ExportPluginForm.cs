/*
 * A Tekla plug-in dialog that collects the BIM-Review export options: where the export is written,
 * which objects it includes, whether drawings, NC files and Gantt charts are attached, and how
 * plate profiles are named. InitializeComponent builds the controls and sets the binding rules,
 * and the constructor then replaces some captions with resource strings. OK applies and modifies
 * the values, then closes the dialog. The browse buttons put the chosen paths into the bound text
 * boxes.
 */
using System;
using System.Windows.Forms;

using Tekla.Structures.Dialog;

namespace BIMReview
{
    /// <summary>
    /// Dialog of the export plug-in: each control is bound by its attribute name to a field of
    /// ExportStructuresData.
    /// </summary>
    public class ExportPluginForm : PluginFormBase
    {
        private System.ComponentModel.IContainer components;
        private Tekla.Structures.Dialog.UIControls.OkCancel mControlButtons;
        private Tekla.Structures.Dialog.UIControls.SaveLoad mTemplateButtons;
        private System.Windows.Forms.Label mOutputFileLabel;
        private System.Windows.Forms.TextBox mOutputFileTextBox;
        private System.Windows.Forms.Button mOutputFileBrowseButton;
        private System.Windows.Forms.CheckBox mSelectedObjectsCheckBox;
        private System.Windows.Forms.CheckBox mCompleteAssembliesCheckBox;
        private System.Windows.Forms.CheckBox mObjectsInAssembliesCheckBox;
        private System.Windows.Forms.CheckBox mMergeGirdersCheckBox;
        private System.Windows.Forms.CheckBox mSplitBoltsCheckBox;
        private System.Windows.Forms.CheckBox mModifiedWeightCheckBox;
        private System.Windows.Forms.CheckBox mExcludeBoltsCheckBox;
        private System.Windows.Forms.CheckBox mExcludeHolesCheckBox;
        private System.Windows.Forms.CheckBox mExcludeWeldsCheckBox;
        private System.Windows.Forms.CheckBox mExcludeCutsCheckBox;
        private System.Windows.Forms.CheckBox mExportDrawingsCheckBox;
        private System.Windows.Forms.CheckBox mIncludeGAsCheckBox;
        private System.Windows.Forms.Label mDrawingFolderLabel;
        private System.Windows.Forms.TextBox mDrawingFolderTextBox;
        private System.Windows.Forms.Button mDrawingFolderBrowseButton;
        private System.Windows.Forms.Label mDrawingExtensionLabel;
        /// <summary>
        /// Bound through SelectedIndex as an Integer, so the stored value is the item position: 0
        /// is the empty entry, 1 pdf, 2 dwg, 3 dxf. Reordering the items changes what saved values
        /// mean.
        /// </summary>
        private System.Windows.Forms.ComboBox mDrawingExtensionComboBox;
        private System.Windows.Forms.CheckBox mIncludeMultisCheckBox;
        private System.Windows.Forms.CheckBox mExportCamFilesCheckBox;
        private System.Windows.Forms.CheckBox mExportGanttChartsCheckBox;
        private System.Windows.Forms.Label mCamFolderLabel;
        private System.Windows.Forms.TextBox mCamFolderTextBox;
        private System.Windows.Forms.Button mCamFolderBrowseButton;
        private System.Windows.Forms.CheckBox mPlatesUsStyleCheckBox;
        private System.Windows.Forms.CheckBox mInvalidCharsCheckBox;
        private System.Windows.Forms.Label mPlatePrefixesLabel;
        private System.Windows.Forms.TextBox mPlatePrefixesTextBox;
        private System.Windows.Forms.Label mNewPrefixLabel;
        private System.Windows.Forms.TextBox mNewPrefixTextBox;
        private System.Windows.Forms.Label mReplacementCharLabel;
        /// <summary>
        /// Also stored by index: 0 "~", 1 "-", 2 "_". New characters must be appended to keep
        /// existing saved values valid.
        /// </summary>
        private System.Windows.Forms.ComboBox mReplacementCharComboBox;

        public ExportPluginForm()
        {
            // The fields are null until InitializeComponent runs. The caption assignments after it
            // replace the designer's fixed texts with the resource strings.
            InitializeComponent();
            mOutputFileLabel.Text = BIMReviewStrings.OutputFilePathCaption;
            mSelectedObjectsCheckBox.Text = BIMReviewStrings.SelectedObjectsOnlyCaption;
            mExportDrawingsCheckBox.Text = BIMReviewStrings.AttachDXFFilesCaption;
            mDrawingFolderLabel.Text = BIMReviewStrings.DXFFileFolderCaption;
            mExportCamFilesCheckBox.Text = BIMReviewStrings.AttachNCFilesCaption;
            mExportGanttChartsCheckBox.Text = BIMReviewStrings.AttachGanttChartsCaption;
            mCamFolderLabel.Text = BIMReviewStrings.NCFileFolderCaption;
        }

        #region Overriden methods

        protected override void Dispose(bool disposing)
        {
            // When disposing is false, the call comes from the finalizer, so managed members are
            // not touched.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Apply stores the dialog values before Modify hands them to the plug-in.
        /// </summary>
        private void ControlButtons_OkClicked(object sender, EventArgs e)
        {
            Apply();
            // Close runs only after both calls, so the dialog values are read while the controls
            // still exist.
            Modify();

            this.Close();
        }

        private void ControlButtons_CancelClicked(object sender, EventArgs e)
        {
            // Cancel never calls Apply, so edits made since the last Apply are discarded.
            this.Close();
        }

        /// <summary>
        /// Paths are written through SetAttributeValue so the bound attributes follow the shown
        /// text.
        /// </summary>
        private void OutputFileBrowseButton_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                // This filter offers only .bswx, but the chosen name goes into the text box as the
                // dialog returns it.
                dialog.Filter = "BIM-Review file (*.bswx)|*.bswx";

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    this.SetAttributeValue(mOutputFileTextBox, dialog.FileName);
                }
            }
        }

        private void DrawingFolderBrowseButton_Click(object sender, EventArgs e)
        {
            BrowseFolder(mDrawingFolderTextBox);
        }

        private void CamFolderBrowseButton_Click(object sender, EventArgs e)
        {
            BrowseFolder(mCamFolderTextBox);
        }

        #endregion

        private void BrowseFolder(TextBox folderTextBox)
        {
            // The using block disposes the dialog even if ShowDialog throws.
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                // Starting from the current text reopens the browser at the folder already chosen.
                dialog.SelectedPath = folderTextBox.Text;

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    // If the user cancels, the text box and its bound attribute are left
                    // unchanged.
                    this.SetAttributeValue(folderTextBox, dialog.SelectedPath);
                }
            }
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// A control is bound only if it has an attribute name. Check boxes are stored as Integer
        /// through Checked, and text boxes as String through Text. Labels, browse buttons and the
        /// two button bars pass null and are not bound. SuspendLayout defers layout until every
        /// control has been added.
        /// </summary>
        private void InitializeComponent()
        {
            this.mControlButtons = new Tekla.Structures.Dialog.UIControls.OkCancel();
            this.mTemplateButtons = new Tekla.Structures.Dialog.UIControls.SaveLoad();
            this.mOutputFileLabel = new System.Windows.Forms.Label();
            this.mOutputFileTextBox = new System.Windows.Forms.TextBox();
            this.mOutputFileBrowseButton = new System.Windows.Forms.Button();
            this.mSelectedObjectsCheckBox = new System.Windows.Forms.CheckBox();
            this.mCompleteAssembliesCheckBox = new System.Windows.Forms.CheckBox();
            this.mObjectsInAssembliesCheckBox = new System.Windows.Forms.CheckBox();
            this.mMergeGirdersCheckBox = new System.Windows.Forms.CheckBox();
            this.mSplitBoltsCheckBox = new System.Windows.Forms.CheckBox();
            this.mModifiedWeightCheckBox = new System.Windows.Forms.CheckBox();
            this.mExcludeBoltsCheckBox = new System.Windows.Forms.CheckBox();
            this.mExcludeHolesCheckBox = new System.Windows.Forms.CheckBox();
            this.mExcludeWeldsCheckBox = new System.Windows.Forms.CheckBox();
            this.mExcludeCutsCheckBox = new System.Windows.Forms.CheckBox();
            this.mExportDrawingsCheckBox = new System.Windows.Forms.CheckBox();
            this.mIncludeGAsCheckBox = new System.Windows.Forms.CheckBox();
            this.mDrawingFolderLabel = new System.Windows.Forms.Label();
            this.mDrawingFolderTextBox = new System.Windows.Forms.TextBox();
            this.mDrawingFolderBrowseButton = new System.Windows.Forms.Button();
            this.mDrawingExtensionLabel = new System.Windows.Forms.Label();
            this.mDrawingExtensionComboBox = new System.Windows.Forms.ComboBox();
            this.mIncludeMultisCheckBox = new System.Windows.Forms.CheckBox();
            this.mExportCamFilesCheckBox = new System.Windows.Forms.CheckBox();
            this.mExportGanttChartsCheckBox = new System.Windows.Forms.CheckBox();
            this.mCamFolderLabel = new System.Windows.Forms.Label();
            this.mCamFolderTextBox = new System.Windows.Forms.TextBox();
            this.mCamFolderBrowseButton = new System.Windows.Forms.Button();
            this.mPlatesUsStyleCheckBox = new System.Windows.Forms.CheckBox();
            this.mInvalidCharsCheckBox = new System.Windows.Forms.CheckBox();
            this.mPlatePrefixesLabel = new System.Windows.Forms.Label();
            this.mPlatePrefixesTextBox = new System.Windows.Forms.TextBox();
            this.mNewPrefixLabel = new System.Windows.Forms.Label();
            this.mNewPrefixTextBox = new System.Windows.Forms.TextBox();
            this.mReplacementCharLabel = new System.Windows.Forms.Label();
            this.mReplacementCharComboBox = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // mControlButtons
            // 
            this.structuresExtender.SetAttributeName(this.mControlButtons, null);
            this.structuresExtender.SetAttributeTypeName(this.mControlButtons, null);
            this.structuresExtender.SetBindPropertyName(this.mControlButtons, null);
            this.mControlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.mControlButtons.Location = new System.Drawing.Point(0, 439);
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
            // mOutputFileLabel
            // 
            this.structuresExtender.SetAttributeName(this.mOutputFileLabel, null);
            this.structuresExtender.SetAttributeTypeName(this.mOutputFileLabel, null);
            this.structuresExtender.SetBindPropertyName(this.mOutputFileLabel, null);
            this.mOutputFileLabel.AutoSize = true;
            this.mOutputFileLabel.Location = new System.Drawing.Point(12, 52);
            this.mOutputFileLabel.Name = "mOutputFileLabel";
            this.mOutputFileLabel.TabIndex = 2;
            this.mOutputFileLabel.Text = "Output file path";
            // 
            // mOutputFileTextBox
            // 
            this.mOutputFileTextBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.structuresExtender.SetAttributeName(this.mOutputFileTextBox, "output_file_path");
            this.structuresExtender.SetAttributeTypeName(this.mOutputFileTextBox, "String");
            this.structuresExtender.SetBindPropertyName(this.mOutputFileTextBox, "Text");
            this.mOutputFileTextBox.Location = new System.Drawing.Point(208, 49);
            this.mOutputFileTextBox.Name = "mOutputFileTextBox";
            this.mOutputFileTextBox.Size = new System.Drawing.Size(232, 20);
            this.mOutputFileTextBox.TabIndex = 3;
            // 
            // mOutputFileBrowseButton
            // 
            this.structuresExtender.SetAttributeName(this.mOutputFileBrowseButton, null);
            this.structuresExtender.SetAttributeTypeName(this.mOutputFileBrowseButton, null);
            this.structuresExtender.SetBindPropertyName(this.mOutputFileBrowseButton, null);
            this.mOutputFileBrowseButton.AutoEllipsis = true;
            this.mOutputFileBrowseButton.Location = new System.Drawing.Point(446, 49);
            this.mOutputFileBrowseButton.Name = "mOutputFileBrowseButton";
            this.mOutputFileBrowseButton.Size = new System.Drawing.Size(26, 20);
            this.mOutputFileBrowseButton.TabIndex = 4;
            this.mOutputFileBrowseButton.Text = "...";
            this.mOutputFileBrowseButton.UseVisualStyleBackColor = true;
            this.mOutputFileBrowseButton.Click += new System.EventHandler(this.OutputFileBrowseButton_Click);
            // 
            // mSelectedObjectsCheckBox
            // 
            this.structuresExtender.SetAttributeName(this.mSelectedObjectsCheckBox, "selected_parts_only");
            this.structuresExtender.SetAttributeTypeName(this.mSelectedObjectsCheckBox, "Integer");
            this.structuresExtender.SetBindPropertyName(this.mSelectedObjectsCheckBox, "Checked");
            this.mSelectedObjectsCheckBox.Location = new System.Drawing.Point(12, 75);
            this.mSelectedObjectsCheckBox.Name = "mSelectedObjectsCheckBox";
            this.mSelectedObjectsCheckBox.Size = new System.Drawing.Size(228, 20);
            this.mSelectedObjectsCheckBox.TabIndex = 5;
            this.mSelectedObjectsCheckBox.Text = "Export Selected Objects Only";
            this.mSelectedObjectsCheckBox.UseVisualStyleBackColor = true;
            // 
            // mCompleteAssembliesCheckBox
            // 
            this.structuresExtender.SetAttributeName(this.mCompleteAssembliesCheckBox, "complete_assemblies");
            this.structuresExtender.SetAttributeTypeName(this.mCompleteAssembliesCheckBox, "Integer");
            this.structuresExtender.SetBindPropertyName(this.mCompleteAssembliesCheckBox, "Checked");
            this.mCompleteAssembliesCheckBox.Location = new System.Drawing.Point(244, 75);
            this.mCompleteAssembliesCheckBox.Name = "mCompleteAssembliesCheckBox";
            this.mCompleteAssembliesCheckBox.Size = new System.Drawing.Size(228, 20);
            this.mCompleteAssembliesCheckBox.TabIndex = 6;
            this.mCompleteAssembliesCheckBox.Text = "Complete assemblies";
            this.mCompleteAssembliesCheckBox.UseVisualStyleBackColor = true;
            // 
            // mObjectsInAssembliesCheckBox
            // 
            this.structuresExtender.SetAttributeName(this.mObjectsInAssembliesCheckBox, "obj_in_assem");
            this.structuresExtender.SetAttributeTypeName(this.mObjectsInAssembliesCheckBox, "Integer");
            this.structuresExtender.SetBindPropertyName(this.mObjectsInAssembliesCheckBox, "Checked");
            this.mObjectsInAssembliesCheckBox.Location = new System.Drawing.Point(12, 101);
            this.mObjectsInAssembliesCheckBox.Name = "mObjectsInAssembliesCheckBox";
            this.mObjectsInAssembliesCheckBox.Size = new System.Drawing.Size(228, 20);
            this.mObjectsInAssembliesCheckBox.TabIndex = 7;
            this.mObjectsInAssembliesCheckBox.Text = "Objects in assemblies";
            this.mObjectsInAssembliesCheckBox.UseVisualStyleBackColor = true;
            // 
            // mMergeGirdersCheckBox
            // 
            this.structuresExtender.SetAttributeName(this.mMergeGirdersCheckBox, "merge_girder");
            this.structuresExtender.SetAttributeTypeName(this.mMergeGirdersCheckBox, "Integer");
            this.structuresExtender.SetBindPropertyName(this.mMergeGirdersCheckBox, "Checked");
            this.mMergeGirdersCheckBox.Location = new System.Drawing.Point(244, 101);
            this.mMergeGirdersCheckBox.Name = "mMergeGirdersCheckBox";
            this.mMergeGirdersCheckBox.Size = new System.Drawing.Size(228, 20);
            this.mMergeGirdersCheckBox.TabIndex = 8;
            this.mMergeGirdersCheckBox.Text = "Merge plate girders";
            this.mMergeGirdersCheckBox.UseVisualStyleBackColor = true;
            // 
            // mSplitBoltsCheckBox
            // 
            this.structuresExtender.SetAttributeName(this.mSplitBoltsCheckBox, "split_bolts");
            this.structuresExtender.SetAttributeTypeName(this.mSplitBoltsCheckBox, "Integer");
            this.structuresExtender.SetBindPropertyName(this.mSplitBoltsCheckBox, "Checked");
            this.mSplitBoltsCheckBox.Location = new System.Drawing.Point(12, 127);
            this.mSplitBoltsCheckBox.Name = "mSplitBoltsCheckBox";
            this.mSplitBoltsCheckBox.Size = new System.Drawing.Size(228, 20);
            this.mSplitBoltsCheckBox.TabIndex = 9;
            this.mSplitBoltsCheckBox.Text = "Split bolts";
            this.mSplitBoltsCheckBox.UseVisualStyleBackColor = true;
            // 
            // mModifiedWeightCheckBox
            // 
            this.structuresExtender.SetAttributeName(this.mModifiedWeightCheckBox, "modified_weight");
            this.structuresExtender.SetAttributeTypeName(this.mModifiedWeightCheckBox, "Integer");
            this.structuresExtender.SetBindPropertyName(this.mModifiedWeightCheckBox, "Checked");
            this.mModifiedWeightCheckBox.Location = new System.Drawing.Point(244, 127);
            this.mModifiedWeightCheckBox.Name = "mModifiedWeightCheckBox";
            this.mModifiedWeightCheckBox.Size = new System.Drawing.Size(228, 20);
            this.mModifiedWeightCheckBox.TabIndex = 10;
            this.mModifiedWeightCheckBox.Text = "Subtract holes from weights";
            this.mModifiedWeightCheckBox.UseVisualStyleBackColor = true;
            // 
            // mExcludeBoltsCheckBox
            // 
            this.structuresExtender.SetAttributeName(this.mExcludeBoltsCheckBox, "exclude_bolts");
            this.structuresExtender.SetAttributeTypeName(this.mExcludeBoltsCheckBox, "Integer");
            this.structuresExtender.SetBindPropertyName(this.mExcludeBoltsCheckBox, "Checked");
            this.mExcludeBoltsCheckBox.Location = new System.Drawing.Point(12, 153);
            this.mExcludeBoltsCheckBox.Name = "mExcludeBoltsCheckBox";
            this.mExcludeBoltsCheckBox.Size = new System.Drawing.Size(228, 20);
            this.mExcludeBoltsCheckBox.TabIndex = 11;
            this.mExcludeBoltsCheckBox.Text = "Exclude bolts";
            this.mExcludeBoltsCheckBox.UseVisualStyleBackColor = true;
            // 
            // mExcludeHolesCheckBox
            // 
            this.structuresExtender.SetAttributeName(this.mExcludeHolesCheckBox, "exclude_holes");
            this.structuresExtender.SetAttributeTypeName(this.mExcludeHolesCheckBox, "Integer");
            this.structuresExtender.SetBindPropertyName(this.mExcludeHolesCheckBox, "Checked");
            this.mExcludeHolesCheckBox.Location = new System.Drawing.Point(244, 153);
            this.mExcludeHolesCheckBox.Name = "mExcludeHolesCheckBox";
            this.mExcludeHolesCheckBox.Size = new System.Drawing.Size(228, 20);
            this.mExcludeHolesCheckBox.TabIndex = 12;
            this.mExcludeHolesCheckBox.Text = "Exclude holes";
            this.mExcludeHolesCheckBox.UseVisualStyleBackColor = true;
            // 
            // mExcludeWeldsCheckBox
            // 
            this.structuresExtender.SetAttributeName(this.mExcludeWeldsCheckBox, "exclude_welds");
            this.structuresExtender.SetAttributeTypeName(this.mExcludeWeldsCheckBox, "Integer");
            this.structuresExtender.SetBindPropertyName(this.mExcludeWeldsCheckBox, "Checked");
            this.mExcludeWeldsCheckBox.Location = new System.Drawing.Point(12, 179);
            this.mExcludeWeldsCheckBox.Name = "mExcludeWeldsCheckBox";
            this.mExcludeWeldsCheckBox.Size = new System.Drawing.Size(228, 20);
            this.mExcludeWeldsCheckBox.TabIndex = 13;
            this.mExcludeWeldsCheckBox.Text = "Exclude welds";
            this.mExcludeWeldsCheckBox.UseVisualStyleBackColor = true;
            // 
            // mExcludeCutsCheckBox
            // 
            this.structuresExtender.SetAttributeName(this.mExcludeCutsCheckBox, "exclude_cuts");
            this.structuresExtender.SetAttributeTypeName(this.mExcludeCutsCheckBox, "Integer");
            this.structuresExtender.SetBindPropertyName(this.mExcludeCutsCheckBox, "Checked");
            this.mExcludeCutsCheckBox.Location = new System.Drawing.Point(244, 179);
            this.mExcludeCutsCheckBox.Name = "mExcludeCutsCheckBox";
            this.mExcludeCutsCheckBox.Size = new System.Drawing.Size(228, 20);
            this.mExcludeCutsCheckBox.TabIndex = 14;
            this.mExcludeCutsCheckBox.Text = "Exclude cuts";
            this.mExcludeCutsCheckBox.UseVisualStyleBackColor = true;
            // 
            // mExportDrawingsCheckBox
            // 
            this.structuresExtender.SetAttributeName(this.mExportDrawingsCheckBox, "export_drawings");
            this.structuresExtender.SetAttributeTypeName(this.mExportDrawingsCheckBox, "Integer");
            this.structuresExtender.SetBindPropertyName(this.mExportDrawingsCheckBox, "Checked");
            this.mExportDrawingsCheckBox.Location = new System.Drawing.Point(12, 205);
            this.mExportDrawingsCheckBox.Name = "mExportDrawingsCheckBox";
            this.mExportDrawingsCheckBox.Size = new System.Drawing.Size(228, 20);
            this.mExportDrawingsCheckBox.TabIndex = 15;
            this.mExportDrawingsCheckBox.Text = "Attach DXF files";
            this.mExportDrawingsCheckBox.UseVisualStyleBackColor = true;
            // 
            // mIncludeGAsCheckBox
            // 
            this.structuresExtender.SetAttributeName(this.mIncludeGAsCheckBox, "include_gas");
            this.structuresExtender.SetAttributeTypeName(this.mIncludeGAsCheckBox, "Integer");
            this.structuresExtender.SetBindPropertyName(this.mIncludeGAsCheckBox, "Checked");
            this.mIncludeGAsCheckBox.Location = new System.Drawing.Point(244, 205);
            this.mIncludeGAsCheckBox.Name = "mIncludeGAsCheckBox";
            this.mIncludeGAsCheckBox.Size = new System.Drawing.Size(228, 20);
            this.mIncludeGAsCheckBox.TabIndex = 16;
            this.mIncludeGAsCheckBox.Text = "Include GA drawings";
            this.mIncludeGAsCheckBox.UseVisualStyleBackColor = true;
            // 
            // mDrawingFolderLabel
            // 
            this.structuresExtender.SetAttributeName(this.mDrawingFolderLabel, null);
            this.structuresExtender.SetAttributeTypeName(this.mDrawingFolderLabel, null);
            this.structuresExtender.SetBindPropertyName(this.mDrawingFolderLabel, null);
            this.mDrawingFolderLabel.AutoSize = true;
            this.mDrawingFolderLabel.Location = new System.Drawing.Point(12, 234);
            this.mDrawingFolderLabel.Name = "mDrawingFolderLabel";
            this.mDrawingFolderLabel.TabIndex = 17;
            this.mDrawingFolderLabel.Text = "DXF file folder";
            // 
            // mDrawingFolderTextBox
            // 
            this.mDrawingFolderTextBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.structuresExtender.SetAttributeName(this.mDrawingFolderTextBox, "drawing_file_folder");
            this.structuresExtender.SetAttributeTypeName(this.mDrawingFolderTextBox, "String");
            this.structuresExtender.SetBindPropertyName(this.mDrawingFolderTextBox, "Text");
            this.mDrawingFolderTextBox.Location = new System.Drawing.Point(208, 231);
            this.mDrawingFolderTextBox.Name = "mDrawingFolderTextBox";
            this.mDrawingFolderTextBox.Size = new System.Drawing.Size(232, 20);
            this.mDrawingFolderTextBox.TabIndex = 18;
            // 
            // mDrawingFolderBrowseButton
            // 
            this.structuresExtender.SetAttributeName(this.mDrawingFolderBrowseButton, null);
            this.structuresExtender.SetAttributeTypeName(this.mDrawingFolderBrowseButton, null);
            this.structuresExtender.SetBindPropertyName(this.mDrawingFolderBrowseButton, null);
            this.mDrawingFolderBrowseButton.AutoEllipsis = true;
            this.mDrawingFolderBrowseButton.Location = new System.Drawing.Point(446, 231);
            this.mDrawingFolderBrowseButton.Name = "mDrawingFolderBrowseButton";
            this.mDrawingFolderBrowseButton.Size = new System.Drawing.Size(26, 20);
            this.mDrawingFolderBrowseButton.TabIndex = 19;
            this.mDrawingFolderBrowseButton.Text = "...";
            this.mDrawingFolderBrowseButton.UseVisualStyleBackColor = true;
            this.mDrawingFolderBrowseButton.Click += new System.EventHandler(this.DrawingFolderBrowseButton_Click);
            // 
            // mDrawingExtensionLabel
            // 
            this.structuresExtender.SetAttributeName(this.mDrawingExtensionLabel, null);
            this.structuresExtender.SetAttributeTypeName(this.mDrawingExtensionLabel, null);
            this.structuresExtender.SetBindPropertyName(this.mDrawingExtensionLabel, null);
            this.mDrawingExtensionLabel.AutoSize = true;
            this.mDrawingExtensionLabel.Location = new System.Drawing.Point(12, 260);
            this.mDrawingExtensionLabel.Name = "mDrawingExtensionLabel";
            this.mDrawingExtensionLabel.TabIndex = 20;
            this.mDrawingExtensionLabel.Text = "Drawing file type:";
            // 
            // mDrawingExtensionComboBox
            // 
            this.structuresExtender.SetAttributeName(this.mDrawingExtensionComboBox, "drawing_extension");
            this.structuresExtender.SetAttributeTypeName(this.mDrawingExtensionComboBox, "Integer");
            this.structuresExtender.SetBindPropertyName(this.mDrawingExtensionComboBox, "SelectedIndex");
            this.mDrawingExtensionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.mDrawingExtensionComboBox.Items.AddRange(new object[] {
            "",
            "pdf",
            "dwg",
            "dxf"});
            this.mDrawingExtensionComboBox.Location = new System.Drawing.Point(208, 257);
            this.mDrawingExtensionComboBox.Name = "mDrawingExtensionComboBox";
            this.mDrawingExtensionComboBox.Size = new System.Drawing.Size(80, 21);
            this.mDrawingExtensionComboBox.TabIndex = 21;
            // 
            // mIncludeMultisCheckBox
            // 
            this.structuresExtender.SetAttributeName(this.mIncludeMultisCheckBox, "include_multi");
            this.structuresExtender.SetAttributeTypeName(this.mIncludeMultisCheckBox, "Integer");
            this.structuresExtender.SetBindPropertyName(this.mIncludeMultisCheckBox, "Checked");
            this.mIncludeMultisCheckBox.Location = new System.Drawing.Point(300, 257);
            this.mIncludeMultisCheckBox.Name = "mIncludeMultisCheckBox";
            this.mIncludeMultisCheckBox.Size = new System.Drawing.Size(172, 20);
            this.mIncludeMultisCheckBox.TabIndex = 22;
            this.mIncludeMultisCheckBox.Text = "Include multi drawings";
            this.mIncludeMultisCheckBox.UseVisualStyleBackColor = true;
            // 
            // mExportCamFilesCheckBox
            // 
            this.structuresExtender.SetAttributeName(this.mExportCamFilesCheckBox, "export_cam_files");
            this.structuresExtender.SetAttributeTypeName(this.mExportCamFilesCheckBox, "Integer");
            this.structuresExtender.SetBindPropertyName(this.mExportCamFilesCheckBox, "Checked");
            this.mExportCamFilesCheckBox.Location = new System.Drawing.Point(12, 283);
            this.mExportCamFilesCheckBox.Name = "mExportCamFilesCheckBox";
            this.mExportCamFilesCheckBox.Size = new System.Drawing.Size(228, 20);
            this.mExportCamFilesCheckBox.TabIndex = 23;
            this.mExportCamFilesCheckBox.Text = "Attach NC files";
            this.mExportCamFilesCheckBox.UseVisualStyleBackColor = true;
            // 
            // mExportGanttChartsCheckBox
            // 
            this.structuresExtender.SetAttributeName(this.mExportGanttChartsCheckBox, "export_gantt_charts");
            this.structuresExtender.SetAttributeTypeName(this.mExportGanttChartsCheckBox, "Integer");
            this.structuresExtender.SetBindPropertyName(this.mExportGanttChartsCheckBox, "Checked");
            this.mExportGanttChartsCheckBox.Location = new System.Drawing.Point(244, 283);
            this.mExportGanttChartsCheckBox.Name = "mExportGanttChartsCheckBox";
            this.mExportGanttChartsCheckBox.Size = new System.Drawing.Size(228, 20);
            this.mExportGanttChartsCheckBox.TabIndex = 24;
            this.mExportGanttChartsCheckBox.Text = "Attach Gantt charts";
            this.mExportGanttChartsCheckBox.UseVisualStyleBackColor = true;
            // 
            // mCamFolderLabel
            // 
            this.structuresExtender.SetAttributeName(this.mCamFolderLabel, null);
            this.structuresExtender.SetAttributeTypeName(this.mCamFolderLabel, null);
            this.structuresExtender.SetBindPropertyName(this.mCamFolderLabel, null);
            this.mCamFolderLabel.AutoSize = true;
            this.mCamFolderLabel.Location = new System.Drawing.Point(12, 312);
            this.mCamFolderLabel.Name = "mCamFolderLabel";
            this.mCamFolderLabel.TabIndex = 25;
            this.mCamFolderLabel.Text = "NC File mount folder";
            // 
            // mCamFolderTextBox
            // 
            this.mCamFolderTextBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.structuresExtender.SetAttributeName(this.mCamFolderTextBox, "cam_file_folder");
            this.structuresExtender.SetAttributeTypeName(this.mCamFolderTextBox, "String");
            this.structuresExtender.SetBindPropertyName(this.mCamFolderTextBox, "Text");
            this.mCamFolderTextBox.Location = new System.Drawing.Point(208, 309);
            this.mCamFolderTextBox.Name = "mCamFolderTextBox";
            this.mCamFolderTextBox.Size = new System.Drawing.Size(232, 20);
            this.mCamFolderTextBox.TabIndex = 26;
            // 
            // mCamFolderBrowseButton
            // 
            this.structuresExtender.SetAttributeName(this.mCamFolderBrowseButton, null);
            this.structuresExtender.SetAttributeTypeName(this.mCamFolderBrowseButton, null);
            this.structuresExtender.SetBindPropertyName(this.mCamFolderBrowseButton, null);
            this.mCamFolderBrowseButton.AutoEllipsis = true;
            this.mCamFolderBrowseButton.Location = new System.Drawing.Point(446, 309);
            this.mCamFolderBrowseButton.Name = "mCamFolderBrowseButton";
            this.mCamFolderBrowseButton.Size = new System.Drawing.Size(26, 20);
            this.mCamFolderBrowseButton.TabIndex = 27;
            this.mCamFolderBrowseButton.Text = "...";
            this.mCamFolderBrowseButton.UseVisualStyleBackColor = true;
            this.mCamFolderBrowseButton.Click += new System.EventHandler(this.CamFolderBrowseButton_Click);
            // 
            // mPlatesUsStyleCheckBox
            // 
            this.structuresExtender.SetAttributeName(this.mPlatesUsStyleCheckBox, "plates_us_style");
            this.structuresExtender.SetAttributeTypeName(this.mPlatesUsStyleCheckBox, "Integer");
            this.structuresExtender.SetBindPropertyName(this.mPlatesUsStyleCheckBox, "Checked");
            this.mPlatesUsStyleCheckBox.Location = new System.Drawing.Point(12, 335);
            this.mPlatesUsStyleCheckBox.Name = "mPlatesUsStyleCheckBox";
            this.mPlatesUsStyleCheckBox.Size = new System.Drawing.Size(228, 20);
            this.mPlatesUsStyleCheckBox.TabIndex = 28;
            this.mPlatesUsStyleCheckBox.Text = "US style plate profiles";
            this.mPlatesUsStyleCheckBox.UseVisualStyleBackColor = true;
            // 
            // mInvalidCharsCheckBox
            // 
            this.structuresExtender.SetAttributeName(this.mInvalidCharsCheckBox, "invalid_chars");
            this.structuresExtender.SetAttributeTypeName(this.mInvalidCharsCheckBox, "Integer");
            this.structuresExtender.SetBindPropertyName(this.mInvalidCharsCheckBox, "Checked");
            this.mInvalidCharsCheckBox.Location = new System.Drawing.Point(244, 335);
            this.mInvalidCharsCheckBox.Name = "mInvalidCharsCheckBox";
            this.mInvalidCharsCheckBox.Size = new System.Drawing.Size(228, 20);
            this.mInvalidCharsCheckBox.TabIndex = 29;
            this.mInvalidCharsCheckBox.Text = "Replace invalid profile characters";
            this.mInvalidCharsCheckBox.UseVisualStyleBackColor = true;
            // 
            // mPlatePrefixesLabel
            // 
            this.structuresExtender.SetAttributeName(this.mPlatePrefixesLabel, null);
            this.structuresExtender.SetAttributeTypeName(this.mPlatePrefixesLabel, null);
            this.structuresExtender.SetBindPropertyName(this.mPlatePrefixesLabel, null);
            this.mPlatePrefixesLabel.AutoSize = true;
            this.mPlatePrefixesLabel.Location = new System.Drawing.Point(12, 364);
            this.mPlatePrefixesLabel.Name = "mPlatePrefixesLabel";
            this.mPlatePrefixesLabel.TabIndex = 30;
            this.mPlatePrefixesLabel.Text = "Plate prefixes:";
            // 
            // mPlatePrefixesTextBox
            // 
            this.mPlatePrefixesTextBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.structuresExtender.SetAttributeName(this.mPlatePrefixesTextBox, "plate_prefixes");
            this.structuresExtender.SetAttributeTypeName(this.mPlatePrefixesTextBox, "String");
            this.structuresExtender.SetBindPropertyName(this.mPlatePrefixesTextBox, "Text");
            this.mPlatePrefixesTextBox.Location = new System.Drawing.Point(208, 361);
            this.mPlatePrefixesTextBox.Name = "mPlatePrefixesTextBox";
            this.mPlatePrefixesTextBox.Size = new System.Drawing.Size(264, 20);
            this.mPlatePrefixesTextBox.TabIndex = 31;
            // 
            // mNewPrefixLabel
            // 
            this.structuresExtender.SetAttributeName(this.mNewPrefixLabel, null);
            this.structuresExtender.SetAttributeTypeName(this.mNewPrefixLabel, null);
            this.structuresExtender.SetBindPropertyName(this.mNewPrefixLabel, null);
            this.mNewPrefixLabel.AutoSize = true;
            this.mNewPrefixLabel.Location = new System.Drawing.Point(12, 390);
            this.mNewPrefixLabel.Name = "mNewPrefixLabel";
            this.mNewPrefixLabel.TabIndex = 32;
            this.mNewPrefixLabel.Text = "New plate prefix:";
            // 
            // mNewPrefixTextBox
            // 
            this.mNewPrefixTextBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.structuresExtender.SetAttributeName(this.mNewPrefixTextBox, "new_prefix");
            this.structuresExtender.SetAttributeTypeName(this.mNewPrefixTextBox, "String");
            this.structuresExtender.SetBindPropertyName(this.mNewPrefixTextBox, "Text");
            this.mNewPrefixTextBox.Location = new System.Drawing.Point(208, 387);
            this.mNewPrefixTextBox.Name = "mNewPrefixTextBox";
            this.mNewPrefixTextBox.Size = new System.Drawing.Size(264, 20);
            this.mNewPrefixTextBox.TabIndex = 33;
            // 
            // mReplacementCharLabel
            // 
            this.structuresExtender.SetAttributeName(this.mReplacementCharLabel, null);
            this.structuresExtender.SetAttributeTypeName(this.mReplacementCharLabel, null);
            this.structuresExtender.SetBindPropertyName(this.mReplacementCharLabel, null);
            this.mReplacementCharLabel.AutoSize = true;
            this.mReplacementCharLabel.Location = new System.Drawing.Point(12, 416);
            this.mReplacementCharLabel.Name = "mReplacementCharLabel";
            this.mReplacementCharLabel.TabIndex = 34;
            this.mReplacementCharLabel.Text = "Replacement character:";
            // 
            // mReplacementCharComboBox
            // 
            this.structuresExtender.SetAttributeName(this.mReplacementCharComboBox, "replacement_char");
            this.structuresExtender.SetAttributeTypeName(this.mReplacementCharComboBox, "Integer");
            this.structuresExtender.SetBindPropertyName(this.mReplacementCharComboBox, "SelectedIndex");
            this.mReplacementCharComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.mReplacementCharComboBox.Items.AddRange(new object[] {
            "~",
            "-",
            "_"});
            this.mReplacementCharComboBox.Location = new System.Drawing.Point(208, 413);
            this.mReplacementCharComboBox.Name = "mReplacementCharComboBox";
            this.mReplacementCharComboBox.Size = new System.Drawing.Size(80, 21);
            this.mReplacementCharComboBox.TabIndex = 35;
            // 
            // ExportPluginForm
            // 
            this.structuresExtender.SetAttributeName(this, null);
            this.structuresExtender.SetAttributeTypeName(this, null);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.structuresExtender.SetBindPropertyName(this, null);
            this.ClientSize = new System.Drawing.Size(484, 469);
            this.Controls.Add(this.mReplacementCharComboBox);
            this.Controls.Add(this.mReplacementCharLabel);
            this.Controls.Add(this.mNewPrefixTextBox);
            this.Controls.Add(this.mNewPrefixLabel);
            this.Controls.Add(this.mPlatePrefixesTextBox);
            this.Controls.Add(this.mPlatePrefixesLabel);
            this.Controls.Add(this.mInvalidCharsCheckBox);
            this.Controls.Add(this.mPlatesUsStyleCheckBox);
            this.Controls.Add(this.mCamFolderBrowseButton);
            this.Controls.Add(this.mCamFolderTextBox);
            this.Controls.Add(this.mCamFolderLabel);
            this.Controls.Add(this.mExportGanttChartsCheckBox);
            this.Controls.Add(this.mExportCamFilesCheckBox);
            this.Controls.Add(this.mIncludeMultisCheckBox);
            this.Controls.Add(this.mDrawingExtensionComboBox);
            this.Controls.Add(this.mDrawingExtensionLabel);
            this.Controls.Add(this.mDrawingFolderBrowseButton);
            this.Controls.Add(this.mDrawingFolderTextBox);
            this.Controls.Add(this.mDrawingFolderLabel);
            this.Controls.Add(this.mIncludeGAsCheckBox);
            this.Controls.Add(this.mExportDrawingsCheckBox);
            this.Controls.Add(this.mExcludeCutsCheckBox);
            this.Controls.Add(this.mExcludeWeldsCheckBox);
            this.Controls.Add(this.mExcludeHolesCheckBox);
            this.Controls.Add(this.mExcludeBoltsCheckBox);
            this.Controls.Add(this.mModifiedWeightCheckBox);
            this.Controls.Add(this.mSplitBoltsCheckBox);
            this.Controls.Add(this.mMergeGirdersCheckBox);
            this.Controls.Add(this.mObjectsInAssembliesCheckBox);
            this.Controls.Add(this.mCompleteAssembliesCheckBox);
            this.Controls.Add(this.mSelectedObjectsCheckBox);
            this.Controls.Add(this.mOutputFileBrowseButton);
            this.Controls.Add(this.mOutputFileTextBox);
            this.Controls.Add(this.mOutputFileLabel);
            this.Controls.Add(this.mTemplateButtons);
            this.Controls.Add(this.mControlButtons);
            this.Name = "ExportPluginForm";
            this.Text = "BIMReviewExportPlugin";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
