/*
 * Tests the import job, which writes a review file's attribute data back onto the model.
 * ReviewFile builds and saves a review document in which the beam, the plate and the assembly each
 * carry a GUID link, twelve EUA-keyed user attributes and a phase. Each test imports that file in
 * one of three ways: through the plug-in dialog, through a direct start with an input path, or by
 * calling the attribute logic itself. Property then reads the result back from the open model. It
 * returns each user property boxed as stored, or null when the property is absent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using AC.Applications.StruWalker.Controls;
using AC.Shared.Geometry;
using AC.Shared.Utility;
using Tekla.Structures;
using Tekla.Structures.Model;
using Xunit;

namespace BIMReview.Tests
{
    /// <summary>Job 2: attribute data of a review file written back onto the model.</summary>
    public class ImportJobTests
    {
        const string ProjectGuid = "6F1A2C3D-0000-4000-8000-00000000000A";
        /// <summary>
        /// Fresh GUIDs are shared by Model and ReviewFile, so the GUID attribute in the file
        /// matches the model objects.
        /// </summary>
        static readonly string Assembly = Guid.NewGuid().ToString(), Beam = Guid.NewGuid().ToString(), Plate = Guid.NewGuid().ToString();

        static TestModel Model(params object[] projectProperties)
        {
            var phase = new XElement("Phase", new XAttribute("Number", 1), new XAttribute("Name", "Phase 1"));
            // ProjectInfo carries ProjectGuid plus any extra project properties passed in. All
            // three objects start in phase 1, so the imported phase is a visible change.
            return new TestModel(new XElement("ProjectInfo", new XAttribute("Guid", ProjectGuid), projectProperties),
                TestModel.Object("Assembly", Assembly, new XAttribute("MainPart", Beam), phase,
                    TestModel.Object("Beam", Beam, phase), TestModel.Object("ContourPlate", Plate, phase)));
        }

        /// <summary>A review file as the review application leaves it: the two parts and the assembly with EUA values and a phase.</summary>
        static string ReviewFile(string folder, string modelId)
        {
            // ModelID is what the import compares against the project's GUID, as the GUID test
            // below shows.
            var document = new StruWalkerDocument { ModelID = modelId };
            var model = new StruWalkerModel(StruWalkerModel.ModelSource.TeklaStructures);
            document.AddModel(model);
            // The GUID attribute ties each review entity to the model object with the same GUID.
            model.AddAttributeDefinition("GUID", typeof(string));
            var types = new Dictionary<string, Type>
            {
                { "Paint Area", typeof(float) }, { "Coats", typeof(int) }, { "Inspected", typeof(bool) }, { "Inspection Date", typeof(DateTime) },
                { "Inspector", typeof(string) }, { "Cut Length", typeof(Length) }, { "Surface", typeof(Area) }, { "Net Volume", typeof(Volume) },
                { "Weight", typeof(Mass) }, { "On Hold", typeof(bool) }, { "Invoiced", typeof(bool) }, { "Date Cut", typeof(DateTime) }
            };
            // Each Key is "EUA" plus the name, so values are set under the prefixed key. They come
            // back in the model under the plain name, with a unit suffix for Length, Area, Volume
            // and Mass.
            foreach (var type in types)
                model.AddUserAttributeDefinition(type.Key, type.Value).Key = "EUA" + type.Key;
            // The phase definitions keep their default keys and are set through the definition
            // indexer. The import turns them into the object's phase rather than into user
            // properties.
            var phaseNumber = model.AddUserAttributeDefinition("Phase Number", typeof(int));
            var phaseName = model.AddUserAttributeDefinition("Phase Name", typeof(string));
            var owners = new List<AttributeOwner>();
            foreach (string guid in new[] { Beam, Plate })
            {
                var entity = new Entity(model, null, Matrix4.Identity, Color.Gray);
                model.AddEntity(entity);
                entity.SetAttribute("GUID", guid);
                owners.Add(entity);
            }
            var assembly = new AC.Applications.StruWalker.Controls.Assembly(model);
            model.AddAssembly(assembly);
            assembly.SetAttribute("GUID", Assembly);
            owners.Add(assembly);
            // All three owners get the same values, so the assertion loop can check every GUID
            // alike.
            foreach (AttributeOwner owner in owners)
            {
                owner.SetAttribute("EUAPaint Area", 2.5f);
                owner.SetAttribute("EUACoats", 3);
                owner.SetAttribute("EUAInspected", false);
                owner.SetAttribute("EUAInspection Date", new DateTime(2021, 6, 1));
                owner.SetAttribute("EUAInspector", "J. Smith");
                // Each cast wraps the raw number in its measure type, so 1500.0 comes back as
                // 1500.0 under "Cut Length [mm]".
                owner.SetAttribute("EUACut Length", (Length)1500.0);
                owner.SetAttribute("EUASurface", (Area)2e6);
                owner.SetAttribute("EUANet Volume", (Volume)3e7);
                owner.SetAttribute("EUAWeight", (Mass)120.5);
                owner.SetAttribute("EUAOn Hold", true);
                owner.SetAttribute("EUAInvoiced", false);
                owner.SetAttribute("EUADate Cut", new DateTime(2021, 5, 1));
                owner.Attributes[phaseNumber] = 7;
                owner.Attributes[phaseName] = "Erection";
            }
            string path = Path.Combine(folder, "Review.bswx");
            document.SerializeToFile(path, StruWalkerDocument.FileFormat.Zip, new AdditionalSerialisedData());
            return path;
        }

        /// <summary>The object's user property as the model file now holds it (boxed as string, double or int).</summary>
        static object Property(string guid, string name)
        {
            var values = new Hashtable();
            new Model().SelectModelObject(new Identifier(guid)).GetAllUserProperties(ref values);
            // Hashtable returns null for a missing key, which the tests use to assert that nothing
            // was written.
            return values[name];
        }

        [Fact]
        public void ImportThroughItsDialogWritesTheFilesAttributesAndPhasesOntoTheModel()
        {
            using (var model = Model())
            {
                string file = ReviewFile(model.Folder, ProjectGuid);
                var boxes = new List<string>();
                // A Windows Forms timer ticks on the UI thread and keeps firing inside the modal
                // loop of ShowDialog. That lets the handler drive the dialog from within the same
                // thread.
                using (var timer = new Timer { Interval = 100 })
                {
                    timer.Tick += (s, e) =>
                    {
                        foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                        {
                            // Tag marks the form as handled, so later ticks do not type the path
                            // and click OK again.
                            if (form is ImportPluginForm && form.Tag == null)
                            {
                                form.Tag = "typed";
                                form.Controls.Find("mInputFileTextBox", true)[0].Text = file;
                                var ok = (Button)form.Controls.Find("okButton", true)[0];
                                // BeginInvoke posts the click, so it runs after this Tick handler
                                // returns.
                                form.BeginInvoke(new Action(ok.PerformClick));
                            }
                            else if (form.GetType().Name == "MessageBoxForm")
                            {
                                // The box's text is read from its private msgbox_text field by
                                // reflection. Clicking its first button then closes it.
                                boxes.Add((string)form.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form));
                                form.Controls.OfType<Button>().First().PerformClick();
                            }
                        }
                    };
                    timer.Start();
                    Assert.True(PluginHost.Program.ShowDialog("BIMReviewImport"));
                }
                // Exactly one message box is expected, the completion caption. Any extra box, such
                // as an error, fails the test.
                Assert.Equal(new[] { BIMReviewStrings.ImportCompleteCaption }, boxes);
                foreach (string guid in new[] { Assembly, Beam, Plate })
                {
                    // The float 2.5f comes back as the double 2.5.
                    Assert.Equal<object>(2.5, Property(guid, "Paint Area"));
                    Assert.Equal<object>(3, Property(guid, "Coats"));
                    // A false bool comes back as the text "No". A date comes back as the current
                    // culture's short date string.
                    Assert.Equal<object>("No", Property(guid, "Inspected"));
                    Assert.Equal<object>(new DateTime(2021, 6, 1).ToShortDateString(), Property(guid, "Inspection Date"));
                    Assert.Equal<object>("J. Smith", Property(guid, "Inspector"));
                    Assert.Equal<object>(1500.0, Property(guid, "Cut Length [mm]"));
                    Assert.Equal<object>(2e6, Property(guid, "Surface [mm²]"));
                    Assert.Equal<object>(3e7, Property(guid, "Net Volume [mm³]"));
                    Assert.Equal<object>(120.5, Property(guid, "Weight [kg]"));
                    Phase phase;
                    new Model().SelectModelObject(new Identifier(guid)).GetPhase(out phase);
                    // The file's Phase Number 7 and Phase Name "Erection" replace the model's
                    // phase 1.
                    Assert.Equal("7 Erection", phase.PhaseNumber + " " + phase.PhaseName);
                }
            }
        }

        static void Import(string file)
        {
            // Starts the job without a dialog, passing the file as the input_file_path parameter.
            Assert.True(PluginHost.Program.Start("BIMReviewImport", new Dictionary<string, object> { { "input_file_path", file } }));
        }

        [Fact]
        public void TheFileIsAcceptedOnlyUnderTheProjectsGuidPropertyWhenItHasOne()
        {
            // The project's GUID user property differs from its Guid attribute. A file whose
            // ModelID equals the attribute is rejected, leaving Coats null. A file carrying the
            // property's value is accepted.
            using (var model = Model(TestModel.UserProperty("GUID", "Copied-Model-Id")))
            {
                Import(ReviewFile(model.Folder, ProjectGuid));
                Assert.Null(Property(Beam, "Coats"));

                using (var timer = new Timer { Interval = 100 })
                {
                    // Any message box raised during this import is closed by clicking its first
                    // button, so Start can return.
                    timer.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList()
                        .ForEach(f => f.Controls.OfType<Button>().First().PerformClick());
                    timer.Start();
                    Import(ReviewFile(model.Folder, "Copied-Model-Id"));
                }
                Assert.Equal<object>(3, Property(Beam, "Coats"));
            }
        }

        [Fact]
        public void FlagsAndDatesComeBackUnderTheirStatusKeysAsTheRestOfTheCodeReadsThem()
        {
            using (var model = Model())
            {
                // Reads the saved file back to get real review objects to hand to the logic.
                var document = StruWalkerDocument.DeserializeFromFile(ReviewFile(model.Folder, ProjectGuid), null);
                StruWalkerModel review = document.Models[0];
                var logic = new UserAttributeLogic();
                // Entities[0] is the entity created for Beam, the first GUID in the loop. The
                // import is bypassed and UserAttributeLogic is called directly.
                logic.ExtractUserAttributes((Part)new Model().SelectModelObject(new Identifier(Beam)), review.Entities[0], review);
                logic.ExtractUserAttributes((Tekla.Structures.Model.Assembly)new Model().SelectModelObject(new Identifier(Assembly)), review.Assemblies[0], review);

                // A true On Hold is expected as 0 and a false Invoiced as 1. On the assembly the
                // flag goes under SM_ASS_ON_HOLD.
                Assert.Equal<object>(0, Property(Beam, "SM_PART_ON_HOLD"));
                Assert.Equal<object>(1, Property(Beam, "SM_PART_INVOICED"));
                Assert.Equal<object>(0, Property(Assembly, "SM_ASS_ON_HOLD"));
                // Date Cut is stored as an int count of seconds after UnixEpochTime. Adding them
                // back gives the file's date.
                Assert.Equal(new DateTime(2021, 5, 1), UserAttributeLogic.UnixEpochTime.AddSeconds((int)Property(Beam, "SM_DATE_CUT")));
            }
        }
    }
}
