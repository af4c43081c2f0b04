/*
 * Tests the fabrication-status job, which writes status rows into SM_* user properties matched by
 * object GUID, and tests the lookup of its connection settings. StatusTable writes the table the
 * job reads, as DataSet XML with schema. Settings places a settings file where the plug-in looks
 * for it and deletes it on dispose, and SqlDirect builds that file's content. Tests run the
 * plug-in through its dialog or its Run and read results back with Property. Flags are expected
 * inverted, true as 0 and false as 1, and dates as seconds since the Unix epoch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using ACELibrary;
using Tekla.Structures;
using Tekla.Structures.Model;
using Tekla.Structures.Plugins;
using Xunit;

namespace BIMReview.Tests
{
    /// <summary>Job 3: fabrication status of parts and assemblies fetched into SM_* user properties.</summary>
    public class StatusJobTests
    {
        /// <summary>
        /// Fresh GUIDs are shared by Model and StatusTable, so table rows match model objects.
        /// </summary>
        static readonly string Assembly1 = Guid.NewGuid().ToString(), Assembly2 = Guid.NewGuid().ToString();
        static readonly string Beam1 = Guid.NewGuid().ToString(), Plate1 = Guid.NewGuid().ToString(), Beam2 = Guid.NewGuid().ToString();

        /// <summary>
        /// These are the table's date columns, all typed DateTime. Flags are bool and Texts are
        /// plain string columns.
        /// </summary>
        static readonly string[] Dates = { "DateCut", "DateReceived", "DateReleased", "DateCompleted", "DateFabricated", "DateDeliveredToSite" };
        static readonly string[] Flags = { "OnHold", "Covered", "Received", "Invoiced", "OnSite" };
        static readonly string[] Texts =
        {
            "FabricatedBy", "CurrentProcess", "CurrentLocation", "QSCategory", "QSUnit", "PurchaseOrder", "Supplier", "CuttingPlan", "InventoryStatus",
            "HeatReference", "CountryOfOrigin", "SerialTrack", "DocumentDrawingStatus", "CEMark", "CertificateNumber", "DocumentNumber", "FabricatorCECertificateNumber"
        };

        static TestModel Model(params object[] content)
        {
            // Extra content such as options or a selection comes before the objects. Assembly1
            // starts with SM_DATE_COMPLETED at 5.0 to show that a row without DateCompleted leaves
            // the value alone.
            return new TestModel(content.Concat(new object[]
            {
                TestModel.Object("Assembly", Assembly1, new XAttribute("MainPart", Beam1), TestModel.UserProperty("SM_DATE_COMPLETED", 5.0),
                    TestModel.Object("Beam", Beam1), TestModel.Object("ContourPlate", Plate1)),
                TestModel.Object("Assembly", Assembly2, new XAttribute("MainPart", Beam2), TestModel.Object("Beam", Beam2))
            }).ToArray());
        }

        /// <summary>The status server's table (DataSet XML): rows of contract C1 for the five objects and one of another contract.</summary>
        static string StatusTable(string folder)
        {
            var table = new DataTable("Status");
            table.Columns.Add("Contract");
            table.Columns.Add("MarkTypeID", typeof(int));
            table.Columns.Add("GUID");
            foreach (string column in Dates)
                table.Columns.Add(column, typeof(DateTime));
            foreach (string column in Flags)
                table.Columns.Add(column, typeof(bool));
            foreach (string column in Texts)
                table.Columns.Add(column);
            // values holds alternating column names and values, read two at a time. Columns not
            // named stay DBNull.
            Action<string, int, string, object[]> row = (contract, markType, guid, values) =>
            {
                DataRow r = table.Rows.Add(contract, markType, guid);
                for (int i = 0; i < values.Length; i += 2)
                    r[(string)values[i]] = values[i + 1];
            };
            // Assembly rows carry MarkTypeID 2 and part rows carry 3.
            row("C1", 2, Assembly1, new object[] { "DateReleased", new DateTime(2020, 3, 1), "OnSite", true, "OnHold", false, "FabricatedBy", "Shop 9" });
            row("C1", 2, Assembly2, new object[] { "OnSite", false, "FabricatedBy", "Shop 8" });
            row("C1", 3, Beam1, new object[] { "DateCut", new DateTime(2020, 2, 1), "OnHold", true, "Covered", false, "HeatReference", "H-1" });
            row("C1", 3, Plate1, new object[] { "FabricatedBy", "Saw 2" });
            row("C1", 3, Beam2, new object[] { "FabricatedBy", "Saw 3" });
            // This contract C2 row for Beam2 must be ignored when the settings name contract C1.
            row("C2", 3, Beam2, new object[] { "FabricatedBy", "Other contract" });
            var set = new DataSet("DataSet");
            set.Tables.Add(table);
            string path = Path.Combine(folder, "status.xml");
            // WriteSchema keeps the column types, so dates and flags read back typed.
            set.WriteXml(path, XmlWriteMode.WriteSchema);
            return path;
        }

        /// <summary>BrivoRixConnectionSettings.xml in the folder of the model name (or "Global"), where the plug-in looks for it.</summary>
        sealed class Settings : IDisposable
        {
            readonly string mFile;

            public Settings(string folder, XElement settings)
            {
                // The folder is the model name or "Global", under the common application data
                // path.
                string directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "LorviVia Software Ltd", "BIMReview", "BrivoRixTekla_Connections", folder);
                Directory.CreateDirectory(directory);
                mFile = Path.Combine(directory, "BrivoRixConnectionSettings.xml");
                settings.Save(mFile);
            }

            public void Dispose()
            {
                // Only the file is deleted; the directory is left in place.
                File.Delete(mFile);
            }
        }

        /// <summary>
        /// Extra attributes such as SQLSecurity, Username and Password are appended to the
        /// SQLDirect element.
        /// </summary>
        static XElement SqlDirect(string contract, string server, params object[] attributes)
        {
            return new XElement("Settings", new XAttribute("Contract", contract),
                new XElement("SQLDirect", new XAttribute("Server", server), new XAttribute("Database", "Status"), attributes));
        }

        /// <summary>
        /// Hashtable returns null for a missing key, so null means the job wrote nothing.
        /// </summary>
        static object Property(string guid, string name)
        {
            var values = new Hashtable();
            new Model().SelectModelObject(new Identifier(guid)).GetAllUserProperties(ref values);
            return values[name];
        }

        /// <summary>
        /// Starts the plug-in without a dialog and with no parameters.
        /// </summary>
        static bool Run()
        {
            return PluginHost.Program.Start("BrivoRixStatus", new Dictionary<string, object>());
        }

        [Fact]
        public void StatusThroughItsDialogWritesTheRowsOfAllPartsAndAssemblies()
        {
            // Server is the folder the table file is written into, so the fetch only finds the
            // rows if the full name reaches it.
            using (var model = Model())
            // A comma in the server's name stays in the connection.
            using (new Settings("TestModel", SqlDirect("C1", StatusTable(Directory.CreateDirectory(Path.Combine(model.Folder, "status,1")).FullName), new XAttribute("SQLSecurity", "False"))))
            {
                Assert.True(PluginHost.Program.ShowDialog("BrivoRixStatus"));

                // The release date is expected as a double count of seconds since the epoch.
                Assert.Equal<object>(new DateTime(2020, 3, 1).Subtract(new DateTime(1970, 1, 1)).TotalSeconds, Property(Assembly1, "SM_DATE_RELEASED"));
                // OnSite true is expected as 0. On the next line, OnHold false is expected as 1,
                // under the assembly key SM_ASS_ON_HOLD.
                Assert.Equal<object>(0, Property(Assembly1, "SM_ON_SITE"));
                Assert.Equal<object>(1, Property(Assembly1, "SM_ASS_ON_HOLD"));
                Assert.Equal<object>("Shop 9", Property(Assembly1, "SM_ASS_FAB_BY"));
                // DateCompleted is DBNull in the row, so the preset 5.0 is kept.
                Assert.Equal<object>(5.0, Property(Assembly1, "SM_DATE_COMPLETED"));
                Assert.Equal<object>(1, Property(Assembly2, "SM_ON_SITE"));
                Assert.Equal<object>(new DateTime(2020, 2, 1).Subtract(new DateTime(1970, 1, 1)).TotalSeconds, Property(Beam1, "SM_DATE_CUT"));
                // Parts use SM_PART_* keys and assemblies SM_ASS_* keys for the same columns; here
                // OnHold true gives 0.
                Assert.Equal<object>(0, Property(Beam1, "SM_PART_ON_HOLD"));
                Assert.Equal<object>(1, Property(Beam1, "SM_COVERED"));
                Assert.Equal<object>("H-1", Property(Beam1, "SM_HEAT_REF"));
                Assert.Equal<object>("Saw 2", Property(Plate1, "SM_PART_FAB_BY"));
                // Beam2 gets the C1 value, not the C2 one.
                Assert.Equal<object>("Saw 3", Property(Beam2, "SM_PART_FAB_BY"));
            }
        }

        [Fact]
        public void WithOnePartSelectedOnlyItIsFetchedAndItsPropertiesMacroIsWrittenAndRun()
        {
            // Two fresh temporary folders; the second is the first plus "b".
            string macros1 = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), macros2 = macros1 + "b";
            // XS_MACRO_DIRECTORY lists both folders separated by ';'. The selection holds only
            // Plate1.
            using (var model = Model(TestModel.Option("XS_MACRO_DIRECTORY", macros1 + ";" + macros2), new XElement("Selection", Plate1)))
            using (new Settings("TestModel", SqlDirect("C1", StatusTable(model.Folder), new XAttribute("SQLSecurity", "False"))))
            {
                Directory.CreateDirectory(Path.Combine(macros1, "modeling"));
                Directory.CreateDirectory(Path.Combine(macros2, "modeling"));
                // The macro is expected in the modeling subfolder of each listed folder.
                Assert.True(Run());

                Assert.Equal<object>("Saw 2", Property(Plate1, "SM_PART_FAB_BY"));
                // Beam1 is not selected, so it gets no value.
                Assert.Null(Property(Beam1, "SM_PART_FAB_BY"));
                Assert.True(File.Exists(Path.Combine(macros1, "modeling", "Show BrivoRix Props.cs")));
                Assert.True(File.Exists(Path.Combine(macros2, "modeling", "Show BrivoRix Props.cs")));
                string log = Path.Combine(model.Folder, "macros.log");
                // The log can appear after Run returns, so it is polled up to 100 times at 50 ms,
                // about five seconds.
                for (int i = 0; i < 100 && !File.Exists(log); i++)
                    Thread.Sleep(50);
                Assert.Contains("Show BrivoRix Props.cs", File.ReadAllText(log));
                Directory.Delete(macros1, true);
                Directory.Delete(macros2, true);
            }
        }

        [Fact]
        public void SettingsOfTheModelComeBeforeGlobalAndGiveTheSqlOrWebServiceConnection()
        {
            // With no settings file for the model or Global, the result is null.
            Assert.Null(BrivoRixStatusPlugin.GetConnectionStringFromSettingsXml("TestModel"));

            var web = new XElement("Settings", new XAttribute("Contract", "C2"), new XElement("WebService", new XAttribute("Address", "http://status/ws"),
                new XAttribute("UseProxy", "True"), new XAttribute("Server", "proxy"), new XAttribute("Username", "u"), new XAttribute("Password", "p"), new XAttribute("Domain", "d")));
            using (new Settings("Global", web))
            {
                // The result is the contract and the address joined by a comma. Reading the
                // settings also sets the web-service and proxy flags in Shared.
                Assert.Equal("C2,http://status/ws", BrivoRixStatusPlugin.GetConnectionStringFromSettingsXml("TestModel"));
                Assert.Equal(1, Shared.UseWebServices);
                Assert.True(Shared.UseProxy);
                Assert.Equal("proxy", Shared.ProxyServer);

                // The model's own settings win over Global.
                using (new Settings("TestModel", SqlDirect("C1", "S", new XAttribute("SQLSecurity", "True"), new XAttribute("Username", "U"), new XAttribute("Password", "P"))))
                {
                    // When SQLSecurity is True, the user id and password go into the connection
                    // string.
                    Assert.Equal("C1,Data Source=S;Connect Timeout=60;user id=U;password=P;Initial Catalog=Status", BrivoRixStatusPlugin.GetConnectionStringFromSettingsXml("TestModel"));
                    // Reading SQL settings resets UseWebServices to 0.
                    Assert.Equal(0, Shared.UseWebServices);
                }
                using (new Settings("TestModel", SqlDirect("C1", "S", new XAttribute("SQLSecurity", "False"))))
                    Assert.Equal("C1,Data Source=S;Integrated Security=SSPI;Connect Timeout=60;Initial Catalog=Status", BrivoRixStatusPlugin.GetConnectionStringFromSettingsXml("TestModel"));
            }
        }

        [Fact]
        public void WithoutSettingsNothingIsFetchedAndTheRunSucceeds()
        {
            using (var model = Model())
            {
                // With no settings file, Run still returns true and nothing is fetched.
                Assert.True(Run());
                Assert.Null(Property(Beam1, "SM_PART_FAB_BY"));
            }
        }

        [Fact]
        public void WithoutAModelTheRunFails()
        {
            // With HOST_MODEL_PATH cleared, Run on an empty input list is expected to return
            // false.
            Environment.SetEnvironmentVariable("HOST_MODEL_PATH", null);
            Assert.False(new BrivoRixStatusPlugin().Run(new List<PluginBase.InputDefinition>()));
        }
    }
}
