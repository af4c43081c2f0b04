/*
 * Drives three windows of the companion program against a temporary TestModel and checks what each
 * one writes or shows. The enquiry set window saves a set that PropertySetReader reads back. Quick
 * enquire reads a set written straight to the attributes folder, then lists values as objects are
 * selected in the host. Colour by attribute counts values in its grid and leaves its colours in
 * colours.xml in the model folder. Find, Check and WaitFor reach controls by name and let the
 * forms process their messages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Tekla.Structures;
using Tekla.Structures.Model;
using Xunit;

namespace BIMReview.Tests
{
    /// <summary>The companion program's jobs: enquiry sets, quick enquire, colour by attribute.</summary>
    public class CompanionTests
    {
        [Fact]
        public void EnquirySetFormWritesASetTheReaderSplitsByGroupAndSide()
        {
            using (var model = new TestModel())
            {
                using (var form = new BrivoRixPropertySetForm())
                {
                    form.Show();
                    // The set name typed here becomes the file name Status.sps in the model's
                    // attributes folder.
                    Find<ComboBox>(form, "mSetCombo").Text = "Status";
                    // Each tick goes into the named panel's group, on the side that the assertions
                    // below check.
                    Check(form, "mProgressPanel", "SM_DATE_RELEASED");
                    Check(form, "mProgressPanel", "SM_PART_FAB_BY");
                    Check(form, "mAssemblyCategoriesPanel", "SM_QS_CATEGORY");
                    Find<Button>(form, "mSaveButton").PerformClick();
                    form.Close();
                }
                string file = Path.Combine(model.Folder, "attributes", "Status.sps");
                // Both readers give all four groups in a fixed order, empty ones included;
                // SM_DATE_RELEASED is expected only on the assembly side, and SM_PART_FAB_BY and
                // SM_QS_CATEGORY only on the part side.
                Assert.Equal(new[] { "Progress:SM_DATE_RELEASED", "AssemblyCategories:", "MaterialandPurchasingDetails:", "DocumentManagement:" },
                    PropertySetReader.ReadAssemblyKeys(file).Select(g => g.Item1 + ":" + string.Join(" ", g.Item2)));
                Assert.Equal(new[] { "Progress:SM_PART_FAB_BY", "AssemblyCategories:SM_QS_CATEGORY", "MaterialandPurchasingDetails:", "DocumentManagement:" },
                    PropertySetReader.ReadPartKeys(file).Select(g => g.Item1 + ":" + string.Join(" ", g.Item2)));
            }
        }

        [Fact]
        public void QuickEnquireListsTheSetsValuesOfTheSelectedAssemblyOrPart()
        {
            // The assembly holds 86400 × 365 seconds (365 days after UnixEpochTime) and an
            // SM_ON_SITE of 0; the beam inside it holds the shop name and a QS unit of 2.5.
            string assembly = Guid.NewGuid().ToString(), beam = Guid.NewGuid().ToString();
            using (var model = new TestModel(TestModel.Object("Assembly", assembly,
                TestModel.UserProperty("SM_DATE_RELEASED", 86400.0 * 365), TestModel.UserProperty("SM_ON_SITE", 0),
                TestModel.Object("Beam", beam, TestModel.UserProperty("SM_PART_FAB_BY", "Shop 1"), TestModel.UserProperty("SM_QS_UNIT", 2.5)))))
            {
                // A model with no sets yet (no attributes folder) opens with none to choose.
                using (var form = new BrivoRixQuickEnquireForm())
                {
                    form.Show();
                    // With no sets to offer, the template list starts empty.
                    Assert.Empty(Find<ComboBox>(form, "mTemplateCombo").Items);
                    form.Close();
                }
                Directory.CreateDirectory(Path.Combine(model.Folder, "attributes"));
                File.WriteAllText(Path.Combine(model.Folder, "attributes", "Site.sps"),
                    "[Progress]\nSM_DATE_RELEASED\nSM_ON_SITE\nSM_PART_FAB_BY\n[AssemblyCategories]\nSM_QS_UNIT\n[MaterialandPurchasingDetails]\nSM_SUPPLIER_NAME\n[DocumentManagement]\n");
                // Expected rows: group headers with empty values, the date in the current
                // culture's short format, names with their key in brackets where the test shows
                // one, and 2.5 printed as 2.500. SM_SUPPLIER_NAME and the last two groups are
                // absent, so groups that get no value are expected to be left out.
                string[] expected =
                {
                    "Progress:", "Date Released:" + UserAttributeLogic.UnixEpochTime.AddDays(365).ToString("d"), "On Site:Yes",
                    "Fabricated By (SM_PART_FAB_BY):Shop 1", "Assembly Categories:", "QS Unit:2.500"
                };
                using (var form = new BrivoRixQuickEnquireForm())
                {
                    form.Show();
                    DataGridView grid = Find<DataGridView>(form, "mGridView");
                    Find<ComboBox>(form, "mTemplateCombo").SelectedItem = "Site";
                    // The condition is never true, so this pumps messages for the full half second
                    // and the template choice is handled before any selection.
                    WaitFor(() => false, 500);
                    foreach (string guid in new[] { assembly, beam })
                    {
                        // Cleared so the wait below counts only rows produced by this selection.
                        grid.Rows.Clear();
                        var selection = new ArrayList { new Model().SelectModelObject(new Identifier(guid)) };
                        new Tekla.Structures.Model.UI.ModelObjectSelector().Select(selection);
                        WaitFor(() => grid.Rows.Count >= expected.Length, 10000);
                        // The same rows are expected whether the assembly or its beam is selected.
                        Assert.Equal(expected, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value + ":" + r.Cells[1].Value));
                    }
                    form.Close();
                }
            }
        }

        [Fact]
        public void ColourByAttributeColoursEachPartByItsAssemblysValue()
        {
            string[] beams = { Guid.NewGuid().ToString(), Guid.NewGuid().ToString(), Guid.NewGuid().ToString(), Guid.NewGuid().ToString() };
            // Four beams in three assemblies: two under Shop A, one under Shop B, and one whose
            // assembly has no SM_ASS_FAB_BY.
            using (var model = new TestModel(
                TestModel.Object("Assembly", Guid.NewGuid().ToString(), TestModel.UserProperty("SM_ASS_FAB_BY", "Shop A"),
                    TestModel.Object("Beam", beams[0]), TestModel.Object("Beam", beams[1])),
                TestModel.Object("Assembly", Guid.NewGuid().ToString(), TestModel.UserProperty("SM_ASS_FAB_BY", "Shop B"),
                    TestModel.Object("Beam", beams[2])),
                TestModel.Object("Assembly", Guid.NewGuid().ToString(), TestModel.Object("Beam", beams[3]))))
            {
                using (var form = new BrivoRixColourByAttributeForm())
                {
                    form.Show();
                    Find<ComboBox>(form, "mAttributeCombo").SelectedItem = "Fabricated By (SM_ASS_FAB_BY)";
                    // The grid counts parts per value (2 for Shop A, 1 for Shop B), and the
                    // assembly without the attribute gets no row.
                    Assert.Equal(new[] { "Shop A:2", "Shop B:1" },
                        Find<DataGridView>(form, "mGridView").Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value + ":" + r.Cells[1].Value));
                    form.Close();
                }
                Dictionary<string, string> colours = XElement.Load(Path.Combine(model.Folder, "colours.xml")).Elements("Object")
                    .ToDictionary(e => (string)e.Attribute("Guid"), e => (string)e.Attribute("Color"));
                // Colours are read from the file that the stub visualisation writes: Shop A's
                // parts red (1 0 0), Shop B's part cyan (0 1 1).
                Assert.Equal(new[] { "1 0 0", "1 0 0", "0 1 1" }, beams.Take(3).Select(b => colours[b]));
                // The part whose assembly has no value is never coloured.
                Assert.False(colours.ContainsKey(beams[3]));
            }
        }

        private static T Find<T>(Form form, string name) where T : Control
        {
            // Searches nested controls too; throws if no control has the name or if it is of
            // another type.
            return (T)form.Controls.Find(name, true)[0];
        }

        private static void Check(Form form, string panel, string key)
        {
            // Every control in the panel must be a CheckBox (Cast throws otherwise), and the one
            // whose Tag equals the key is ticked; First throws if none matches.
            Find<FlowLayoutPanel>(form, panel).Controls.Cast<CheckBox>().First(c => (string)c.Tag == key).Checked = true;
        }

        /// <summary>Runs the form's messages until the condition holds or the time is up.</summary>
        private static void WaitFor(Func<bool> done, int milliseconds)
        {
            // Timing out does not fail the test; the caller's own assertion does. DoEvents lets
            // the form's handlers and timers run on this thread between checks.
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }
    }
}
