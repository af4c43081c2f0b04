/*
 * Lets the user pick one attribute from a combo and colours the open model's parts by its values.
 * The constructor fills the combo in the order of mAttributeKeys, so a combo index is also an
 * index into that list. OnLoad connects to the model and closes the window when none is open. Each
 * selection reads the attribute for every part, groups the parts by value in sorted order,
 * replaces all temporary colours and rebuilds the grid, giving the n-th value the n-th colour from
 * GetValueColour.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Tekla.Structures.Model;
using TSMUI = Tekla.Structures.Model.UI;

namespace BIMReview
{
	/// <summary>
	/// Colours the model's parts by the value of one status attribute, one colour per distinct
	/// value, and lists each value with its colour. An assembly attribute is read from the part's
	/// assembly.
	/// </summary>
	public class BrivoRixColourByAttributeForm : Form
	{
		/// <summary>
		/// The attribute key of each combo item, assembly attributes first.
		/// </summary>
		private readonly List<string> mAttributeKeys = UserAttributeLogic.AssemblyAttributeKeys.Keys.Concat(UserAttributeLogic.PartAttributeKeys.Keys).ToList();

		private Model mTeklaModel;

		private IContainer components;

		private Label mInstructionLabel;

		private ComboBox mAttributeCombo;

		private DataGridView mGridView;

		private DataGridViewTextBoxColumn ValueColumn;

		private DataGridViewTextBoxColumn PartsColumn;

		private DataGridViewTextBoxColumn ColourColumn;

		public BrivoRixColourByAttributeForm()
		{
			InitializeComponent();
			// Used only to count how many attributes share a label.
			UserAttributeLogic userAttributeLogic = new UserAttributeLogic();
			foreach (string key in mAttributeKeys)
			{
				// A key found in both maps takes the assembly label.
				string name = UserAttributeLogic.AssemblyAttributeKeys.ContainsKey(key) ? UserAttributeLogic.AssemblyAttributeKeys[key] : UserAttributeLogic.PartAttributeKeys[key];
				// A label shared by several attributes gets the key in brackets, as in the enquiry
				// window.
				mAttributeCombo.Items.Add(userAttributeLogic.UserAttributes.Count(value => value.Value.Item1 == name) > 1 ? name + " (" + key + ")" : name);
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			mTeklaModel = new Model();
			if (!mTeklaModel.GetConnectionStatus())
			{
				MessageBox.Show(this, "No model is open.", Text);
				Close();
			}
		}

		/// <summary>
		/// Parts without a value of the attribute are left uncoloured.
		/// </summary>
		private void AttributeCombo_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The index is -1 when nothing is selected.
			if (mAttributeCombo.SelectedIndex < 0)
			{
				return;
			}
			string key = mAttributeKeys[mAttributeCombo.SelectedIndex];
			bool assemblyKey = UserAttributeLogic.AssemblyAttributeKeys.ContainsKey(key);
			// Sorted by value, so rows and colours follow the values' order rather than the order
			// in which the parts are read.
			SortedDictionary<string, List<ModelObject>> partsByValue = new SortedDictionary<string, List<ModelObject>>();
			ModelObjectEnumerator parts = mTeklaModel.GetModelObjectSelector().GetAllObjectsWithType(new Type[] { typeof(Part) });
			while (parts.MoveNext())
			{
				Part part = (Part)parts.Current;
				// Only the selected key is requested; a key missing from the result means the
				// object has no value for it.
				Dictionary<string, string> values = BrivoRixQuickEnquireForm.GetUserAttributes(assemblyKey ? (ModelObject)part.GetAssembly() : part, new List<string> { key });
				if (values.ContainsKey(key))
				{
					if (!partsByValue.ContainsKey(values[key]))
					{
						partsByValue.Add(values[key], new List<ModelObject>());
					}
					partsByValue[values[key]].Add(part);
				}
			}
			// Clears the colours of any earlier choice before the new ones are set.
			TSMUI.ModelObjectVisualization.ClearAllTemporaryStates();
			mGridView.Rows.Clear();
			foreach (KeyValuePair<string, List<ModelObject>> valueParts in partsByValue)
			{
				// The row count so far is this value's position, since the grid was just cleared.
				Color colour = GetValueColour(mGridView.Rows.Count, partsByValue.Count);
				// Model colours take channels from 0 to 1, so 255 maps to 1.0.
				TSMUI.ModelObjectVisualization.SetTemporaryState(valueParts.Value, new TSMUI.Color(colour.R / 255.0, colour.G / 255.0, colour.B / 255.0));
				int rowIndex = mGridView.Rows.Add(valueParts.Key, valueParts.Value.Count, string.Empty);
				mGridView.Rows[rowIndex].Cells[2].Style.BackColor = colour;
			}
		}

		/// <summary>
		/// Spreads the values evenly round the colour wheel: for two values red and cyan.
		/// </summary>
		private static Color GetValueColour(int index, int count)
		{
			// Since index stays below count, hue lies in [0, 6); its whole part picks the sector
			// and its fraction ramps one channel. E.g. index 1 of 4 gives hue 1.5, up 127 and
			// sector 1, which is (128, 255, 0); index 2 of 3 gives hue 4.0, which is pure blue.
			double hue = 6.0 * index / count;
			int up = (int)(255 * (hue - (int)hue));
			switch ((int)hue)
			{
				case 0: return Color.FromArgb(255, up, 0);
				case 1: return Color.FromArgb(255 - up, 255, 0);
				case 2: return Color.FromArgb(0, 255, up);
				case 3: return Color.FromArgb(0, 255 - up, 255);
				case 4: return Color.FromArgb(up, 0, 255);
				default: return Color.FromArgb(255, 0, 255 - up);
			}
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
			mInstructionLabel = new Label();
			mAttributeCombo = new ComboBox();
			mGridView = new DataGridView();
			ValueColumn = new DataGridViewTextBoxColumn();
			PartsColumn = new DataGridViewTextBoxColumn();
			ColourColumn = new DataGridViewTextBoxColumn();
			((ISupportInitialize)mGridView).BeginInit();
			SuspendLayout();
			mInstructionLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			mInstructionLabel.Location = new Point(12, 9);
			mInstructionLabel.Name = "mInstructionLabel";
			mInstructionLabel.Size = new Size(400, 18);
			mInstructionLabel.TabIndex = 0;
			mInstructionLabel.Text = "Select the attribute to colour the parts by";
			mInstructionLabel.TextAlign = ContentAlignment.MiddleLeft;
			mAttributeCombo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			mAttributeCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			mAttributeCombo.FormattingEnabled = true;
			mAttributeCombo.Location = new Point(12, 32);
			mAttributeCombo.Name = "mAttributeCombo";
			mAttributeCombo.Size = new Size(400, 21);
			mAttributeCombo.TabIndex = 1;
			mAttributeCombo.SelectedIndexChanged += AttributeCombo_SelectedIndexChanged;
			mGridView.AllowUserToAddRows = false;
			mGridView.AllowUserToDeleteRows = false;
			mGridView.AllowUserToResizeRows = false;
			mGridView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			mGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			mGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			mGridView.Columns.AddRange(new DataGridViewColumn[] { ValueColumn, PartsColumn, ColourColumn });
			mGridView.Location = new Point(12, 59);
			mGridView.Name = "mGridView";
			mGridView.ReadOnly = true;
			mGridView.RowHeadersVisible = false;
			mGridView.Size = new Size(400, 300);
			mGridView.TabIndex = 2;
			ValueColumn.HeaderText = "Value";
			ValueColumn.Name = "ValueColumn";
			PartsColumn.HeaderText = "Parts";
			PartsColumn.Name = "PartsColumn";
			ColourColumn.HeaderText = "Colour";
			ColourColumn.Name = "ColourColumn";
			AutoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(424, 371);
			Controls.Add(mInstructionLabel);
			Controls.Add(mAttributeCombo);
			Controls.Add(mGridView);
			MaximizeBox = false;
			MinimizeBox = false;
			MinimumSize = new Size(300, 240);
			Name = "BrivoRixColourByAttributeForm";
			Text = "Colour by Attribute";
			((ISupportInitialize)mGridView).EndInit();
			ResumeLayout(false);
		}
	}
}
