/*
 * Builds one check box per attribute on each group page, with the attribute key in its Tag, and on
 * load lists the .sps names found in the open model's attributes folder. Picking a name reads its
 * assembly and part keys through PropertySetReader and checks the matching boxes. Save writes the
 * checked keys back, and Delete removes the file and clears every box. The pages,
 * GroupAttributeKeys, mGroupPanels, PropertySetReader.GroupNames and the key lists read back are
 * all matched by position, so their orders must agree.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Tekla.Structures.Model;

namespace BIMReview
{
	/// <summary>
	/// Creates, edits and deletes the enquiry sets (.sps) in the model's attributes folder. Each
	/// page holds one group, with a check box per attribute of that group.
	/// </summary>
	public class BrivoRixPropertySetForm : Form
	{
		/// <summary>
		/// The attributes of each page, in the order of PropertySetReader.GroupNames.
		/// </summary>
		private static readonly Dictionary<string, string>[] GroupAttributeKeys =
		{
			UserAttributeLogic.ProgressAttributeKeys,
			UserAttributeLogic.AssemblyCategoriesAttributeKeys,
			UserAttributeLogic.PurchasingAttributeKeys,
			UserAttributeLogic.DocumentManagementAttributeKeys
		};

		/// <summary>
		/// Set in OnLoad; every file operation builds its path from it.
		/// </summary>
		private string mModelAttributesFolder;

		private FlowLayoutPanel[] mGroupPanels;

		private IContainer components;

		private Label mNameLabel;

		private ComboBox mSetCombo;

		private TabControl mGroupTabs;

		private TabPage mProgressPage;

		private TabPage mAssemblyCategoriesPage;

		private TabPage mPurchasingPage;

		private TabPage mDocumentManagementPage;

		private FlowLayoutPanel mProgressPanel;

		private FlowLayoutPanel mAssemblyCategoriesPanel;

		private FlowLayoutPanel mPurchasingPanel;

		private FlowLayoutPanel mDocumentManagementPanel;

		private Button mSaveButton;

		private Button mDeleteButton;

		private Button mCloseButton;

		public BrivoRixPropertySetForm()
		{
			InitializeComponent();
			// Same order as GroupAttributeKeys and the tab pages, so index i names one group
			// throughout.
			mGroupPanels = new FlowLayoutPanel[] { mProgressPanel, mAssemblyCategoriesPanel, mPurchasingPanel, mDocumentManagementPanel };
			UserAttributeLogic userAttributeLogic = new UserAttributeLogic();
			for (int i = 0; i < mGroupPanels.Length; i++)
			{
				foreach (KeyValuePair<string, string> attribute in GroupAttributeKeys[i])
				{
					CheckBox checkBox = new CheckBox();
					checkBox.AutoSize = true;
					// The key, not the label, is what Save writes and what a loaded set is matched
					// against.
					checkBox.Tag = attribute.Key;
					// A label shared by several attributes gets the key in brackets, as in the
					// enquiry window.
					checkBox.Text = userAttributeLogic.UserAttributes.Count(value => value.Value.Item1 == attribute.Value) > 1 ? attribute.Value + " (" + attribute.Key + ")" : attribute.Value;
					mGroupPanels[i].Controls.Add(checkBox);
				}
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			mModelAttributesFolder = Path.Combine(new Model().GetInfo().ModelPath, "attributes");
			PopulateSetCombo();
		}

		private void PopulateSetCombo()
		{
			mSetCombo.Items.Clear();
			// A missing folder just leaves the list empty; Save creates the folder.
			if (Directory.Exists(mModelAttributesFolder))
			{
				foreach (string file in Directory.GetFiles(mModelAttributesFolder, "*.sps"))
				{
					mSetCombo.Items.Add(Path.GetFileNameWithoutExtension(file));
				}
			}
		}

		/// <summary>
		/// Checks the attributes of the picked set.
		/// </summary>
		private void SetCombo_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (mSetCombo.SelectedItem == null)
			{
				return;
			}
			string filename = Path.Combine(mModelAttributesFolder, mSetCombo.SelectedItem + ".sps");
			// Both lists are indexed by page below, so each must hold an entry for every group
			// page.
			List<Tuple<string, List<string>>> assemblyKeys = PropertySetReader.ReadAssemblyKeys(filename);
			List<Tuple<string, List<string>>> partKeys = PropertySetReader.ReadPartKeys(filename);
			for (int i = 0; i < mGroupPanels.Length; i++)
			{
				foreach (CheckBox checkBox in mGroupPanels[i].Controls)
				{
					// A box is checked if its key appears in either the assembly list or the part
					// list of its group.
					checkBox.Checked = assemblyKeys[i].Item2.Contains((string)checkBox.Tag) || partKeys[i].Item2.Contains((string)checkBox.Tag);
				}
			}
		}

		/// <summary>
		/// Writes the set under the name in the combo, replacing a set of that name.
		/// </summary>
		private void SaveButton_Click(object sender, EventArgs e)
		{
			// The combo accepts typed text, so this is either a picked set or a new name.
			string name = mSetCombo.Text.Trim();
			if (name.Length == 0)
			{
				MessageBox.Show(this, "Enter a name for the enquiry set.", Text);
				return;
			}
			Directory.CreateDirectory(mModelAttributesFolder);
			// A StreamWriter opened on a path creates or overwrites the file, so saving under an
			// existing name replaces its contents.
			using (StreamWriter writer = new StreamWriter(Path.Combine(mModelAttributesFolder, name + ".sps")))
			{
				for (int i = 0; i < mGroupPanels.Length; i++)
				{
					// Every group gets its header line even when none of its boxes is checked.
					writer.WriteLine("[" + PropertySetReader.GroupNames[i] + "]");
					foreach (CheckBox checkBox in mGroupPanels[i].Controls)
					{
						if (checkBox.Checked)
						{
							writer.WriteLine(checkBox.Tag);
						}
					}
				}
			}
			// Rebuilding the list picks up a newly created file, and the saved name is then
			// written back into the box.
			PopulateSetCombo();
			mSetCombo.Text = name;
		}

		private void DeleteButton_Click(object sender, EventArgs e)
		{
			// Uses the typed text rather than the selection; a name with no file is skipped
			// without a message.
			string filename = Path.Combine(mModelAttributesFolder, mSetCombo.Text.Trim() + ".sps");
			if (File.Exists(filename))
			{
				File.Delete(filename);
			}
			PopulateSetCombo();
			mSetCombo.Text = string.Empty;
			foreach (FlowLayoutPanel panel in mGroupPanels)
			{
				foreach (CheckBox checkBox in panel.Controls)
				{
					checkBox.Checked = false;
				}
			}
		}

		private void CloseButton_Click(object sender, EventArgs e)
		{
			Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			mNameLabel = new Label();
			mSetCombo = new ComboBox();
			mGroupTabs = new TabControl();
			mProgressPage = new TabPage();
			mAssemblyCategoriesPage = new TabPage();
			mPurchasingPage = new TabPage();
			mDocumentManagementPage = new TabPage();
			mProgressPanel = new FlowLayoutPanel();
			mAssemblyCategoriesPanel = new FlowLayoutPanel();
			mPurchasingPanel = new FlowLayoutPanel();
			mDocumentManagementPanel = new FlowLayoutPanel();
			mSaveButton = new Button();
			mDeleteButton = new Button();
			mCloseButton = new Button();
			mGroupTabs.SuspendLayout();
			mProgressPage.SuspendLayout();
			mAssemblyCategoriesPage.SuspendLayout();
			mPurchasingPage.SuspendLayout();
			mDocumentManagementPage.SuspendLayout();
			SuspendLayout();
			mNameLabel.Location = new Point(12, 9);
			mNameLabel.Name = "mNameLabel";
			mNameLabel.Size = new Size(456, 18);
			mNameLabel.TabIndex = 0;
			mNameLabel.Text = "Enquiry set name";
			mNameLabel.TextAlign = ContentAlignment.MiddleLeft;
			mSetCombo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			mSetCombo.FormattingEnabled = true;
			mSetCombo.Location = new Point(12, 30);
			mSetCombo.Name = "mSetCombo";
			mSetCombo.Size = new Size(456, 21);
			mSetCombo.TabIndex = 1;
			mSetCombo.SelectedIndexChanged += SetCombo_SelectedIndexChanged;
			mGroupTabs.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			mGroupTabs.Controls.Add(mProgressPage);
			mGroupTabs.Controls.Add(mAssemblyCategoriesPage);
			mGroupTabs.Controls.Add(mPurchasingPage);
			mGroupTabs.Controls.Add(mDocumentManagementPage);
			mGroupTabs.Location = new Point(12, 60);
			mGroupTabs.Name = "mGroupTabs";
			mGroupTabs.SelectedIndex = 0;
			mGroupTabs.Size = new Size(456, 300);
			mGroupTabs.TabIndex = 2;
			mProgressPage.Controls.Add(mProgressPanel);
			mProgressPage.Name = "mProgressPage";
			mProgressPage.TabIndex = 0;
			mProgressPage.Text = "Progress";
			mAssemblyCategoriesPage.Controls.Add(mAssemblyCategoriesPanel);
			mAssemblyCategoriesPage.Name = "mAssemblyCategoriesPage";
			mAssemblyCategoriesPage.TabIndex = 1;
			mAssemblyCategoriesPage.Text = "Assembly Categories";
			mPurchasingPage.Controls.Add(mPurchasingPanel);
			mPurchasingPage.Name = "mPurchasingPage";
			mPurchasingPage.TabIndex = 2;
			mPurchasingPage.Text = "Material && Purchasing Details";
			mDocumentManagementPage.Controls.Add(mDocumentManagementPanel);
			mDocumentManagementPage.Name = "mDocumentManagementPage";
			mDocumentManagementPage.TabIndex = 3;
			mDocumentManagementPage.Text = "Document Management";
			mProgressPanel.AutoScroll = true;
			mProgressPanel.Dock = DockStyle.Fill;
			mProgressPanel.FlowDirection = FlowDirection.TopDown;
			mProgressPanel.Name = "mProgressPanel";
			mAssemblyCategoriesPanel.AutoScroll = true;
			mAssemblyCategoriesPanel.Dock = DockStyle.Fill;
			mAssemblyCategoriesPanel.FlowDirection = FlowDirection.TopDown;
			mAssemblyCategoriesPanel.Name = "mAssemblyCategoriesPanel";
			mPurchasingPanel.AutoScroll = true;
			mPurchasingPanel.Dock = DockStyle.Fill;
			mPurchasingPanel.FlowDirection = FlowDirection.TopDown;
			mPurchasingPanel.Name = "mPurchasingPanel";
			mDocumentManagementPanel.AutoScroll = true;
			mDocumentManagementPanel.Dock = DockStyle.Fill;
			mDocumentManagementPanel.FlowDirection = FlowDirection.TopDown;
			mDocumentManagementPanel.Name = "mDocumentManagementPanel";
			mSaveButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			mSaveButton.Location = new Point(231, 368);
			mSaveButton.Name = "mSaveButton";
			mSaveButton.Size = new Size(75, 23);
			mSaveButton.TabIndex = 3;
			mSaveButton.Text = "Save";
			mSaveButton.UseVisualStyleBackColor = true;
			mSaveButton.Click += SaveButton_Click;
			mDeleteButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			mDeleteButton.Location = new Point(312, 368);
			mDeleteButton.Name = "mDeleteButton";
			mDeleteButton.Size = new Size(75, 23);
			mDeleteButton.TabIndex = 4;
			mDeleteButton.Text = "Delete";
			mDeleteButton.UseVisualStyleBackColor = true;
			mDeleteButton.Click += DeleteButton_Click;
			mCloseButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			mCloseButton.Location = new Point(393, 368);
			mCloseButton.Name = "mCloseButton";
			mCloseButton.Size = new Size(75, 23);
			mCloseButton.TabIndex = 5;
			mCloseButton.Text = "Close";
			mCloseButton.UseVisualStyleBackColor = true;
			mCloseButton.Click += CloseButton_Click;
			AutoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(480, 400);
			Controls.Add(mNameLabel);
			Controls.Add(mSetCombo);
			Controls.Add(mGroupTabs);
			Controls.Add(mSaveButton);
			Controls.Add(mDeleteButton);
			Controls.Add(mCloseButton);
			MaximizeBox = false;
			MinimizeBox = false;
			MinimumSize = new Size(420, 360);
			Name = "BrivoRixPropertySetForm";
			StartPosition = FormStartPosition.CenterParent;
			Text = "Create/Edit Enquiry Sets";
			mGroupTabs.ResumeLayout(false);
			mProgressPage.ResumeLayout(false);
			mAssemblyCategoriesPage.ResumeLayout(false);
			mPurchasingPage.ResumeLayout(false);
			mDocumentManagementPage.ResumeLayout(false);
			ResumeLayout(false);
		}
	}
}
