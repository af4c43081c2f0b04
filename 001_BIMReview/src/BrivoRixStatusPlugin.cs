/*
 * Refreshes status attributes on Tekla parts and assemblies from a contract service, then opens
 * the attribute dialog for a single object. Run collects identifiers from the current selection,
 * or from every part and assembly when nothing is selected. GetConnectionStringFromSettingsXml
 * finds a settings file; parsing it yields a "contract,connection" string and fills the static
 * Shared settings. GetBrivoRixStatusForSelectedItems sends the identifiers' GUIDs as XML, one
 * query per object kind, and writes each returned row back onto the matching model object. After
 * views are redrawn, a script is written into every macro directory and run on a separate thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using ACELibrary;
using ACELibrary.ContractManagement.Detailed;
using Tekla.Structures;
using Tekla.Structures.Dialog;
using Tekla.Structures.Model;
using Tekla.Structures.Model.Operations;
using Tekla.Structures.Model.UI;
using Tekla.Structures.Plugins;
using ModelObjectSelector = Tekla.Structures.Model.UI.ModelObjectSelector;
using Operation = Tekla.Structures.Model.Operations.Operation;

namespace BIMReview
{
    [Plugin("BrivoRixStatus"), PluginUserInterface("BIMReview.StatusPluginForm"), InputObjectDependency(InputObjectDependency.POST_MODEL)]
    public class BrivoRixStatusPlugin : PluginBase
    {
        /// <summary>
        /// C# source of an Akit user script, which Run writes to disk and DisplayUDADialog executes
        /// by name. Its Run method opens the object attribute dialog for the selected object and
        /// switches tabs on the assembly, beam, column and contour plate dialogs. The file name Run
        /// writes must match the name passed to Operation.RunMacro.
        /// </summary>
        private readonly string SHOW_USER_PROPS_MACRO = "namespace Tekla.Technology.Akit.UserScript" + Environment.NewLine +
                                                            "{" + Environment.NewLine +
                                                                "public class Script" + Environment.NewLine +
                                                                "{" + Environment.NewLine +
                                                                    "public static void Run(Tekla.Technology.Akit.IScript akit)" + Environment.NewLine +
                                                                    "{" + Environment.NewLine +
                                                                        "akit.Callback(\"acmd_display_selected_object_dialog\", \"object_attr\", \"View_01 window_1\");" + Environment.NewLine +
                                                                        "akit.TabChange(\"steelassembly_1\", \"tw\", \"tab203\");" + Environment.NewLine +
                                                                        "akit.TabChange(\"beam_1\", \"tw\", \"tab204\");" + Environment.NewLine +
                                                                        "akit.TabChange(\"column_1\", \"tw\", \"tab204\");" + Environment.NewLine +
                                                                        "akit.TabChange(\"contourplate_1\", \"tw\", \"tab204\");" + Environment.NewLine +
                                                                    "}" + Environment.NewLine +
                                                                "}" + Environment.NewLine +
                                                            "}";

        /// <summary>
        /// No input is requested, so the plugin works on the current selection or on the whole
        /// model rather than on picked points or objects.
        /// </summary>
        public override List<InputDefinition> DefineInput()
        {
            var list = new List<InputDefinition>();
            return list;
        }

        public override bool Run(List<InputDefinition> Input)
        {
            try
            {
                // Without a live model connection the plugin ends at once with false. A failure to
                // create the Model is shown to the user instead of propagating.
                Model model;
                try
                {
                    model = new Model();
                    if (!model.GetConnectionStatus())
                        return false;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    return false;
                }

                // Assembly identifiers go to assemblyIds and every other selected object to
                // partIds, so non-part objects can end up queried as parts.
                ArrayList assemblyIds = new ArrayList();
                ArrayList partIds = new ArrayList();
                // Assemblies and everything else are kept apart because the status query takes one
                // mark type per call: 2 for assemblies and 3 for parts.
                ModelObjectEnumerator enumerator = new ModelObjectSelector().GetSelectedObjects();
                while (enumerator.MoveNext())
                {
                    if (enumerator.Current is Assembly)
                    {
                        assemblyIds.Add(enumerator.Current.Identifier);
                    }
                    else
                    {
                        partIds.Add(enumerator.Current.Identifier);
                    }
                }
                // The whole model is processed only when the selection yields nothing; any
                // selected object, of whatever kind, prevents this.
                if (assemblyIds.Count == 0 && partIds.Count == 0)
                {
                    enumerator = model.GetModelObjectSelector().GetAllObjectsWithType(
                        new System.Type[] { typeof(Part), typeof(Assembly) });
                    while (enumerator.MoveNext())
                    {
                        if (enumerator.Current is Assembly)
                        {
                            assemblyIds.Add(enumerator.Current.Identifier);
                        }
                        else
                        {
                            partIds.Add(enumerator.Current.Identifier);
                        }
                    }
                }
                // Null means no settings file was found, or the file held neither an SQLDirect nor
                // a WebService element. The status query is then skipped, but views are still
                // redrawn and the dialog step still runs.
                string connectionString = GetConnectionStringFromSettingsXml(model.GetInfo().ModelName);
                if(connectionString != null)
                    GetBrivoRixStatusForSelectedItems(model, assemblyIds, partIds, connectionString);

                // Redrawing every visible view lets the changed attribute values show straight
                // after the update.
                ModelViewEnumerator visibleViews = ViewHandler.GetVisibleViews();
                while (visibleViews.MoveNext())
                    if (visibleViews.Current != null)
                        ViewHandler.RedrawView(visibleViews.Current);
                // One assembly and five parts gives assemblyIds.Count 1, so the assembly is
                // chosen. Three assemblies and one part picks the part, since the assembly count
                // is not 1. With nothing selected, a model holding exactly one part also reaches
                // this branch.
                if (assemblyIds.Count == 1 || partIds.Count == 1)
                {
                    ModelObject selectedObject =
                        model.SelectModelObject(
                            (assemblyIds.Count == 1) ?
                                (Identifier)assemblyIds[0] :
                                (Identifier)partIds[0]);
                    // SelectModelObject resolves the identifier back to an object. Anything that
                    // is neither assembly nor part is dropped here, so no script is written or run
                    // for it.
                    if (selectedObject is Assembly || selectedObject is Part)
                    {
                        ModelObjectSelector sel = new ModelObjectSelector();
                        ArrayList mySelectionArray = new ArrayList { selectedObject };
                        // The object is selected in the UI first because the script's dialog
                        // callback acts on the selected object.
                        sel.Select(mySelectionArray);
                        string tekXSMacroDirs = string.Empty;
                        TeklaStructuresSettings.GetAdvancedOption("XS_MACRO_DIRECTORY", ref tekXSMacroDirs);
                        // XS_MACRO_DIRECTORY may list several directories separated by semicolons,
                        // and empty entries are dropped. For example, "C:\a;;C:\b" yields two
                        // directories, and the script goes into the modeling subfolder of each.
                        string[] tekXSMacroDirArr = tekXSMacroDirs.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string macroDir in tekXSMacroDirArr)
                        {
                            string path = Path.Combine(macroDir,
                                       "modeling\\Show BrivoRix Props.cs");
                            // File.Delete does nothing when the file is absent. The writer is
                            // opened with append false, so after each run the file holds exactly
                            // the current script text.
                            File.Delete(path);
                            using (StreamWriter writer = new StreamWriter(path, false))
                            {
                                writer.Write(SHOW_USER_PROPS_MACRO);
                                writer.Close();
                            }
                        }
                        // The macro runs on its own thread, and Run returns true without waiting
                        // for it to finish.
                        Thread macroThread = new Thread(DisplayUDADialog);
                        macroThread.Start();
                        Thread.SpinWait(10);
                    }
                }
                return true;
            }
            catch (ApplicationException)
            {
                // Only ApplicationException is turned into false; other exception types propagate
                // out of Run.
                return false;
            }
        }

        /// <summary>
        /// Runs the script by file name alone, so it depends on Run having written that file into a
        /// macro directory first.
        /// </summary>
        public static void DisplayUDADialog()
        {
            Operation.RunMacro("Show BrivoRix Props.cs");
        }

        /// <summary>
        /// Both candidate files live under the common application data folder. A file in the folder
        /// named after the model wins whenever it exists; otherwise the file in the Global folder
        /// is used. When neither exists the result is null.
        /// </summary>
        public static string GetConnectionStringFromSettingsXml(string teklaModelName)
        {
            string plugInDataFolderPath =
                                Path.Combine(
                                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                        @"LorviVia Software Ltd\BIMReview\");
            string connectionsDataFolderPath = Path.Combine(plugInDataFolderPath, "BrivoRixTekla_Connections");
            string connectionStringConfigPath = Path.Combine(Path.Combine(connectionsDataFolderPath, teklaModelName), "BrivoRixConnectionSettings.xml");
            if (File.Exists(connectionStringConfigPath))
                return ParseSettingsXml(connectionStringConfigPath);

            connectionStringConfigPath =
                            Path.Combine(Path.Combine(connectionsDataFolderPath, "Global"), "BrivoRixConnectionSettings.xml");
            if (File.Exists(connectionStringConfigPath))
                return ParseSettingsXml(connectionStringConfigPath);

            return null;
        }

        private static string ParseSettingsXml(string settingsXmlPath)
        {
            // Every attribute read below is dereferenced with .Value, so a missing root Contract
            // attribute, or any other attribute that is read, throws NullReferenceException.
            XElement el = XElement.Load(settingsXmlPath);
            string contract = el.Attribute("Contract").Value;

            // SQLDirect takes precedence: the WebService element is looked at only when SQLDirect
            // is absent.
            if (el.Element("SQLDirect") == null)
            {
                XElement webElement = el.Element("WebService");
                if (webElement != null)
                {
                    // Web settings are stored in the static Shared fields as a side effect, so
                    // parsing changes state seen by later code in the process, not just the
                    // returned string.
                    Shared.UseWebServices = 1;
                    string serverAddress = webElement.Attribute("Address").Value;
                    Shared.WebAddress = serverAddress;
                    string useProxy = webElement.Attribute("UseProxy").Value;
                    // The comparison with bool.TrueString is exact and case-sensitive, so only
                    // "True" turns the proxy on and "true" leaves it off; the same holds for
                    // SQLSecurity below.
                    Shared.UseProxy = (useProxy == bool.TrueString);
                    if (useProxy == bool.TrueString)
                    {
                        string server = webElement.Attribute("Server").Value;
                        string username = webElement.Attribute("Username").Value;
                        string password = webElement.Attribute("Password").Value;
                        string domain = webElement.Attribute("Domain").Value;
                        Shared.ProxyUsername = username;
                        Shared.ProxyPassword = password;
                        Shared.ProxyServer = server;
                        Shared.ProxyDomain = domain;
                        // With or without a proxy the result is the contract and the web address
                        // joined by a comma: contract C1 and address A give "C1,A". Proxy details
                        // reach callers only through Shared.
                        return contract + "," + serverAddress;
                    }
                    return contract + "," + serverAddress;
                }
            }
            else
            {
                Shared.UseWebServices = 0;
                string server = el.Element("SQLDirect").Attribute("Server").Value;
                string database = el.Element("SQLDirect").Attribute("Database").Value;
                string sqlSecurity = el.Element("SQLDirect").Attribute("SQLSecurity").Value;
                bool useSQLSecurity = (sqlSecurity == bool.TrueString);
                // Contract C1, server S and database D without SQL security give "C1,Data
                // Source=S;Integrated Security=SSPI;Connect Timeout=60;Initial Catalog=D". With
                // SQL security, the SSPI part is replaced by the user id and password.
                if (useSQLSecurity)
                {
                    string userName = el.Element("SQLDirect").Attribute("Username").Value;
                    string password = el.Element("SQLDirect").Attribute("Password").Value;
                    return contract + ",Data Source=" + server + ";Connect Timeout=60;user id=" + userName + ";password=" + password + ";Initial Catalog=" + database;
                }
                return contract + ",Data Source=" + server + ";Integrated Security=SSPI;Connect Timeout=60;Initial Catalog=" + database;
            }
            // Reached when the root has neither SQLDirect nor WebService; Run then skips the
            // status query.
            return null;
        }

        /// <summary>
        /// Single-object form of the status query. It picks mark type 2 or 3 by object kind and
        /// sends one GUID instead of an XML list. Only the first row of the first table is applied,
        /// and an empty table throws.
        /// </summary>
        [Obsolete]
        private void GetBrivoRixStatusForSelectedItem(ModelObject selectedObject, string contractConnectionString)
        {
            byte markTypeID = (byte)(selectedObject is Assembly ? 2 : 3);
            string[] connStringArray = contractConnectionString.Split(new char[] { ',' }, 2,
                                                                      StringSplitOptions.RemoveEmptyEntries);
            ContractMark cm = new ContractMark("Admin", connStringArray[1]);
            DataRow brivorixRolesDataRow = cm.GetMarkStatusForTekla(connStringArray[0], markTypeID,
                                                            selectedObject.Identifier.GUID.ToString()).Tables[0].Rows[0];

            if (markTypeID == 2)
                UserAttributeLogic.SetBrivorixRoleAttributes((Assembly)selectedObject, brivorixRolesDataRow);
            else
                UserAttributeLogic.SetBrivorixRoleAttributes((Part)selectedObject, brivorixRolesDataRow);
        }

        /// <summary>
        /// The contract is split from the connection at the first ',', so a contract that contains
        /// a comma shifts the parts, and a missing part throws IndexOutOfRangeException.
        /// </summary>
        private void GetBrivoRixStatusForSelectedItems(Model teklaModel, ArrayList selectedAssemblyIdentifiers, ArrayList selectedPartIdentifiers, string contractConnectionString)
        {
            // The XML is built before the count check. With no assemblies it is just an empty
            // DataSet element and is never sent.
            string selectedGuidXmlString = GetSelectedGuidXMLString(teklaModel, selectedAssemblyIdentifiers);
            byte markTypeID = 2;
            string[] connStringArray = contractConnectionString.Split(new char[] { ',' }, 2,
                                                                      StringSplitOptions.RemoveEmptyEntries);
            // One ContractMark, built from the connection part, serves both queries; the contract
            // part is passed as the first argument of each call.
            ContractMark cm = new ContractMark("Admin", connStringArray[1]);
            if (selectedAssemblyIdentifiers.Count > 0)
            {
                DataSet brivorixRolesDataSet = cm.GetMarkStatusForTekla(connStringArray[0], markTypeID,
                                                                selectedGuidXmlString);

                // Each returned row must carry a GUID column, which is mapped back through
                // GetIdentifierByGUID and SelectModelObject. Because of the cast to Assembly, a
                // row whose GUID resolves to another kind of object throws InvalidCastException.
                foreach (DataRow brivorixRolesDataRow in brivorixRolesDataSet.Tables[0].Rows)
                    UserAttributeLogic.SetBrivorixRoleAttributes((Assembly)teklaModel.SelectModelObject(teklaModel.GetIdentifierByGUID(brivorixRolesDataRow["GUID"].ToString())), brivorixRolesDataRow);
            }

            if (selectedPartIdentifiers.Count > 0)
            {
                // The parts query reuses the same ContractMark with mark type 3 and a fresh GUID
                // list.
                selectedGuidXmlString = GetSelectedGuidXMLString(teklaModel, selectedPartIdentifiers);
                markTypeID = 3;
                DataSet brivorixRolesDataSet = cm.GetMarkStatusForTekla(connStringArray[0], markTypeID,
                                                                selectedGuidXmlString);

                foreach (DataRow brivorixRolesDataRow in brivorixRolesDataSet.Tables[0].Rows)
                    UserAttributeLogic.SetBrivorixRoleAttributes((Part)teklaModel.SelectModelObject(teklaModel.GetIdentifierByGUID(brivorixRolesDataRow["GUID"].ToString())), brivorixRolesDataRow);
            }
        }

        /// <summary>
        /// Builds the GUID list the status query takes: a DataSet root with one Item holding a GUID
        /// element per identifier, in list order. Duplicates are written twice, and an element that
        /// is not an Identifier throws InvalidCastException in the foreach.
        /// </summary>
        private string GetSelectedGuidXMLString(Model teklaModel, ArrayList selectedIdentifiers)
        {
            using (TextWriter tw = new StringWriter())
            {
                using (XmlWriter writer = XmlWriter.Create(tw))
                {
                    writer.WriteStartElement("DataSet");
                    foreach (Identifier identifier in selectedIdentifiers)
                    {
                        writer.WriteStartElement("Item");
                        writer.WriteElementString("GUID", identifier.GUID.ToString());
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                // The text is read only after the using block has disposed the XmlWriter, which
                // flushes its buffered output into tw; reading inside that block could return
                // partial text.
                return tw.ToString();
            }
        }
    }
}
