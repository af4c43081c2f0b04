/*
 * Shows chosen user attributes of the object picked in the open Tekla model, using a property set
 * (.sps file) from the model's attributes folder. Load lists the sets, and choosing one stores its
 * name and starts listening for model selection changes. Each selection change clears the grid and
 * reads the chosen set's file again. If the first selected object is an assembly or part,
 * PopulateGrid fills rows for that object and its related assembly or main part via
 * GetUserAttributes. Grid changes go through Invoke and run one at a time under a lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Tekla.Structures.Model;
using Tekla.Structures.Model.UI;

namespace BIMReview
{
	public class BrivoRixQuickEnquireForm : Form
	{
		/// <summary>
		/// PopulateGrid walks these entries: each key is matched against Item1 of the groups read
		/// from the set file, and each value is the text of that group's bold heading row.
		/// </summary>
		private static readonly Dictionary<string, string> TabGroupNameMap = new Dictionary<string, string>
		{
			{ "Progress", "Progress" },
			{ "AssemblyCategories", "Assembly Categories" },
			{ "MaterialandPurchasingDetails", "Material & Purchasing Details" },
			{ "DocumentManagement", "Document Management" }
		};

		/// <summary>
		/// Lets one selection change finish clearing and filling the grid before the next one
		/// starts.
		/// </summary>
		private readonly object mSelectionChangeLock = new object();

		private Tekla.Structures.Model.Events mModelEvents;

		private string mModelAttributesFolder;

		/// <summary>
		/// Ensures a single Events object is created and registered, however many times a set is
		/// chosen.
		/// </summary>
		private bool mEventsRegistered;

		/// <summary>
		/// Null while no set is chosen; the selection handler then only clears the grid.
		/// </summary>
		private string mActiveTemplateName;

		private Model mTeklaModel;

		private IContainer components;

		private ComboBox mTemplateCombo;

		private Button mTemplatesButton;

		private DataGridView mGridView;

		private DataGridViewTextBoxColumn Attribute;

		private DataGridViewTextBoxColumn Value;

		private Label mInstructionLabel;

		internal Model TeklaModel
		{
			get
			{
				// Created on first use; if creating it or checking its connection throws, the
				// message is shown and null is returned.
				if (mTeklaModel == null)
				{
					try
					{
						mTeklaModel = new Model();
						if (!mTeklaModel.GetConnectionStatus())
						{
							return mTeklaModel;
						}
					}
					catch (Exception ex)
					{
						MessageBox.Show(ex.Message);
						return null;
					}
				}
				return mTeklaModel;
			}
		}

		public BrivoRixQuickEnquireForm()
		{
			InitializeComponent();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			Model model = TeklaModel;
			// Without a model (its creation failed and was reported) no sets are listed.
			if (model == null)
			{
				return;
			}
			mModelAttributesFolder = Path.Combine(model.GetInfo().ModelPath, "attributes");
			PopulatePropertySetCombo();
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
			// Events exist only once a set has been chosen; unregistering stops handler calls
			// after the form closes.
			if (mModelEvents != null)
			{
				mModelEvents.UnRegister();
			}
		}

		private void RegisterEvents()
		{
			if (!mEventsRegistered)
			{
				mModelEvents = new Tekla.Structures.Model.Events();
				mModelEvents.SelectionChange += ModelEvents_SelectionChange;
				mModelEvents.Register();
				mEventsRegistered = true;
			}
		}

		/// <summary>
		/// Items are file names without ".sps", and the selection handler adds the extension back.
		/// Clearing the items also drops the current selection. A model with no attributes folder
		/// has no sets yet.
		/// </summary>
		private void PopulatePropertySetCombo()
		{
			mTemplateCombo.Items.Clear();
			if (!Directory.Exists(mModelAttributesFolder))
			{
				return;
			}
			string[] files = Directory.GetFiles(mModelAttributesFolder, "*.sps");
			foreach (string file in files)
			{
				mTemplateCombo.Items.Add(Path.GetFileNameWithoutExtension(file));
			}
		}

		/// <summary>
		/// For a selected assembly, assembly values come from it and part values from its main
		/// part; for a part, assembly values come from its assembly. Per group, a heading row is
		/// added only when some value was found, then assembly rows, then part rows. Keys with no
		/// stored value give no row.
		/// </summary>
		private void PopulateGrid(ModelObject selectedObject, bool isAssembly, List<Tuple<string, List<string>>> checkedAssemblyProperties, List<Tuple<string, List<string>>> checkedPartProperties)
		{
			foreach (KeyValuePair<string, string> tabGroup in TabGroupNameMap)
			{
				List<string> assemblyKeys = (from propertyGroup in checkedAssemblyProperties
					where propertyGroup.Item1 == tabGroup.Key
					select propertyGroup.Item2).FirstOrDefault();
				List<string> partKeys = (from propertyGroup in checkedPartProperties
					where propertyGroup.Item1 == tabGroup.Key
					select propertyGroup.Item2).FirstOrDefault();
				// A group is skipped when the set ticks no keys for it in either list.
				if (assemblyKeys.Count == 0 && partKeys.Count == 0)
				{
					continue;
				}
				Dictionary<string, string> assemblyValues;
				Dictionary<string, string> partValues;
				if (isAssembly)
				{
					assemblyValues = GetUserAttributes(selectedObject, assemblyKeys);
					partValues = GetUserAttributes(((Assembly)selectedObject).GetMainPart(), partKeys);
				}
				else
				{
					assemblyValues = GetUserAttributes(((Part)selectedObject).GetAssembly(), assemblyKeys);
					partValues = GetUserAttributes(selectedObject, partKeys);
				}
				if (assemblyValues.Count > 0 || partValues.Count > 0)
				{
					mGridView.Invoke((MethodInvoker)delegate
					{
						int index = mGridView.Rows.Add(tabGroup.Value, string.Empty);
						mGridView.Rows[index].Cells[0].Style.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
					});
				}
				foreach (KeyValuePair<string, string> assemblyAttribute in assemblyValues)
				{
					string displayText;
					// The row label is the attribute's name from AssemblyAttributeKeys; if more
					// than one entry in UserAttributes shares that name, the key is appended in
					// parentheses, as in "Name (key)", so the rows can be told apart.
					if (new UserAttributeLogic().UserAttributes.Count(value => value.Value.Item1 == UserAttributeLogic.AssemblyAttributeKeys[assemblyAttribute.Key]) > 1)
					{
						displayText = UserAttributeLogic.AssemblyAttributeKeys[assemblyAttribute.Key] + " (" + assemblyAttribute.Key + ")";
					}
					else
					{
						displayText = UserAttributeLogic.AssemblyAttributeKeys[assemblyAttribute.Key];
					}
					mGridView.Invoke((MethodInvoker)delegate
					{
						int rowIndex = mGridView.Rows.Add(displayText, assemblyAttribute.Value);
						// Both cells are set to regular explicitly because the grid's default row
						// style, set in InitializeComponent, is bold.
						mGridView.Rows[rowIndex].Cells[0].Style.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
						mGridView.Rows[rowIndex].Cells[1].Style.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
					});
				}
				foreach (KeyValuePair<string, string> partAttribute in partValues)
				{
					string displayText;
					if (new UserAttributeLogic().UserAttributes.Count(value => value.Value.Item1 == UserAttributeLogic.PartAttributeKeys[partAttribute.Key]) > 1)
					{
						displayText = UserAttributeLogic.PartAttributeKeys[partAttribute.Key] + " (" + partAttribute.Key + ")";
					}
					else
					{
						displayText = UserAttributeLogic.PartAttributeKeys[partAttribute.Key];
					}
					mGridView.Invoke((MethodInvoker)delegate
					{
						int rowIndex = mGridView.Rows.Add(displayText, partAttribute.Value);
						mGridView.Rows[rowIndex].Cells[0].Style.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
						mGridView.Rows[rowIndex].Cells[1].Style.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
					});
				}
			}
		}

		/// <summary>
		/// Reads all string, double and integer user properties at once, then looks up each
		/// requested key in that order: string first, then double, then integer. A key found in
		/// none is left out, and a key repeated in attributeKeys makes Dictionary.Add throw.
		/// </summary>
		internal static Dictionary<string, string> GetUserAttributes(ModelObject selectedObject, List<string> attributeKeys)
		{
			Hashtable strProps = new Hashtable();
			bool hasStringProperties = selectedObject.GetStringUserProperties(ref strProps);
			Hashtable doubleProps = new Hashtable();
			bool hasDoubleProperties = selectedObject.GetDoubleUserProperties(ref doubleProps);
			Hashtable intProps = new Hashtable();
			bool hasIntegerProperties = selectedObject.GetIntegerUserProperties(ref intProps);
			Dictionary<string, string> result = new Dictionary<string, string>();
			foreach (string key in attributeKeys)
			{
				if (hasStringProperties && strProps.ContainsKey(key))
				{
					result.Add(key, strProps[key].ToString());
					continue;
				}
				if (hasDoubleProperties && doubleProps.ContainsKey(key))
				{
					if (UserAttributeLogic.DateUserAttributeKeys.Contains(key))
					{
						// The stored value counts seconds from UserAttributeLogic.UnixEpochTime
						// and is cut to an int. For example, 86400 gives the next day, shown as a
						// short date in the current culture.
						result.Add(key, UserAttributeLogic.UnixEpochTime.AddSeconds((int)(double)doubleProps[key]).ToString("d"));
					}
					else
					{
						// Three decimals with at least one integer digit: 2.5 gives "2.500",
						// 0.1234 gives "0.123".
						result.Add(key, ((double)doubleProps[key]).ToString("#0.000"));
					}
				}
				else if (hasIntegerProperties && intProps.ContainsKey(key))
				{
					if (UserAttributeLogic.BooleanUserAttributeKeys.Contains(key))
					{
						// Flag keys map 0 to "Yes" and any other value to "No".
						result.Add(key, ((int)intProps[key] == 0) ? "Yes" : "No");
					}
					else if (UserAttributeLogic.DateUserAttributeKeys.Contains(key))
					{
						// Integer dates are seconds from UnixEpochTime, so 172800 gives two days
						// later as a short date.
						result.Add(key, UserAttributeLogic.UnixEpochTime.AddSeconds((int)intProps[key]).ToString("d"));
					}
					else
					{
						result.Add(key, intProps[key].ToString());
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Only the first selected object is considered. The set file is read again on every
		/// change, so edits made in the sets dialog apply from the next selection on.
		/// </summary>
		private void ModelEvents_SelectionChange()
		{
			lock (mSelectionChangeLock)
			{
				// Invoke runs the clear on the grid's owning thread and waits for it, so the grid
				// can be updated from whichever thread raises the event.
				mGridView.Invoke((MethodInvoker)delegate
				{
					mGridView.Rows.Clear();
				});
				ModelObjectEnumerator selectedObjects = new Tekla.Structures.Model.UI.ModelObjectSelector().GetSelectedObjects();
				selectedObjects.MoveNext();
				if (mActiveTemplateName != null && (selectedObjects.Current is Assembly || selectedObjects.Current is Part))
				{
					string filename = Path.Combine(mModelAttributesFolder, mActiveTemplateName + ".sps");
					List<Tuple<string, List<string>>> checkedAssemblyProperties = PropertySetReader.ReadAssemblyKeys(filename);
					List<Tuple<string, List<string>>> checkedPartProperties = PropertySetReader.ReadPartKeys(filename);
					PopulateGrid(selectedObjects.Current, selectedObjects.Current is Assembly, checkedAssemblyProperties, checkedPartProperties);
				}
			}
		}

		private void TemplatesButton_Click(object sender, EventArgs e)
		{
			using (BrivoRixPropertySetForm brivoRixPropertySetForm = new BrivoRixPropertySetForm())
			{
				brivoRixPropertySetForm.ShowDialog(this);
				// Reloads the list so that sets created or edited in the dialog appear, and
				// chooses the active set again while its file is still there.
				string activeTemplateName = mActiveTemplateName;
				// Clearing the items can raise SelectedIndexChanged, which sets
				// mActiveTemplateName to null; this is why the name was copied first.
				PopulatePropertySetCombo();
				mTemplateCombo.SelectedItem = activeTemplateName;
			}
		}

		/// <summary>
		/// Choosing a set does not refresh the grid; rows appear with the next selection change in
		/// the model. A null selection leaves the events registered, but the handler then only
		/// clears the grid.
		/// </summary>
		private void TemplateCombo_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (mTemplateCombo.SelectedItem == null)
			{
				mActiveTemplateName = null;
				return;
			}
			mActiveTemplateName = mTemplateCombo.SelectedItem.ToString();
			RegisterEvents();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Rows default to a bold font here, which PopulateGrid keeps for group headings and
		/// overrides with regular for attribute rows.
		/// </summary>
		private void InitializeComponent()
		{
			DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(BrivoRixQuickEnquireForm));
			mTemplateCombo = new ComboBox();
			mTemplatesButton = new Button();
			mGridView = new DataGridView();
			Attribute = new DataGridViewTextBoxColumn();
			Value = new DataGridViewTextBoxColumn();
			mInstructionLabel = new Label();
			((ISupportInitialize)mGridView).BeginInit();
			SuspendLayout();
			mTemplateCombo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			mTemplateCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			mTemplateCombo.FormattingEnabled = true;
			mTemplateCombo.Location = new Point(12, 32);
			mTemplateCombo.Name = "mTemplateCombo";
			mTemplateCombo.Size = new Size(459, 21);
			mTemplateCombo.TabIndex = 0;
			mTemplateCombo.SelectedIndexChanged += TemplateCombo_SelectedIndexChanged;
			mTemplatesButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			mTemplatesButton.Location = new Point(477, 30);
			mTemplatesButton.Name = "mTemplatesButton";
			mTemplatesButton.Size = new Size(135, 23);
			mTemplatesButton.TabIndex = 1;
			mTemplatesButton.Text = "Create/Edit Enquiry Sets";
			mTemplatesButton.UseVisualStyleBackColor = true;
			mTemplatesButton.Click += TemplatesButton_Click;
			mGridView.AllowUserToAddRows = false;
			mGridView.AllowUserToDeleteRows = false;
			mGridView.AllowUserToResizeRows = false;
			mGridView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			mGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			mGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			mGridView.Columns.AddRange(new DataGridViewColumn[] { Attribute, Value });
			mGridView.Location = new Point(12, 59);
			mGridView.Name = "mGridView";
			mGridView.RowHeadersVisible = false;
			dataGridViewCellStyle1.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
			mGridView.RowsDefaultCellStyle = dataGridViewCellStyle1;
			mGridView.Size = new Size(600, 411);
			mGridView.TabIndex = 2;
			Attribute.HeaderText = "Attribute";
			Attribute.Name = "Attribute";
			Attribute.ReadOnly = true;
			Value.HeaderText = "Value";
			Value.Name = "Value";
			Value.ReadOnly = true;
			mInstructionLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			mInstructionLabel.Location = new Point(12, 9);
			mInstructionLabel.Name = "mInstructionLabel";
			mInstructionLabel.Size = new Size(600, 18);
			mInstructionLabel.TabIndex = 4;
			mInstructionLabel.Text = "Select your enquiry set to use";
			mInstructionLabel.TextAlign = ContentAlignment.MiddleLeft;
			AutoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(624, 482);
			Controls.Add(mInstructionLabel);
			Controls.Add(mGridView);
			Controls.Add(mTemplatesButton);
			Controls.Add(mTemplateCombo);
			Icon = (Icon)resources.GetObject("$this.Icon");
			MaximizeBox = false;
			MinimizeBox = false;
			MinimumSize = new Size(420, 360);
			Name = "BrivoRixQuickEnquireForm";
			Text = "StruM.I.S. Quick Enquire";
			((ISupportInitialize)mGridView).EndInit();
			ResumeLayout(false);
		}
	}
}
