/*
 * Exports TestModels built from XML through PluginHost into a .bswx review file, then reads that
 * file back with StruWalkerDocument to check entities, attributes, assemblies, drawings and
 * charts. The export's message boxes are answered by a WinForms timer in Answering, which returns
 * their texts. Export fills in the options and checks for the completion box, and Read opens the
 * file it wrote. The output path is fixed in the model folder, so every export in a test
 * overwrites the file the next Read opens, and Model_Log.txt next to it is read for log checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using AC.Applications.StruWalker.Controls;
using Tekla.Structures;
using Tekla.Structures.Model;
using Xunit;

namespace BIMReview.Tests
{
    /// <summary>Job 1: the open model exported to a review file.</summary>
    public class ExportJobTests
    {
        /// <summary>A beam assembly, a bolted and welded splice, a concrete beam with three bars, a grid, drawings and a task.</summary>
        const string ModelXml = @"<Model>
  <ProjectInfo Guid='6F1A2C3D-0000-4000-8000-0000000000E1' />
  <AdvancedOption Name='XS_DRAWING_PLOT_FILE_NAME_W' Value='%NAME%' />
  <AdvancedOption Name='XS_DRAWING_PLOT_FILE_NAME_C' Value='%NAME%' />
  <AdvancedOption Name='XS_DRAWING_PLOT_FILE_NAME_A' Value='%NAME%-%REV?R%' />
  <AdvancedOption Name='XS_DRAWING_PLOT_FILE_NAME_G' Value='%NAME%' />
  <AdvancedOption Name='XS_DRAWING_PLOT_FILE_NAME_M' Value='%NAME%' />
  <AdvancedOption Name='XS_UNIQUE_NUMBERS' Value='TRUE' />
  <MaterialItem Name='S355JR' Type='MATERIAL_STEEL' />
  <MaterialItem Name='C30/37' Type='MATERIAL_CONCRETE' />
  <ProfileItem Name='HEA300' Type='PROFILE_I' HEIGHT='290' WIDTH='300' WEB_THICKNESS='8.5' FLANGE_THICKNESS='14' ROUNDING_RADIUS_1='27' />
  <Assembly Guid='A0000001-0000-4000-8000-0000000000E1' Name='BEAM' MainPart='B0000001-0000-4000-8000-0000000000E1'>
    <ReportProperty Name='ASSEMBLY_POS' Type='string' Value='B1' />
    <ReportProperty Name='WEIGHT' Type='double' Value='529.8' />
    <ReportProperty Name='DRAWING.NAME_BASE' Type='string' Value='[B1]' />
    <ReportProperty Name='DRAWING.REVISION.NUMBER' Type='int' Value='2' />
    <Beam Guid='B0000001-0000-4000-8000-0000000000E1' Name='BEAM' Profile='HEA300' Material='S355JR' Class='3' StartPoint='0 0 4000' EndPoint='6000 0 4000'>
      <UserProperty Name='SM_PART_FAB_BY' Type='string' Value='Shop 1' />
      <ReportProperty Name='PART_POS' Type='string' Value='b1' />
      <ReportProperty Name='DRAWING.NAME_BASE' Type='string' Value='[b1]' />
      <ReportProperty Name='PROFILE' Type='string' Value='HEA300' />
      <ReportProperty Name='PROFILE_TYPE' Type='string' Value='I' />
      <ReportProperty Name='WEIGHT' Type='double' Value='529.8' />
    </Beam>
  </Assembly>
  <Assembly Guid='A0000002-0000-4000-8000-0000000000E1' Name='SPLICE' MainPart='D0000001-0000-4000-8000-0000000000E1'>
    <ReportProperty Name='ASSEMBLY_POS' Type='string' Value='S1' />
    <ContourPlate Guid='D0000001-0000-4000-8000-0000000000E1' Name='PLATE' Profile='PL20' Material='S355JR' Class='4'>
      <ContourPoint>10000 -100 1010</ContourPoint><ContourPoint>10300 -100 1010</ContourPoint>
      <ContourPoint>10300 100 1010</ContourPoint><ContourPoint>10000 100 1010</ContourPoint>
      <ReportProperty Name='PART_POS' Type='string' Value='p1' />
      <ReportProperty Name='PROFILE' Type='string' Value='PL20*200' />
      <ReportProperty Name='PROFILE_TYPE' Type='string' Value='B' />
      <ReportProperty Name='LENGTH' Type='double' Value='300' />
      <ReportProperty Name='WIDTH' Type='double' Value='200' />
      <ReportProperty Name='HEIGHT' Type='double' Value='20' />
    </ContourPlate>
    <ContourPlate Guid='D0000002-0000-4000-8000-0000000000E1' Name='PLATE' Profile='PL20' Material='S355JR' Class='4'>
      <ContourPoint>10200 -100 1030</ContourPoint><ContourPoint>10500 -100 1030</ContourPoint>
      <ContourPoint>10500 100 1030</ContourPoint><ContourPoint>10200 100 1030</ContourPoint>
      <ReportProperty Name='PART_POS' Type='string' Value='P1' />
      <ReportProperty Name='PROFILE' Type='string' Value='PL20*200' />
      <ReportProperty Name='PROFILE_TYPE' Type='string' Value='B' />
    </ContourPlate>
    <ContourPlate Guid='D0000003-0000-4000-8000-0000000000E1' Name='STIFFENER' Profile='PL10' Material='S355JR' Class='4'>
      <ContourPoint>10100 -80 1020</ContourPoint><ContourPoint>10100 80 1020</ContourPoint>
      <ContourPoint>10100 80 1120</ContourPoint><ContourPoint>10100 -80 1120</ContourPoint>
      <ReportProperty Name='PART_POS' Type='string' Value='p3' />
      <ReportProperty Name='PROFILE' Type='string' Value='PL10*160' />
      <ReportProperty Name='PROFILE_TYPE' Type='string' Value='B' />
    </ContourPlate>
  </Assembly>
  <BoltArray Guid='E0000001-0000-4000-8000-0000000000E1' BoltSize='20' Tolerance='2' CutLength='100' BoltStandard='8.8XOX' BoltType='BOLT_TYPE_SITE'
      Bolt='true' Washer1='true' Nut1='true' FirstPosition='10250 -50 1040' SecondPosition='10250 50 1040' Normal='0 0 1' BoltDistX='100' BoltDistY='0'
      PartToBoltTo='D0000001-0000-4000-8000-0000000000E1' PartToBeBolted='D0000002-0000-4000-8000-0000000000E1'>
    <ReportProperty Name='NAME' Type='string' Value='M20x70 8.8XOX' />
    <ReportProperty Name='WASHER.NAME' Type='string' Value='WASHER M20' />
    <ReportProperty Name='NUT.NAME' Type='string' Value='NUT M20' />
    <ReportProperty Name='BOLT_STANDARD' Type='string' Value='8.8XOX' />
    <ReportProperty Name='TYPE1' Type='string' Value='8.8XOX' />
    <ReportProperty Name='WASHER.TYPE' Type='string' Value='WASHER' />
    <ReportProperty Name='NUT.TYPE' Type='string' Value='NUT' />
    <ReportProperty Name='LENGTH' Type='double' Value='70' />
    <ReportProperty Name='DIAMETER' Type='double' Value='20' />
  </BoltArray>
  <Weld Guid='F0000001-0000-4000-8000-0000000000E1' MainObject='D0000001-0000-4000-8000-0000000000E1' SecondaryObject='D0000003-0000-4000-8000-0000000000E1'
      TypeAbove='WELD_TYPE_FILLET' TypeBelow='WELD_TYPE_FILLET' SizeAbove='6' SizeBelow='6' ShopWeld='true' />
  <Assembly Guid='A0000003-0000-4000-8000-0000000000E1' Name='CONCRETE BEAM' Type='PRECAST_ASSEMBLY' MainPart='C0000001-0000-4000-8000-0000000000E1'>
    <ReportProperty Name='ASSEMBLY_POS' Type='string' Value='CB1' />
    <Beam Guid='C0000001-0000-4000-8000-0000000000E1' Name='CONCRETE BEAM' Profile='500*300' Material='C30/37' Class='7' StartPoint='0 8000 0' EndPoint='6000 8000 0'>
      <ReportProperty Name='PART_POS' Type='string' Value='cb1' />
      <RebarGroup Guid='C0000002-0000-4000-8000-0000000000E1' Name='BOTTOM BARS' Class='5' Grade='B500B' Size='20' Spacings='100 100' SpacingDirection='0 1 0'>
        <Point>50 7900 -200</Point><Point>5950 7900 -200</Point>
        <ReportProperty Name='REBAR_POS' Type='string' Value='r1' />
      </RebarGroup>
    </Beam>
  </Assembly>
  <Grid Guid='F0000002-0000-4000-8000-0000000000E1' CoordinateX='0 6000' LabelX='A B' CoordinateY='0 8000' LabelY='1 2' CoordinateZ='0 4000' LabelZ='+0 +4000'
      ExtensionLeftX='2000' ExtensionLeftY='2000' ExtensionRightX='2000' ExtensionRightY='2000' />
  <DrawingData Guid='F0000010-0000-4000-8000-0000000000E1' Kind='GADrawing' Name='G1' Mark='[G1]'>
    <ReportProperty Name='DRAWING.NAME_BASE' Type='string' Value='[G1]' />
  </DrawingData>
  <DrawingData Guid='F0000011-0000-4000-8000-0000000000E1' Kind='MultiDrawing' Name='S1.1' Mark='[S1.1]'>
    <ReportProperty Name='DRAWING.NAME_BASE' Type='string' Value='[S1.1]' />
  </DrawingData>
  <TaskScenario Guid='F0000020-0000-4000-8000-0000000000E1' Id='900' Name='Erection' />
  <Task Guid='F0000021-0000-4000-8000-0000000000E1' Name='Beams' Scenario='F0000020-0000-4000-8000-0000000000E1'
      PlannedStartDate='2026-01-05T07:00:00' PlannedEndDate='2026-01-06T16:00:00' Completeness='50' Members='A0000001-0000-4000-8000-0000000000E1'>
    <UserProperty Name='PLAN_WORK' Type='double' Value='16' />
  </Task>
</Model>";

        /// <summary>A girder of a web and a flange plate, with no position, and a third plate that gives no solid.</summary>
        const string GirderXml = @"<Model>
  <Assembly Guid='A0000009-0000-4000-8000-0000000000E1' Name='GIRDER' MainPart='D0000009-0000-4000-8000-0000000000E1'>
    <ContourPlate Guid='D0000009-0000-4000-8000-0000000000E1' Name='WEB' Profile='PL10' Material='S355JR' Class='2'>
      <ContourPoint>0 0 0</ContourPoint><ContourPoint>3000 0 0</ContourPoint><ContourPoint>3000 0 500</ContourPoint><ContourPoint>0 0 500</ContourPoint>
    </ContourPlate>
    <ContourPlate Guid='D000000A-0000-4000-8000-0000000000E1' Name='FLANGE' Profile='PL20' Material='S355JR' Class='2'>
      <ContourPoint>0 -100 510</ContourPoint><ContourPoint>3000 -100 510</ContourPoint><ContourPoint>3000 100 510</ContourPoint><ContourPoint>0 100 510</ContourPoint>
    </ContourPlate>
    <ContourPlate Guid='D000000B-0000-4000-8000-0000000000E1' Name='FLANGE' Profile='PL20' Material='S355JR' Class='2'>
      <ContourPoint>0 -100 -10</ContourPoint><ContourPoint>3000 -100 -10</ContourPoint>
    </ContourPlate>
  </Assembly>
</Model>";

        static TestModel Model(string boltAttributes = "")
        {
            // The extra attributes go right after BoltDistY='0', so they land on the one BoltArray
            // element; with the default empty text only a space is added, which the parser
            // ignores.
            return new TestModel(XElement.Parse(ModelXml.Replace("BoltDistY='0'", "BoltDistY='0' " + boltAttributes)).Elements());
        }

        /// <summary>
        /// Runs the export, answering its boxes as a user would (Yes to the numbering prompt, OK
        /// elsewhere); returns their texts.
        /// </summary>
        static List<string> Answering(Func<bool> export)
        {
            var boxes = new List<string>();
            using (var timer = new Timer { Interval = 100 })
            {
                // Ticks run on the UI thread while export() sits in a modal box's message loop, so
                // each box is answered as it appears.
                timer.Tick += (s, e) =>
                {
                    // Copied with ToList because a click closes a form and changes OpenForms while
                    // it is being walked.
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (form.GetType().Name == "MessageBoxForm")
                        {
                            // The framework's message box form keeps its text in the private field
                            // msgbox_text, read here by reflection.
                            boxes.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                            // Yes is preferred so the numbering prompt is accepted; a box without
                            // Yes gets its first button. Ampersands are stripped because they mark
                            // access keys.
                            var buttons = form.Controls.OfType<Button>().ToList();
                            (buttons.FirstOrDefault(b => b.Text.Replace("&", "") == "Yes") ?? buttons.First()).PerformClick();
                        }
                        else if (form.GetType().Name == "MessageScrollBox")
                        {
                            // The scrolling box shows its text in messageTextBox and is closed
                            // with its okButton.
                            boxes.Add(form.Controls.Find("messageTextBox", true)[0].Text);
                            ((Button)form.Controls.Find("okButton", true)[0]).PerformClick();
                        }
                    }
                };
                timer.Start();
                // The assertion sits inside the using block, so the timer keeps answering until
                // the export returns and is disposed right after.
                Assert.True(export());
            }
            return boxes;
        }

        /// <summary>Exports with the given options (the others 0 or empty) into the model folder; returns the boxes' texts.</summary>
        static List<string> Export(TestModel model, params object[] options)
        {
            // Options come as name, value pairs: ("exclude_bolts", 1, "exclude_holes", 1) sets two
            // keys. An odd count throws at options[i + 1], and a repeated name keeps its last
            // value; any name not given keeps the default output path.
            var values = new Dictionary<string, object> { { "output_file_path", Path.Combine(model.Folder, "Model.bswx") } };
            for (int i = 0; i < options.Length; i += 2)
                values[(string)options[i]] = options[i + 1];
            List<string> boxes = Answering(() => PluginHost.Program.Start("BIMReviewExport", values));
            // Each export run by this helper must end with the completion box, so its text is the
            // last one recorded.
            Assert.StartsWith(BIMReviewStrings.ExportCompleteCaption, boxes.Last());
            return boxes;
        }

        static StruWalkerModel Read(TestModel model)
        {
            // Only the document's first model is checked.
            return StruWalkerDocument.DeserializeFromFile(Path.Combine(model.Folder, "Model.bswx"), new AdditionalSerialisedData()).Models.First();
        }

        static T Attribute<T>(AttributeOwner owner, string key)
        {
            // Starts at default(T), null for strings and 0 for numbers, before GetAttribute fills
            // it by reference.
            T value = default(T);
            owner.GetAttribute(key, ref value);
            return value;
        }

        static Entity Entity(StruWalkerModel model, string guid)
        {
            // Instance IDs are expected in lower case, so the GUID is lowered before matching;
            // Single throws when no entity or several match.
            return model.Entities.Single(e => e.InstanceID == guid.ToLower());
        }

        static double Extent(Entity entity, Func<AC.Shared.Geometry.Vector3, double> axis)
        {
            // Takes one coordinate of the start vertex of every coedge in every face loop; the
            // largest minus the smallest is the body's extent along that axis.
            var positions = entity.Body.ExtractBrepSolid().FaceList.SelectMany(f => f.LoopList).SelectMany(l => l.CoedgeList).Select(c => axis(c.StartVertex.Position)).ToList();
            return positions.Max() - positions.Min();
        }

        [Fact]
        public void ExportThroughItsDialogWritesTheModelIntoTheReviewFileAndTheLog()
        {
            using (var model = Model())
            {
                // Maps the PROFILE_TYPE report property to an attribute shown as Section Type,
                // checked on the beam below.
                File.WriteAllText(Path.Combine(model.Folder, "BIMReviewExportReportProperties.xml"),
                    "<Attributes><Attribute Key='PROFILE_TYPE' DisplayName='Section Type' DataType='Text' /></Attributes>");
                string output = Path.Combine(model.Folder, "Model.bswx");
                List<string> boxes;
                using (var timer = new Timer { Interval = 100 })
                {
                    timer.Tick += (s, e) =>
                    {
                        // Tag marks a dialog already filled, so later ticks neither fill it again
                        // nor click OK twice.
                        var form = Application.OpenForms.OfType<ExportPluginForm>().FirstOrDefault(f => f.Tag == null);
                        if (form != null)
                        {
                            form.Tag = "filled";
                            form.Controls.Find("mOutputFileTextBox", true)[0].Text = output;
                            ((CheckBox)form.Controls.Find("mCompleteAssembliesCheckBox", true)[0]).Checked = true;
                            var ok = (Button)form.Controls.Find("okButton", true)[0];
                            // BeginInvoke posts the click so it runs after this tick returns, from
                            // the dialog's own message loop.
                            form.BeginInvoke(new Action(ok.PerformClick));
                        }
                    };
                    timer.Start();
                    // Boxes raised after OK are answered by Answering's own timer; this timer only
                    // fills the export dialog.
                    boxes = Answering(() => PluginHost.Program.ShowDialog("BIMReviewExport"));
                }
                // The first box is expected to be the numbering prompt, answered Yes, and the last
                // the completion report naming the output path.
                Assert.Equal(BIMReviewStrings.NumberingPromptCaption, boxes.First());
                Assert.StartsWith(BIMReviewStrings.ExportCompleteCaption + " : " + output, boxes.Last());
                // Marks p1 and P1 differ only in case.
                Assert.Contains(BIMReviewStrings.CaseInsensitiveMarksWarningCaption, boxes.Last());

                StruWalkerModel file = Read(model);
                Entity beam = Entity(file, "B0000001-0000-4000-8000-0000000000E1");
                Assert.Equal("b0000001-0000-4000-8000-0000000000e1", Attribute<string>(beam, "GUID"));
                Assert.Equal("b1 HEA300 S355JR Shop 1 I", string.Join(" ", new[] { "Mark", "Profile", "Material", "Fabricated By", "Section Type" }.Select(k => Attribute<string>(beam, k))));
                Assert.Equal(529.8, Attribute<AC.Shared.Utility.Mass>(beam, "Weight").Kilograms);
                // 8.5 mm is the WEB_THICKNESS of the HEA300 profile item, not a report property of
                // the beam.
                Assert.Equal(8.5, Attribute<AC.Shared.Utility.Length>(beam, "Web Thickness").Millimeters);
                var beamAssembly = file.Assemblies.Single(a => Attribute<string>(a, "Mark") == "B1");
                // Complete assemblies is ticked in the dialog, so the B1 assembly holds the very
                // beam entity, checked by reference.
                Assert.Same(beam, beamAssembly.Entities.Single());

                // Both lapped plates are drilled; the bolts come with their washers and nuts.
                foreach (string plate in new[] { "D0000001-0000-4000-8000-0000000000E1", "D0000002-0000-4000-8000-0000000000E1" })
                    Assert.True(Entity(file, plate).Body.ExtractBrepSolid().FaceList.Count() > 6);
                // Unsplit, the bolt array entity carries all eight solids; with split_bolts in the
                // next test it keeps four, and the washer and nut become two child entities.
                Assert.Equal(8, Entity(file, "E0000001-0000-4000-8000-0000000000E1").Body.ExtractBrepSolid().Lumps.Count);
                // The weld is found by its own GUID and must be written as a Weld entity.
                Assert.IsType<AC.Applications.StruWalker.Controls.Welding.Weld>(Entity(file, "F0000001-0000-4000-8000-0000000000E1"));
                // Only the X and Y labels are expected as grid lines; the Z levels add none.
                Assert.Equal("A B 1 2", string.Join(" ", file.Grid.Lines.Select(l => l.Label)));
                Entity bars = Entity(file, "C0000002-0000-4000-8000-0000000000E1");
                // The bar group's two points share a Z of -200 and its spacing runs along Y, so
                // its Z extent should be the bar size, 20, to one decimal place.
                Assert.Equal(20.0, Extent(bars, p => p.Z), 1);

                string log = File.ReadAllText(Path.Combine(model.Folder, "Model_Log.txt"));
                // Each log line pads the option name with dots to 64 characters, then adds a space
                // and the value: Yes for the ticked box, the model's own text TRUE for the
                // advanced option.
                Assert.Contains("Complete_Assemblies".PadRight(64, '.') + " Yes", log);
                Assert.Contains("XS_UNIQUE_NUMBERS".PadRight(64, '.') + " TRUE", log);
            }
        }

        [Fact]
        public void OptionsChangeTheFileAsTheySay()
        {
            using (var model = Model())
            {
                // Selects the beam in the host; selected_parts_only then exports just that part.
                Assert.True(PluginHost.Program.Select(new[] { "B0000001-0000-4000-8000-0000000000E1" }));
                Export(model, "selected_parts_only", 1);
                Assert.Equal("b1", Attribute<string>(Read(model).Entities.Single(), "Mark"));

                // Options not passed are 0, so this export has selected_parts_only and
                // complete_assemblies off.
                Export(model, "exclude_bolts", 1, "exclude_holes", 1, "exclude_welds", 1, "exclude_cuts", 1);
                StruWalkerModel file = Read(model);
                // A plain plate is a six-faced box, so the lapped plate drops back to six faces
                // with holes and cuts excluded, against the more than six checked in the dialog
                // test.
                Assert.Equal(6, Entity(file, "D0000001-0000-4000-8000-0000000000E1").Body.ExtractBrepSolid().FaceList.Count());
                // The bolt and weld GUIDs start with E and F, lower case in the file, so no entity
                // may come from them.
                Assert.DoesNotContain(file.Entities, e => e.InstanceID.StartsWith("e") || e.InstanceID.StartsWith("f"));
                // Without complete_assemblies, the assemblies are written with no entities in
                // them.
                Assert.All(file.Assemblies, a => Assert.Empty(a.Entities));

                // Split bolts: the bolt, its washer and its nut are entities of their own.
                Export(model, "complete_assemblies", 1, "split_bolts", 1);
                file = Read(model);
                Entity bolts = Entity(file, "E0000001-0000-4000-8000-0000000000E1");
                // Split, the array entity keeps four solids, and the washer and nut are two
                // entities whose parent is the array.
                Assert.Equal(4, bolts.Body.ExtractBrepSolid().Lumps.Count);
                Assert.Equal(2, file.Entities.Count(e => e.ParentEntity == bolts));
                Assert.Equal(7, file.Assemblies.Single(a => Attribute<string>(a, "Mark") == "S1").Entities.Count);

                // US-style plates change the PL prefix to FL: the plate reported as PL20*200 is
                // expected with the profile FL200.0.
                Export(model, "plates_us_style", 1, "plate_prefixes", "PL", "new_prefix", "FL");
                Assert.Equal("FL200.0", Attribute<string>(Entity(Read(model), "D0000001-0000-4000-8000-0000000000E1"), "Profile"));
            }
        }

        [Fact]
        public void AMergedGirderIsOnePlateAndItsPartsAreNotExportedAgain()
        {
            using (var model = new TestModel(XElement.Parse(GirderXml).Elements()))
            {
                // merge_girder joins the assembly's plates into one entity.
                Export(model, "merge_girder", 1);
                Entity plate = Read(model).Entities.Single();
                // The merged entity keeps the GUID of the web, which is the assembly's MainPart.
                Assert.Equal("d0000009-0000-4000-8000-0000000000e1", plate.InstanceID);
                // Two solids, the web and the upper flange, since the third plate's two contour
                // points give none.
                Assert.Equal(2, plate.Body.ExtractBrepSolid().Lumps.Count);
            }
        }

        [Fact]
        public void SplitBoltsNeedNoReportedStandardAndABoltSetMustHaveTheGroupsWasher()
        {
            string bolts = "E0000001-0000-4000-8000-0000000000E1";
            // The regex removes the BOLT_STANDARD and TYPE1 report properties from the bolt array,
            // so splitting gets no reported standard.
            using (var model = new TestModel(XElement.Parse(Regex.Replace(ModelXml, "<ReportProperty Name='(BOLT_STANDARD|TYPE1)'[^>]*/>", "")).Elements()))
            {
                Export(model, "split_bolts", 1);
                StruWalkerModel file = Read(model);
                // The washer and nut still come out as the two children of the bolt array.
                Assert.Equal(2, file.Entities.Count(e => e.ParentEntity == Entity(file, bolts)));
            }
            // The bolt set list is read from this machine-wide application data folder, not from
            // the model folder.
            string sets = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BrivoRix Ltd", "BIMReview", "Tekla", "Bolt.sets");
            Directory.CreateDirectory(Path.GetDirectoryName(sets));
            // The two sets share the bolt and nut types and differ in washer; the group's
            // WASHER.TYPE is WASHER, so only Plain matches.
            File.WriteAllText(sets, "<BoltSets><BoltSet Name='Plain' Type='8.8XOX,WASHER,NUT' /><BoltSet Name='Hardened' Type='8.8XOX,HARDENED,NUT' /></BoltSets>");
            try
            {
                using (var model = Model())
                {
                    Export(model);
                    // With no export options at all, the bolts still get the Bolt Set attribute of
                    // the matching set.
                    Assert.Equal("Plain", Attribute<string>(Entity(Read(model), bolts), "Bolt Set"));
                }
            }
            finally
            {
                // Removes the file; the next step empties the static BoltSets dictionary by
                // reflection, so later tests in the same process run without these sets.
                File.Delete(sets);
                // The loaded sets outlive the file.
                ((IDictionary)typeof(BIMReviewExport).GetField("BoltSets", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            }
        }

        [Fact]
        public void DrawingFilesNamedByThePlotTemplatesAreAttached()
        {
            using (var model = Model())
            {
                string folder = Path.Combine(model.Folder, "drawings");
                // The sub folder checks that files are found below the drawing folder too.
                Directory.CreateDirectory(Path.Combine(folder, "sub"));
                // Empty files are enough because only names are matched: b1.pdf for the part,
                // B1-R.dxf for the B1 assembly under its revision template, G1.pdf for the general
                // arrangement and S1_1.dwg for the multi drawing named S1.1.
                foreach (string name in new[] { "b1.pdf", "sub/B1-R.dxf", "G1.pdf", "S1_1.dwg" })
                    File.WriteAllText(Path.Combine(folder, name), "");
                // include_gas and include_multi add the general arrangement and multi drawings to
                // the file's drawing list.
                Export(model, "export_drawings", 1, "drawing_file_folder", folder, "include_gas", 1, "include_multi", 1);
                StruWalkerModel file = Read(model);
                // The part's drawing is attached to its body; pdf, dxf and dwg files are all
                // matched in this test.
                Assert.Equal("b1.pdf", Attribute<string>(Entity(file, "B0000001-0000-4000-8000-0000000000E1").Body, "Drawing"));
                // Assemblies come in model order: B1, the splice S1 with the multi drawing, and
                // CB1 with none.
                Assert.Equal(new[] { "B1-R.dxf", "S1_1.dwg", null }, file.Assemblies.Select(a => Attribute<string>(a, "Drawing")));
                Assert.Equal("View Assembly GeneralArrangement Multi", string.Join(" ", file.DrawingsContainer.Files.Select(f => f.Type)));
                // The concrete beam's assembly has neither name nor revision: its drawing is missing.
                Assert.Contains("MISSING DRAWING FILES:" + Environment.NewLine + "Drawing= -" + Environment.NewLine, File.ReadAllText(Path.Combine(model.Folder, "Model_Log.txt")));

                // A character not allowed in a file name, in the part's template, is replaced with '_'.
                XDocument host = model.Read();
                host.Root.Elements("AdvancedOption").Single(o => (string)o.Attribute("Name") == "XS_DRAWING_PLOT_FILE_NAME_W").SetAttributeValue("Value", "%NAME%/W");
                // Saved to the model file so that the next export reads the changed template.
                host.Save(model.FileName);
                // Made to match the name the changed template now gives.
                File.WriteAllText(Path.Combine(folder, "b1_W.pdf"), "");
                Export(model, "export_drawings", 1, "drawing_file_folder", folder);
                Assert.Equal("b1_W.pdf", Attribute<string>(Entity(Read(model), "B0000001-0000-4000-8000-0000000000E1").Body, "Drawing"));
            }
        }

        [Fact]
        public void TasksBecomeAGanttChartInWorkingDaysOfTheNonWorkingDaysFile()
        {
            using (var model = Model())
            {
                // shift builds one VEVENT block marked as a working day of the weekly schedule;
                // the trailing empty string ends it with a newline.
                Func<string, string, string, string> shift = (start, end, summary) => string.Join(Environment.NewLine, "BEGIN:VEVENT",
                    "DTSTART:" + start, "DTEND:" + end, "SUMMARY:" + summary, "ISWORKINGDAY=True", "ISDAYOFWEEKSCHEDULE=True", "END:VEVENT", "");
                // The two Monday shifts give 5 + 3 = 8 working hours; the night shift runs from
                // 22:00 to 06:00, also 8 hours.
                File.WriteAllText(Path.Combine(model.Folder, "nonworkingdays.nwd"), shift("20260105T070000", "20260105T120000", "Morning")
                    + shift("20260105T130000", "20260105T160000", "Afternoon") + shift("20260106T220000", "20260107T060000", "Night"));
                // The task's only member is the B1 assembly; the beam inside it is expected to
                // carry the task name under EUA plus the chart name.
                Export(model, "export_gantt_charts", 1, "complete_assemblies", 1);
                StruWalkerModel file = Read(model);
                // The one scenario gives the one chart, named after the scenario and the planned
                // caption.
                GanttChartDocument chart = file.GanttCharts.Values.Single();
                string name = "Erection - " + BIMReviewStrings.PlannedCaption;
                Assert.Equal(name, chart.Definition.Name);
                // The night from Tuesday to Wednesday is filed under the day it starts.
                Assert.Equal(new[] { "Monday", "Tuesday" }, chart.WeekdaySchedule.Keys);
                // PLAN_WORK of 16 hours in days of 8 working hours.
                Assert.Equal(TimeSpan.FromDays(2), chart.Data.Tables["Tasks"].Rows.Cast<System.Data.DataRow>().Single()["TaskDuration"]);
                Assert.Equal("Beams", Attribute<string>(Entity(file, "B0000001-0000-4000-8000-0000000000E1"), "EUA" + name));
            }
        }

        [Fact]
        public void AnEmptyOutputPathAsksForTheFileAndTheChosenVersionIsTheFiles()
        {
            using (var model = Model())
            {
                string output = Path.Combine(model.Folder, "Model.bswx");
                using (var timer = new Timer { Interval = 100 })
                {
                    timer.Tick += (s, e) =>
                    {
                        // As a user: the whole path of the file typed in the name box and the V6 type chosen.
                        Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Save As" && f.Tag == null);
                        if (dialog != null)
                        {
                            // Tag keeps the dialog from being handled twice.
                            dialog.Tag = "typed";
                            // The first combo is taken as the file type list and the second as the
                            // name box; this depends on the dialog's control order.
                            var boxes = dialog.Controls.OfType<ComboBox>().ToList();
                            boxes[0].SelectedIndex = 1;
                            boxes[1].Text = output;
                            dialog.Controls.OfType<Button>().Single(b => b.Text == "Save").PerformClick();
                        }
                    };
                    timer.Start();
                    // No options at all, so the output path is empty and the Save As dialog opens.
                    Assert.StartsWith(BIMReviewStrings.ExportCompleteCaption + " : " + output, Answering(() => PluginHost.Program.Start("BIMReviewExport", new Dictionary<string, object>())).Last());
                }
                // The chosen version is kept in a static field; it is cleared so that later
                // exports in the process write their default version.
                BIMReviewExport.BIMReviewFileVersion = null;
                // The file's own header must record V6.
                Assert.Equal((byte)StruWalkerDocument.FileVersion.V6, StruWalkerDocument.DeserializeFromFile(output, new AdditionalSerialisedData()).DocumentFileVersion);
            }
        }

        [Fact]
        public void WithoutAModelFolderTheExportEndsWithNeitherFileNorMessage()
        {
            string output = Path.Combine(Path.GetTempPath(), "NoModel-" + Guid.NewGuid().ToString("N") + ".bswx");
            // With this variable cleared there is no model folder to export from.
            Environment.SetEnvironmentVariable("HOST_MODEL_PATH", null);
            // Neither a box, nor the output file, nor its _Log.txt is expected.
            Assert.Empty(Answering(() => PluginHost.Program.Start("BIMReviewExport", new Dictionary<string, object> { { "output_file_path", output } })));
            Assert.False(File.Exists(output) || File.Exists(output.Replace(".bswx", "_Log.txt")));
        }

        [Fact]
        public void OnlyThePartOfTheHoleFlagCountedFromTheBoltHeadGetsTheSlot()
        {
            // Extra bolt attributes: slots 30 long in X, the Hole2 flag set, and odd slot
            // rotation.
            using (var model = Model("SlottedHoleX='30' Hole2='true' RotateSlots='ROTATE_SLOTS_ODD'"))
            {
                var host = new Tekla.Structures.Model.Model();
                // One manager gathers the holes of both parts before resolving them, so
                // CalculateHoles must run for both parts first.
                var manager = new BoltHoleManager(host);
                // The upper plate is under the bolt head (the group's Z axis points up).
                var holes = new[] { "D0000002-0000-4000-8000-0000000000E1", "D0000001-0000-4000-8000-0000000000E1" }.Select(guid =>
                {
                    var part = (Part)host.SelectModelObject(new Identifier(guid));
                    // Each plate is lapped by the one bolt group, so it has a single hole
                    // collection.
                    return manager.CalculateHoles(part, part.GetSolid()).HoleCollections.Values.Single();
                }).ToList();
                // Resolving after both parts are known lets the manager decide which part is
                // counted second from the bolt head.
                manager.ResolveComplexHoles();
                Assert.Null(holes[0].SlotDefinition);
                Assert.Equal(30.0, holes[1].SlotDefinition.Length);
                // Odd rotation turns the slot of the second part to the group's Y axis.
                Assert.Equal(SlotDefinition.DirectionEnum.Y, holes[1].SlotDefinition.Direction);
            }
        }

        [Fact]
        public void MissingNCFilesAreListedAmongTheWarnings()
        {
            using (var model = Model())
            {
                string nc = Path.Combine(model.Folder, "nc");
                Directory.CreateDirectory(Path.Combine(nc, "sub"));
                // Put in a sub folder to check that the search reaches below the NC folder; the
                // text ST is only file content.
                File.WriteAllText(Path.Combine(nc, "sub", "b1.nc1"), "ST");
                // x9 matches no part, so it must appear among the warnings with its full path.
                File.WriteAllText(Path.Combine(nc, "x9.nc1"), "ST");
                var boxes = Export(model, "export_cam_files", 1, "cam_file_folder", nc);
                StruWalkerModel file = Read(model);
                Assert.Equal("b1.nc1", Attribute<string>(Entity(file, "B0000001-0000-4000-8000-0000000000E1").Body, "CamFile"));
                string completion = boxes.Last();
                // The stiffener p3 has no NC file, so it is named in the missing-file warning.
                Assert.Contains(string.Format(BIMReviewStrings.MissingNCFilesSingleCaption, "p3"), completion);
                Assert.Contains(Path.Combine(nc, "x9.nc1"), completion);
            }
        }
    }
}
