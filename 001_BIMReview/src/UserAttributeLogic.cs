/*
 * Keeps two tables that map a Tekla property key to a display name and a type word, and copies
 * values through them between Tekla model objects and StruWalker entities or assemblies. The user
 * attribute table starts with the built-in SM_ and Westok keys plus the camber key. Both tables
 * can then gain keys from XML files in the model folder, but only keys not already present.
 * ApplyReportProperties and ApplyUserAttributes read a Tekla object's string, double and int
 * values, find or create a StruWalker attribute definition named by the display name, and set a
 * converted value on it. ExtractUserAttributes goes the other way, and SetBrivorixRoleAttributes
 * writes the columns of a status DataRow straight to Tekla user properties through fixed column
 * maps, with flags as 0 for true and 1 for false and dates as seconds from UnixEpochTime.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AC.Applications.StruWalker.Controls;
using AC.Shared.StruCad;
using Tekla.Structures.Model;

namespace BIMReview
{
    /// <summary>
    /// Each instance owns its two definition tables. The key sets and maps declared static are
    /// shared by every instance.
    /// </summary>
    public class UserAttributeLogic
    {

        /// <summary>
        /// Report property key to (display name, type word). It starts empty and is filled by
        /// LoadExportPropertiesFromFile or by callers through ReportProperties, so
        /// ApplyReportProperties sets no attributes until one of those runs.
        /// </summary>
        private Dictionary<string, Tuple<string, string>> mReportPropertyDefinitions = new Dictionary<string, Tuple<string, string>>();
        /// <summary>
        /// User property key to (display name, type word). The type word picks the conversion
        /// branch in the Apply methods: "Date", "Integer" and "Decimal" have their own branches,
        /// and anything else, including "Text" and an empty string, is handled as text.
        /// </summary>
        private Dictionary<string, Tuple<string, string>> mUserAttributeDefinitions = new Dictionary<string, Tuple<string, string>>();

        /// <summary>
        /// Zero point for every date stored in a Tekla property. A DateTime is kept as the seconds
        /// between it and this value, so 86400 stands for 1970-01-02.
        /// </summary>
        public static readonly DateTime UnixEpochTime = new DateTime(1970, 1, 1);

        /// <summary>
        /// Tekla user property keys. These strings index the definition table and the Tekla
        /// property calls, while the display names live in the tuples and dictionaries below.
        /// </summary>
        public static readonly string BrivorixDateReleased = "SM_DATE_RELEASED";
        public static readonly string BrivorixDateFabricated = "SM_DATE_FABRICATED";
        public static readonly string BrivorixDatePainted = "SM_DATE_PAINTED";
        public static readonly string BrivorixDateShipped = "SM_DATE_SHIPPED";
        public static readonly string BrivorixDateDeliveredToSite = "SM_DATE_DEL_TO_SITE";
        public static readonly string BrivorixDateCompleted = "SM_DATE_COMPLETED";
        public static readonly string BrivorixDateErected = "SM_DATE_ERECTED";

        public static readonly string BrivorixAssemblyFabricatedBy = "SM_ASS_FAB_BY";
        public static readonly string BrivorixOnSite = "SM_ON_SITE";
        public static readonly string BrivorixAssemblyInvoiced = "SM_ASS_INVOICED";
        public static readonly string BrivorixAssemblyCurrentProductionProcess = "SM_ASS_CURPRODPRO";
        public static readonly string BrivorixAssemblyOnHold = "SM_ASS_ON_HOLD";
        public static readonly string BrivorixAssemblyVariationOrder = "SM_ASS_VARIAION_ORDER";


        /// <summary>
        /// Part-level keys. Most of them mirror an assembly key above, with PART in place of ASS.
        /// </summary>
        public static readonly string BrivorixDateCut = "SM_DATE_CUT";
        public static readonly string BrivorixPartFabricatedBy = "SM_PART_FAB_BY";
        public static readonly string BrivorixPartInvoiced = "SM_PART_INVOICED";
        public static readonly string BrivorixPartCurrentProductionProcess = "SM_PART_CURPRODPRO";
        public static readonly string BrivorixPartOnHold = "SM_PART_ON_HOLD";
        public static readonly string BrivorixPartVariationOrder = "SM_PART_VARIAION_ORDER";

        public static readonly string BrivorixQsCategory = "SM_QS_CATEGORY";
        public static readonly string BrivorixQsUnit = "SM_QS_UNIT";
        public static readonly string BrivorixCobieCategory = "SM_COBIE_CAT";

        public static readonly string BrivorixCEMarkingConsequence = "SM_CE_MARK_CON_CL";
        public static readonly string BrivorixCEMarkEx = "SM_CE_MARK_EX_CL";
        public static readonly string BrivorixFabricatorCECertificate = "SM_FAB_CEC_NUM";

        /// <summary>
        /// Purchasing and inventory keys. Only the current location key has both a part and an
        /// assembly version in this group.
        /// </summary>
        public static readonly string BrivorixPurchaseOrderNumber = "SM_PO_NUMBER";
        public static readonly string BrivorixSupplierName = "SM_SUPPLIER_NAME";
        public static readonly string BrivorixCuttingPlan = "SM_CUTTING_PLAN";
        public static readonly string BrivorixDateReceived = "SM_DATE_RECEIVED";
        public static readonly string BrivorixCovered = "SM_COVERED";
        public static readonly string BrivorixInventoryStatus = "SM_INV_STATUS";
        public static readonly string BrivorixAssemblyCurrentLocation = "SM_ASS_CURRENT_LOC";
        public static readonly string BrivorixPartCurrentLocation = "SM_PART_CURRENT_LOC";
        public static readonly string BrivorixHeatReference = "SM_HEAT_REF";
        public static readonly string BrivorixCEMarked = "SM_CE_MARKED";
        public static readonly string BrivorixReceivedIntoInventory = "SM_RECEIVED_INV";
        public static readonly string BrivorixCountryOfOrigin = "SM_COUNTRY_ORIGIN";
        public static readonly string BrivorixInventorySerialNumber = "SM_INV_ST_NUMBER";

        public static readonly string BrivorixAssemblyDrawingStatus = "SM_ASS_BR_DWG_STAT";
        public static readonly string BrivorixPartDrawingStatus = "SM_PART_BR_DWG_STAT";
        /// <summary>
        /// Keys whose StruWalker definition is created as bool when GetIntegerAttributeDefinition
        /// finds none by name. Every key here is declared "Integer" in AddBrivoRixRoleAttributes,
        /// so its values arrive as ints and are turned into flags with 0 meaning true.
        /// </summary>
        public static HashSet<string> BooleanUserAttributeKeys = new HashSet<string>
        {
            BrivorixPartInvoiced,
            BrivorixPartOnHold,
            BrivorixCovered,
            BrivorixOnSite,
            BrivorixAssemblyInvoiced,
            BrivorixAssemblyOnHold,
            "WESTOK_PARTIAL_FIL",
            "WESTOK_FULL_FIL"
        };

        /// <summary>
        /// GetIntegerAttributeDefinition gives a key in this set a DateTime definition. All of
        /// these keys are declared "Date" in the built-in table, so they normally reach
        /// GetDateAttributeDefinition instead.
        /// </summary>
        public static HashSet<string> DateUserAttributeKeys = new HashSet<string>
        {
            BrivorixDateCut,
            BrivorixDateReceived,
            BrivorixDateReleased,
            BrivorixDateDeliveredToSite,
            BrivorixDatePainted,
            BrivorixDateShipped,
            BrivorixDateErected,
            BrivorixDateCompleted,
            BrivorixDateFabricated
        };

        /// <summary>
        /// Assembly-level keys mapped to the labels shown for them. The value here is only a label,
        /// with no type word.
        /// </summary>
        public static readonly Dictionary<string, string> AssemblyAttributeKeys = new Dictionary<string, string>
        {
            { BrivorixAssemblyFabricatedBy, "Fabricated By" },
            { BrivorixOnSite, "On Site" },
            { BrivorixAssemblyInvoiced, "Invoiced" },
            { BrivorixAssemblyCurrentProductionProcess, "Current Production Process" },
            { BrivorixAssemblyOnHold, "On Hold" },
            { BrivorixDateReleased, "Date Released" },
            { BrivorixDateFabricated, "Date Fabricated" },
            { BrivorixDatePainted, "Date Painted" },
            { BrivorixDateShipped, "Date Shipped" },
            { BrivorixDateDeliveredToSite, "Date Delivered to Site" },
            { BrivorixDateCompleted, "Date Completed" },
            { BrivorixDateErected, "Date Erected" },
            { BrivorixCobieCategory, "COBie Category" },
            { BrivorixCEMarkingConsequence, "CE Marking Consequence Class" },
            { BrivorixCEMarkEx, "CE Marking EX Class" },
            { BrivorixFabricatorCECertificate, "Fabricator CE Certificate Number" },
            { BrivorixAssemblyCurrentLocation, "Current Location" },
            { BrivorixAssemblyVariationOrder, "Variation Order" },
            { BrivorixAssemblyDrawingStatus, "BIMReview Drawing Status" }
        };

        /// <summary>
        /// Part-level counterpart of AssemblyAttributeKeys. The same label can name a part key here
        /// and an assembly key there, for example "Invoiced" for SM_PART_INVOICED and
        /// SM_ASS_INVOICED.
        /// </summary>
        public static readonly Dictionary<string, string> PartAttributeKeys = new Dictionary<string, string>
        {
            { BrivorixPartFabricatedBy, "Fabricated By" },
            { BrivorixPartInvoiced, "Invoiced" },
            { BrivorixPartCurrentProductionProcess, "Current Production Process" },
            { BrivorixPartOnHold, "On Hold" },
            { BrivorixDateReceived, "Date Received" },
            { BrivorixDateCut, "Date Cut" },
            { BrivorixQsCategory, "QS Category" },
            { BrivorixQsUnit, "QS Unit" },
            { BrivorixPurchaseOrderNumber, "Purchase Order Number" },
            { BrivorixSupplierName, "Supplier Name" },
            { BrivorixCuttingPlan, "Cutting Plan" },
            { BrivorixCovered, "Allocated Material" },
            { BrivorixInventoryStatus, "Inventory Status" },
            { BrivorixPartCurrentLocation, "Current Location" },
            { BrivorixHeatReference, "Heat Reference" },
            { BrivorixCEMarked, "CE Marked Material" },
            { BrivorixReceivedIntoInventory, "Received into Inventory" },
            { BrivorixCountryOfOrigin, "Country of Origin" },
            { BrivorixInventorySerialNumber, "Inventory Serial Tracking Number" },
            { BrivorixPartVariationOrder, "Variation Order" },
            { BrivorixPartDrawingStatus, "BIMReview Drawing Status" }
        };

        /// <summary>
        /// Puts the production-progress keys of parts and assemblies in one map. Because of this,
        /// "Fabricated By", "Invoiced", "Current Production Process" and "On Hold" each appear
        /// twice as labels, once for the part key and once for the assembly key.
        /// </summary>
        public static readonly Dictionary<string, string> ProgressAttributeKeys = new Dictionary<string, string>
        {
            { BrivorixPartFabricatedBy, "Fabricated By" },
            { BrivorixPartInvoiced, "Invoiced" },
            { BrivorixPartCurrentProductionProcess, "Current Production Process" },
            { BrivorixPartOnHold, "On Hold" },
            { BrivorixDateCut, "Date Cut" },
            { BrivorixDateReleased, "Date Released" },
            { BrivorixDateFabricated, "Date Fabricated" },
            { BrivorixDateCompleted, "Date Completed" },
            { BrivorixAssemblyFabricatedBy, "Fabricated By" },
            { BrivorixOnSite, "On Site" },
            { BrivorixAssemblyInvoiced, "Invoiced" },
            { BrivorixAssemblyCurrentProductionProcess, "Current Production Process" },
            { BrivorixAssemblyOnHold, "On Hold" }
        };

        /// <summary>
        /// Classification and CE marking keys. The first two come from the part map and the other
        /// four from the assembly map.
        /// </summary>
        public static readonly Dictionary<string, string> AssemblyCategoriesAttributeKeys = new Dictionary<string, string>
        {
            { BrivorixQsCategory, "QS Category" },
            { BrivorixQsUnit, "QS Unit" },
            { BrivorixCobieCategory, "COBie Category" },
            { BrivorixCEMarkingConsequence, "CE Marking Consequence Class" },
            { BrivorixCEMarkEx, "CE Marking EX Class" },
            { BrivorixFabricatorCECertificate, "Fabricator CE Certificate Number" }
        };

        /// <summary>
        /// Purchasing and inventory keys, mostly part-level. The assembly current location and
        /// variation order keys are added at the end.
        /// </summary>
        public static readonly Dictionary<string, string> PurchasingAttributeKeys = new Dictionary<string, string>
        {
            { BrivorixDateReceived, "Date Received" },
            { BrivorixPurchaseOrderNumber, "Purchase Order Number" },
            { BrivorixSupplierName, "Supplier Name" },
            { BrivorixCuttingPlan, "Cutting Plan" },
            { BrivorixCovered, "Allocated Material" },
            { BrivorixInventoryStatus, "Inventory Status" },
            { BrivorixPartCurrentLocation, "Current Location" },
            { BrivorixHeatReference, "Heat Reference" },
            { BrivorixCEMarked, "CE Marked Material" },
            { BrivorixReceivedIntoInventory, "Received into Inventory" },
            { BrivorixCountryOfOrigin, "Country of Origin" },
            { BrivorixInventorySerialNumber, "Inventory Serial Tracking Number" },
            { BrivorixPartVariationOrder, "Variation Order" },
            { BrivorixAssemblyCurrentLocation, "Current Location" },
            { BrivorixAssemblyVariationOrder, "Variation Order" }
        };

        /// <summary>
        /// Both drawing status keys carry the same label.
        /// </summary>
        public static readonly Dictionary<string, string> DocumentManagementAttributeKeys = new Dictionary<string, string>
        {
            { BrivorixPartDrawingStatus, "BIMReview Drawing Status" },
            { BrivorixAssemblyDrawingStatus, "BIMReview Drawing Status" }
        };

        /// <summary>
        /// Column names expected in the status DataRow passed to SetBrivorixRoleAttributes.
        /// </summary>
        public static readonly string BrivorixStatusContractMarkItemInstanceID = "ContractMarkItemInstanceID";
        public static readonly string BrivorixStatusContractMarkItemID = "ContractMarkItemID";
        public static readonly string BrivorixStatusContractListingID = "ContractListingID";
        public static readonly string BrivorixStatusDateCut = "DateCut";
        /// <summary>
        /// Several column names, such as FabricatedBy, OnHold, CurrentProcess, CurrentLocation and
        /// DocumentDrawingStatus, appear in both maps below. They fill the part key when written to
        /// a Part and the assembly key when written to an Assembly.
        /// </summary>
        public static readonly string BrivorixStatusFabricatedBy = "FabricatedBy";
        public static readonly string BrivorixStatusPaintFinish = "PaintFinish";
        public static readonly string BrivorixStatusOnHold = "OnHold";
        public static readonly string BrivorixStatusCurrentProcess = "CurrentProcess";
        public static readonly string BrivorixStatusCurrentLocation = "CurrentLocation";
        public static readonly string BrivorixStatusQSCategory = "QSCategory";
        public static readonly string BrivorixStatusQSUnit = "QSUnit";
        public static readonly string BrivorixStatusCovered = "Covered";
        public static readonly string BrivorixStatusCuttingPlan = "CuttingPlan";
        public static readonly string BrivorixStatusPurchaseOrder = "PurchaseOrder";
        public static readonly string BrivorixStatusSupplier = "Supplier";
        public static readonly string BrivorixStatusReceived = "Received";
        public static readonly string BrivorixStatusDateReceived = "DateReceived";
        public static readonly string BrivorixStatusInventoryStatus = "InventoryStatus";
        public static readonly string BrivorixStatusHeatReference = "HeatReference";
        public static readonly string BrivorixStatusCountryOfOrigin = "CountryOfOrigin";
        public static readonly string BrivorixStatusSerialTrack = "SerialTrack";
        public static readonly string BrivorixStatusDocumentDrawingStatus = "DocumentDrawingStatus";
        public static readonly string BrivorixStatusPhase = "Phase";
        public static readonly string BrivorixStatusLot = "Lot";
        public static readonly string BrivorixStatusCompanyName = "CompanyName";
        public static readonly string BrivorixStatusContractDateReleased = "DateReleased";
        public static readonly string BrivorixStatusDateCompleted = "DateCompleted";
        public static readonly string BrivorixStatusDateFabricated = "DateFabricated";
        public static readonly string BrivorixStatusOnSite = "OnSite";
        public static readonly string BrivorixStatusFabricatorCECertificateNumber = "FabricatorCECertificateNumber";
        public static readonly string BrivorixStatusDateDeliveredToSite = "DateDeliveredToSite";
        public static readonly string BrivorixStatusCEMark = "CEMark";
        public static readonly string BrivorixStatusInvoiced = "Invoiced";
        public static readonly string BrivorixStatusCertificateNumber = "CertificateNumber";
        public static readonly string BrivorixStatusDocumentNumber = "DocumentNumber";

        /// <summary>
        /// Status column to part user property key, read by the Part overload of
        /// SetBrivorixRoleAttributes. Each column named here must exist in the row's table, because
        /// the DataRow indexer throws for an unknown column name before any DBNull check.
        /// </summary>
        private static readonly Dictionary<string, string> BrivorixStatusPartAttributeMap = new Dictionary<string, string>
        {
            {BrivorixStatusDateCut, BrivorixDateCut},
            {BrivorixStatusFabricatedBy, BrivorixPartFabricatedBy},
            {BrivorixStatusOnHold, BrivorixPartOnHold},
            {BrivorixStatusCurrentProcess, BrivorixPartCurrentProductionProcess},
            {BrivorixStatusCurrentLocation, BrivorixPartCurrentLocation},
            {BrivorixStatusQSCategory, BrivorixQsCategory},
            {BrivorixStatusQSUnit, BrivorixQsUnit},
            {BrivorixStatusCovered, BrivorixCovered},
            {BrivorixStatusPurchaseOrder, BrivorixPurchaseOrderNumber},
            {BrivorixStatusSupplier, BrivorixSupplierName},
            {BrivorixStatusCuttingPlan, BrivorixCuttingPlan},
            {BrivorixStatusReceived, BrivorixReceivedIntoInventory},
            {BrivorixStatusDateReceived, BrivorixDateReceived},
            {BrivorixStatusInventoryStatus, BrivorixInventoryStatus},
            {BrivorixStatusHeatReference, BrivorixHeatReference},
            {BrivorixStatusCountryOfOrigin, BrivorixCountryOfOrigin},
            {BrivorixStatusSerialTrack, BrivorixInventorySerialNumber},
            {BrivorixStatusDocumentDrawingStatus, BrivorixPartDrawingStatus},
            {BrivorixStatusCEMark, BrivorixCEMarkEx},
            {BrivorixStatusInvoiced, BrivorixPartInvoiced},
            {BrivorixStatusCertificateNumber, BrivorixFabricatorCECertificate},
            {BrivorixStatusDocumentNumber,BrivorixPartVariationOrder}
        };

        /// <summary>
        /// Status column to assembly user property key, read by the Assembly overload. It holds no
        /// purchasing or inventory columns, so those values are never written to an assembly.
        /// </summary>
        private static readonly Dictionary<string, string> BrivorixStatusAssemblyAttributeMap = new Dictionary<string, string>
        {
            {BrivorixStatusContractDateReleased, BrivorixDateReleased},
            {BrivorixStatusDateCompleted, BrivorixDateCompleted},
            {BrivorixStatusDateFabricated, BrivorixDateFabricated},
            {BrivorixStatusFabricatedBy, BrivorixAssemblyFabricatedBy},
            {BrivorixStatusOnSite, BrivorixOnSite},
            {BrivorixStatusCurrentProcess, BrivorixAssemblyCurrentProductionProcess},
            {BrivorixStatusCurrentLocation, BrivorixAssemblyCurrentLocation},
            {BrivorixStatusOnHold, BrivorixAssemblyOnHold},
            {BrivorixStatusDocumentDrawingStatus, BrivorixAssemblyDrawingStatus},
            {BrivorixStatusDateDeliveredToSite, BrivorixDateDeliveredToSite},
            {BrivorixStatusFabricatorCECertificateNumber, BrivorixFabricatorCECertificate }
        };

        /// <summary>
        /// Fills the user attribute table with the built-in keys and then the camber key, before
        /// any file is loaded. This order lets the built-ins win over file entries, since the later
        /// merge skips keys already present.
        /// </summary>
        public UserAttributeLogic()
        {
            AddBrivoRixRoleAttributes();
            // The camber key gets an empty type word, so the Apply methods copy it as text.
            // Dictionary.Add throws if this key equals one of the built-in keys.
            mUserAttributeDefinitions.Add(TeklaAttributes.CamberReportKey, Tuple.Create("Camber", string.Empty));
        }

        /// <summary>
        /// Returns the live table, not a copy, so keys a caller adds or removes change what the
        /// Apply and Extract methods loop over.
        /// </summary>
        public Dictionary<string, Tuple<string, string>> UserAttributes
        {
            get { return mUserAttributeDefinitions; }
        }

        /// <summary>
        /// Also the live table. It stays empty until LoadExportPropertiesFromFile runs or a caller
        /// fills it.
        /// </summary>
        public Dictionary<string, Tuple<string, string>> ReportProperties
        {
            get { return mReportPropertyDefinitions; }
        }

        /// <summary>
        /// Sets the type word for each built-in key: "Date" for dates, "Integer" for flags and
        /// counts, "Decimal" for Westok dimensions, and an empty word for names and codes, which
        /// falls to the text branch. Definitions are later found by display name, so keys sharing a
        /// display name, such as the part and assembly "Fabricated By", end up on one StruWalker
        /// attribute definition.
        /// </summary>
        private void AddBrivoRixRoleAttributes()
        {
            //Release out
            mUserAttributeDefinitions.Add(BrivorixDateReleased, Tuple.Create("Date Released", "Date"));
            mUserAttributeDefinitions.Add(BrivorixDateCompleted, Tuple.Create("Date Completed", "Date"));
            mUserAttributeDefinitions.Add(BrivorixDateFabricated, Tuple.Create("Date Fabricated", "Date"));
            mUserAttributeDefinitions.Add(BrivorixDatePainted, Tuple.Create("Date Painted", "Date"));
            mUserAttributeDefinitions.Add(BrivorixDateShipped, Tuple.Create("Date Shipped", "Date"));
            mUserAttributeDefinitions.Add(BrivorixDateDeliveredToSite, Tuple.Create("Date Delivered to Site", "Date"));
            mUserAttributeDefinitions.Add(BrivorixDateErected, Tuple.Create("Date Erected", "Date"));

            mUserAttributeDefinitions.Add(BrivorixAssemblyFabricatedBy, Tuple.Create("Fabricated By", string.Empty));
            // Declared "Integer". Because BrivorixOnSite is in BooleanUserAttributeKeys, a new
            // review-model definition for it is created as bool.
            mUserAttributeDefinitions.Add(BrivorixOnSite, Tuple.Create("On Site", "Integer"));
            // Invoiced and On Hold are also in BooleanUserAttributeKeys. A new definition for them
            // is therefore bool, and an int value of 0 is read as true.
            mUserAttributeDefinitions.Add(BrivorixAssemblyInvoiced, Tuple.Create("Invoiced", "Integer"));
            mUserAttributeDefinitions.Add(BrivorixAssemblyCurrentProductionProcess, Tuple.Create("Current Production Process", string.Empty));
            mUserAttributeDefinitions.Add(BrivorixAssemblyOnHold, Tuple.Create("On Hold", "Integer"));
            mUserAttributeDefinitions.Add(BrivorixAssemblyVariationOrder, Tuple.Create("Variation Order", string.Empty));

            // Part-level counterparts of the assembly keys above, with the same display names. On
            // an object that carries both versions, both write one attribute, and whichever key is
            // visited later stays.
            mUserAttributeDefinitions.Add(BrivorixDateCut, Tuple.Create("Date Cut", "Date"));
            mUserAttributeDefinitions.Add(BrivorixPartFabricatedBy, Tuple.Create("Fabricated By", string.Empty));
            mUserAttributeDefinitions.Add(BrivorixPartInvoiced, Tuple.Create("Invoiced", "Integer"));
            mUserAttributeDefinitions.Add(BrivorixPartCurrentProductionProcess, Tuple.Create("Current Production Process", string.Empty));
            mUserAttributeDefinitions.Add(BrivorixPartOnHold, Tuple.Create("On Hold", "Integer"));
            mUserAttributeDefinitions.Add(BrivorixPartVariationOrder, Tuple.Create("Variation Order", string.Empty));
            
            // Classification and CE codes have an empty type word and are copied as text.
            mUserAttributeDefinitions.Add(BrivorixQsCategory, Tuple.Create("QS Category", string.Empty));
            mUserAttributeDefinitions.Add(BrivorixQsUnit, Tuple.Create("QS Unit", string.Empty));
            mUserAttributeDefinitions.Add(BrivorixCobieCategory, Tuple.Create("COBie Category", string.Empty));

            mUserAttributeDefinitions.Add(BrivorixCEMarkingConsequence, Tuple.Create("CE Marking Consequence Class", string.Empty));
            mUserAttributeDefinitions.Add(BrivorixCEMarkEx, Tuple.Create("CE Marking EX Class", string.Empty));
            mUserAttributeDefinitions.Add(BrivorixFabricatorCECertificate, Tuple.Create("Fabricator CE Certificate Number", string.Empty));

            //Purchasing
            mUserAttributeDefinitions.Add(BrivorixPurchaseOrderNumber, Tuple.Create("Purchase Order Number", string.Empty));
            mUserAttributeDefinitions.Add(BrivorixSupplierName, Tuple.Create("Supplier Name", string.Empty));
            mUserAttributeDefinitions.Add(BrivorixCuttingPlan, Tuple.Create("Cutting Plan", string.Empty));
            mUserAttributeDefinitions.Add(BrivorixDateReceived, Tuple.Create("Date Received", "Date"));
            // Covered is a flag in BooleanUserAttributeKeys and appears under the name "Allocated
            // Material".
            mUserAttributeDefinitions.Add(BrivorixCovered, Tuple.Create("Allocated Material", "Integer"));
            mUserAttributeDefinitions.Add(BrivorixInventoryStatus, Tuple.Create("Inventory Status", string.Empty));
            mUserAttributeDefinitions.Add(BrivorixAssemblyCurrentLocation, Tuple.Create("Current Location", string.Empty));
            mUserAttributeDefinitions.Add(BrivorixPartCurrentLocation, Tuple.Create("Current Location", string.Empty));

            mUserAttributeDefinitions.Add(BrivorixHeatReference, Tuple.Create("Heat Reference", string.Empty));
            mUserAttributeDefinitions.Add(BrivorixCEMarked, Tuple.Create("CE Marked Material", string.Empty));
            // Received into Inventory is declared "Integer" but is not in
            // BooleanUserAttributeKeys, so a new definition for it holds an int, not a flag.
            mUserAttributeDefinitions.Add(BrivorixReceivedIntoInventory, Tuple.Create("Received into Inventory", "Integer"));
            mUserAttributeDefinitions.Add(BrivorixCountryOfOrigin, Tuple.Create("Country of Origin", string.Empty));
            mUserAttributeDefinitions.Add(BrivorixInventorySerialNumber, Tuple.Create("Inventory Serial Tracking Number", string.Empty));

            mUserAttributeDefinitions.Add(BrivorixAssemblyDrawingStatus, Tuple.Create("BIMReview Drawing Status", string.Empty));
            mUserAttributeDefinitions.Add(BrivorixPartDrawingStatus, Tuple.Create("BIMReview Drawing Status", string.Empty));

            // The Westok keys are written out here as literals rather than taken from the
            // constants above. The two infill counts are written out again in
            // BooleanUserAttributeKeys.
            mUserAttributeDefinitions.Add("WESTOK_TOP_PROF", Tuple.Create("Westok Top Profile", string.Empty));
            mUserAttributeDefinitions.Add("WESTOK_BOTT_PROF", Tuple.Create("Westok Bottom Profile", string.Empty));

            // Westok dimensions are "Decimal", so the Apply methods store them as float, which
            // keeps about seven significant digits.
            mUserAttributeDefinitions.Add("WESTOK_HEIGHT", Tuple.Create("Westok Height", "Decimal"));
            mUserAttributeDefinitions.Add("WESTOK_CELL_DIA", Tuple.Create("Westok Cell Diameter", "Decimal"));
            mUserAttributeDefinitions.Add("WESTOK_CELL_PITCH", Tuple.Create("Westok Cell Pitch", "Decimal"));
            mUserAttributeDefinitions.Add("WESTOK_CELL_OFFSET", Tuple.Create("Westok Cell Offset", "Decimal"));
            mUserAttributeDefinitions.Add("WESTOK_DIST_1ST", Tuple.Create("Westok Distance to First Cell", "Decimal"));
            mUserAttributeDefinitions.Add("WESTOK_CAMBER", Tuple.Create("Westok Camber", "Decimal"));
            // The infill counts are declared "Integer" but are listed in BooleanUserAttributeKeys.
            // A new definition for them therefore holds a bool, where 0 reads as true and any
            // other count reads as false.
            mUserAttributeDefinitions.Add("WESTOK_PARTIAL_FIL", Tuple.Create("Westok Partial Infils", "Integer"));
            mUserAttributeDefinitions.Add("WESTOK_FULL_FIL", Tuple.Create("Westok Full Infils", "Integer"));
        }

        /// <summary>
        /// Reads BIMReviewExportAttributes.xml from the model folder and returns its entries keyed
        /// by the Key attribute. If the file is absent it returns an empty table. An element
        /// missing Key or DisplayName throws a NullReferenceException, and a file that is not
        /// well-formed XML throws from XElement.Load.
        /// </summary>
        public static Dictionary<string, Tuple<string, string>> LoadBIMReviewExportAttributesFile(string teklaModelFolder)
        {
            var userAttributeDefinitions = new Dictionary<string, Tuple<string, string>>();
            string attributesFile = Path.Combine(teklaModelFolder, "BIMReviewExportAttributes.xml");

            if (File.Exists(attributesFile))
            {
                // Only direct children of the root that are named Attribute are read. Nested or
                // differently named elements are ignored.
                IEnumerable<XElement> attributeElements = XElement.Load(attributesFile).Elements("Attribute");

                foreach (XElement attribute in attributeElements)
                {
                    // DataType is optional. Without it the type word is empty and the value is
                    // copied as text.
                    string dataType = attribute.Attribute("DataType") != null ? attribute.Attribute("DataType").Value : string.Empty;
                    Tuple<string, string> namedProperty =  Tuple.Create(attribute.Attribute("DisplayName").Value, dataType);
                    // Add throws on a Key repeated within one file, so a duplicate aborts the
                    // whole load.
                    userAttributeDefinitions.Add(attribute.Attribute("Key").Value, namedProperty);
                }
            }
            return userAttributeDefinitions;
        }

        /// <summary>
        /// Parses BIMReviewExportReportProperties.xml the same way as
        /// LoadBIMReviewExportAttributesFile. Its entries end up in the report property table,
        /// which ApplyReportProperties fetches through the report property calls.
        /// </summary>
        public static Dictionary<string, Tuple<string, string>> LoadBIMReviewExportPropertiesFile(string teklaModelFolder)
        {
            var propertyDefinitions = new Dictionary<string, Tuple<string, string>>();
            string propertiesFile = Path.Combine(teklaModelFolder, "BIMReviewExportReportProperties.xml");

            if (File.Exists(propertiesFile))
            {
                IEnumerable<XElement> attributeElements = XElement.Load(propertiesFile).Elements("Attribute");

                foreach (XElement attribute in attributeElements)
                {
                    string dataType = attribute.Attribute("DataType") != null ? attribute.Attribute("DataType").Value : string.Empty;
                    Tuple<string, string> namedProperty = Tuple.Create(attribute.Attribute("DisplayName").Value, dataType);
                    propertyDefinitions.Add(attribute.Attribute("Key").Value, namedProperty);
                }
            }
            return propertyDefinitions;
        }

        /// <summary>
        /// Merges the attributes file into the user attribute table without replacing anything. A
        /// key already present, whether built-in or from an earlier load, keeps its display name
        /// and type, so a second call adds nothing. If reading the file throws, nothing is merged,
        /// because the whole file is parsed before the loop starts.
        /// </summary>
        public void LoadExportAttributesFromFile(string teklaModelFolder)
        {
            foreach ( KeyValuePair<string, Tuple<string, string>> kvp in LoadBIMReviewExportAttributesFile(teklaModelFolder) )
            {
                if (!mUserAttributeDefinitions.ContainsKey(kvp.Key))
                {
                    mUserAttributeDefinitions.Add(kvp.Key, kvp.Value);
                }
            }
        }

        /// <summary>
        /// Does the same merge for the report property table. That table has no built-ins, so on
        /// the first call every key in the file is taken.
        /// </summary>
        public void LoadExportPropertiesFromFile(string teklaModelFolder)
        {
            foreach (KeyValuePair<string, Tuple<string, string>> kvp in LoadBIMReviewExportPropertiesFile(teklaModelFolder))
            {
                if (!mReportPropertyDefinitions.ContainsKey(kvp.Key))
                {
                    mReportPropertyDefinitions.Add(kvp.Key, kvp.Value);
                }
            }
        }
        /// <summary>
        /// Assign a Tekla object's report properties as attributes to a StruWalker entity.
        /// </summary>
        public void ApplyReportProperties( ModelObject teklaObject, Entity struwalkerEntity, StruWalkerModel struwalkerModel )
        {
            // Every defined key is requested in all three types. A key that Tekla returns in more
            // than one type appears in more than one table, and the order of checks in each branch
            // decides which value is used.
            var reportPropertyKeys = new ArrayList( mReportPropertyDefinitions.Keys );

            Hashtable stringProperties = new Hashtable();
            // When a call returns false, the branches below ignore that table entirely, whatever
            // it may contain.
            bool stringPropertySuccess = teklaObject.GetStringReportProperties( reportPropertyKeys, ref stringProperties );

            Hashtable doubleProperties = new Hashtable();
            bool doublePropertySuccess = teklaObject.GetDoubleReportProperties( reportPropertyKeys, ref doubleProperties );

            Hashtable intProperties = new Hashtable();
            bool intPropertySuccess = teklaObject.GetIntegerReportProperties( reportPropertyKeys, ref intProperties );

            // Attr is reassigned for every key. It is the StruWalker definition matched by display
            // name, and SetAttribute is called with its Key.
            AttributeDefinition Attr = null;

            // Break and continue end the iteration in the same way here, because nothing follows
            // the switch in the loop body.
            foreach ( KeyValuePair<string, Tuple<string, string>> userAttribute in mReportPropertyDefinitions )
            {
                // The definition helpers run before any value is checked. As a result, every
                // configured key gets a definition in the model, even on objects that lack the
                // property.
                switch (userAttribute.Value.Item2)
                {
                    case "Text":
                    default:
                        {
                            // Text branch: string first, then double, then int, each turned into a
                            // string.
                            Attr = GetStringAttributeDefinition(struwalkerModel, userAttribute);

                            if (stringPropertySuccess && stringProperties.ContainsKey(userAttribute.Key))
                            {
                                struwalkerEntity.SetAttribute(Attr.Key, stringProperties[userAttribute.Key].ToString());
                                continue;
                            }

                            if (doublePropertySuccess && doubleProperties.ContainsKey(userAttribute.Key))
                            {
                                var result = (double)doubleProperties[userAttribute.Key];
                                // Doubles are written with three decimals in the current culture.
                                // For example, 12.3456 becomes "12.346" and 0.5 becomes "0.500".
                                struwalkerEntity.SetAttribute(Attr.Key, result.ToString("#0.000"));
                                continue;
                            }

                            if (intPropertySuccess && intProperties.ContainsKey(userAttribute.Key))
                            {
                                var result = (int)intProperties[userAttribute.Key];
                                struwalkerEntity.SetAttribute(Attr.Key, result.ToString());
                                continue;
                            }

                            break;
                        }

                    case "Integer":
                        {
                            // Integer branch: the definition may be bool, DateTime or int (see
                            // GetIntegerAttributeDefinition), but only the int source below checks
                            // for bool.
                            Attr = GetIntegerAttributeDefinition(struwalkerModel, userAttribute);
                            
                            if (stringPropertySuccess && stringProperties.ContainsKey(userAttribute.Key))
                            {
                                int result;
                                // NumberStyles.Any under the invariant culture accepts "1,000" as
                                // 1000 and "12.0" as 12, but "12.5" fails. On failure nothing is
                                // set, and continue also skips the double and int sources.
                                if (int.TryParse(stringProperties[userAttribute.Key].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out result))
                                {
                                    struwalkerEntity.SetAttribute(Attr.Key, result);
                                }
                                continue;
                            }
                            
                            if (doublePropertySuccess && doubleProperties.ContainsKey(userAttribute.Key))
                            {
                                var result = (double)doubleProperties[userAttribute.Key];
                                // The cast truncates toward zero, so 3.9 gives 3 and -3.9 gives
                                // -3.
                                struwalkerEntity.SetAttribute(Attr.Key, (int)result);
                                continue;
                            }

                            if (intPropertySuccess && intProperties.ContainsKey(userAttribute.Key))
                            {
                                // A bool definition stores 0 as true and any other value as false.
                                // This matches the 0/1 form that ExtractUserAttributes and
                                // SetBrivorixRoleAttributes write.
                                if (Attr.DataType == typeof(bool))
                                {
                                    struwalkerEntity.SetAttribute(Attr.Key, (int)intProperties[userAttribute.Key] == 0);
                                    continue;
                                }

                                struwalkerEntity.SetAttribute(Attr.Key, (int)intProperties[userAttribute.Key]);
                                continue;
                            }
                            break;
                        }
                    case "Decimal":
                        {
                            // Decimal branch: double first, then int, then string. The value is
                            // always stored as a float.
                            Attr = GetDoubleAttributeDefinition(struwalkerModel, userAttribute);

                            if (doublePropertySuccess && doubleProperties.ContainsKey(userAttribute.Key))
                            {
                                // Narrowing to float keeps about seven significant digits, so a
                                // value such as 1234567.89 cannot be held exactly.
                                struwalkerEntity.SetAttribute(Attr.Key, (float)(double)doubleProperties[userAttribute.Key]);
                                continue;
                            }

                            if (intPropertySuccess && intProperties.ContainsKey(userAttribute.Key))
                            {
                                var result = (int)intProperties[userAttribute.Key];
                                struwalkerEntity.SetAttribute(Attr.Key, (float)result);
                                continue;
                            }

                            if (stringPropertySuccess && stringProperties.ContainsKey(userAttribute.Key))
                            {
                                float result;
                                // Under the invariant culture with NumberStyles.Any, a comma is a
                                // thousands separator. So "3.5" parses as 3.5 but "3,5" parses as
                                // 35, and unparsable text sets nothing.
                                if (float.TryParse(stringProperties[userAttribute.Key].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out result))
                                {
                                    struwalkerEntity.SetAttribute(Attr.Key, result);
                                }
                                continue;
                            }

                            break;
                        }
                    // Date values are whole seconds from UnixEpochTime. An int is preferred over a
                    // double, and a string value is never used for a date.
                    case "Date":
                        {
                            Attr = GetDateAttributeDefinition(struwalkerModel, userAttribute);

                            if (intPropertySuccess && intProperties.ContainsKey(userAttribute.Key))
                            {
                                var result = (int)intProperties[userAttribute.Key];
                                // For example, 946684800 gives 2000-01-01 00:00:00.
                                struwalkerEntity.SetAttribute(Attr.Key, UnixEpochTime.AddSeconds(result));
                            }
                            else if (doublePropertySuccess && doubleProperties.ContainsKey(userAttribute.Key))
                            {
                                var result = (double)doubleProperties[userAttribute.Key];
                                // A double is truncated to whole seconds first, so 60.9 gives
                                // 1970-01-01 00:01:00.
                                struwalkerEntity.SetAttribute(Attr.Key, UnixEpochTime.AddSeconds((int)result));
                            }

                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Assign a Tekla object's report properties as attributes to a StruWalker Assembly.
        /// </summary>
        public void ApplyReportProperties( Tekla.Structures.Model.Assembly teklaAssembly, AC.Applications.StruWalker.Controls.Assembly struwalkerAssembly, StruWalkerModel struwalkerModel )
        {
            // Mirrors the ModelObject overload step for step, but sets values on the StruWalker
            // assembly. A change to any conversion rule needs the same change in all four Apply
            // methods.
            var reportPropertyKeys = new ArrayList( mReportPropertyDefinitions.Keys );

            Hashtable stringProperties = new Hashtable();
            bool stringPropertySuccess = teklaAssembly.GetStringReportProperties( reportPropertyKeys, ref stringProperties );

            Hashtable doubleProperties = new Hashtable();
            bool doublePropertySuccess = teklaAssembly.GetDoubleReportProperties( reportPropertyKeys, ref doubleProperties );

            Hashtable intProperties = new Hashtable();
            bool intPropertySuccess = teklaAssembly.GetIntegerReportProperties( reportPropertyKeys, ref intProperties );

            AttributeDefinition Attr = null;

            foreach (KeyValuePair<string, Tuple<string, string>> userAttribute in mReportPropertyDefinitions)
            {
                switch (userAttribute.Value.Item2)
                {
                    case "Text":
                    // Text branch: string, then double as "#0.000", then int, in the same order as
                    // the entity overload.
                    default: { Attr = GetStringAttributeDefinition(struwalkerModel, userAttribute);
                                   if (stringPropertySuccess && stringProperties.ContainsKey(userAttribute.Key))
                                   {
                                       struwalkerAssembly.SetAttribute(Attr.Key, stringProperties[userAttribute.Key].ToString());
                                       continue;
                                   }

                                   if (doublePropertySuccess && doubleProperties.ContainsKey(userAttribute.Key))
                                   {
                                       var result = (double)doubleProperties[userAttribute.Key];
                                       struwalkerAssembly.SetAttribute(Attr.Key, result.ToString("#0.000"));
                                       continue;
                                   }

                                   if (intPropertySuccess && intProperties.ContainsKey(userAttribute.Key))
                                   {
                                       var result = (int)intProperties[userAttribute.Key];
                                       struwalkerAssembly.SetAttribute(Attr.Key, result.ToString());
                                       continue;
                                   }
                
                                   break;
                                 }

                    case "Integer":
                        {
                            Attr = GetIntegerAttributeDefinition(struwalkerModel, userAttribute);

                            // An unparsable string sets nothing and still skips the double and int
                            // sources.
                            if (stringPropertySuccess && stringProperties.ContainsKey(userAttribute.Key))
                            {
                                int result;
                                if (int.TryParse(stringProperties[userAttribute.Key].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out result))
                                {
                                    struwalkerAssembly.SetAttribute(Attr.Key, result);
                                }
                                continue;
                            }

                            if (doublePropertySuccess && doubleProperties.ContainsKey(userAttribute.Key))
                            {
                                var result = (double)doubleProperties[userAttribute.Key];
                                // Truncates toward zero, as in the entity overload.
                                struwalkerAssembly.SetAttribute(Attr.Key, (int)result);
                                continue;
                            }

                            if (intPropertySuccess && intProperties.ContainsKey(userAttribute.Key))
                            {
                                if (Attr.DataType == typeof(bool))
                                {
                                    // 0 reads as true here as well.
                                    struwalkerAssembly.SetAttribute(Attr.Key, (int)intProperties[userAttribute.Key] == 0);
                                    continue;
                                }
                                struwalkerAssembly.SetAttribute(Attr.Key, (int)intProperties[userAttribute.Key]);
                                continue;
                            }
                            break;
                        }
                    case "Decimal":
                        {
                            // Values are stored as float, checked in the order double, int,
                            // string.
                            Attr = GetDoubleAttributeDefinition(struwalkerModel, userAttribute);

                            if (doublePropertySuccess && doubleProperties.ContainsKey(userAttribute.Key))
                            {
                                struwalkerAssembly.SetAttribute(Attr.Key, (float)(double)doubleProperties[userAttribute.Key]);
                                continue;
                            }

                            if (intPropertySuccess && intProperties.ContainsKey(userAttribute.Key))
                            {
                                var result = (int)intProperties[userAttribute.Key];
                                struwalkerAssembly.SetAttribute(Attr.Key, (float)result);
                                continue;
                            }

                            if (stringPropertySuccess && stringProperties.ContainsKey(userAttribute.Key))
                            {
                                float result;
                                // The comma is a thousands separator here too, so "3,5" parses as
                                // 35.
                                if (float.TryParse(stringProperties[userAttribute.Key].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out result))
                                {
                                    struwalkerAssembly.SetAttribute(Attr.Key, result);
                                }
                                continue;
                            }

                            break;
                        }
                    case "Date":
                        {
                            Attr = GetDateAttributeDefinition(struwalkerModel, userAttribute);

                            // The int source is preferred. The double source is read only when the
                            // int table lacks the key or its call failed.
                            if (intPropertySuccess && intProperties.ContainsKey(userAttribute.Key))
                            {
                                var result = (int)intProperties[userAttribute.Key];
                                // Seconds from UnixEpochTime. A value of 0 gives 1970-01-01.
                                struwalkerAssembly.SetAttribute(Attr.Key, UnixEpochTime.AddSeconds(result) );
                            }
                            else if (doublePropertySuccess && doubleProperties.ContainsKey(userAttribute.Key))
                            {
                                var result = (double)doubleProperties[userAttribute.Key];
                                // The fraction of a second is dropped before the seconds are
                                // added.
                                struwalkerAssembly.SetAttribute(Attr.Key, UnixEpochTime.AddSeconds((int)result));
                            }

                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Copies Tekla user properties, rather than report properties, into the entity. The calls
        /// take no key list, so each table holds whatever user properties of that type the object
        /// returns, and only keys in the user attribute table are used.
        /// </summary>
        public void ApplyUserAttributes(ModelObject teklaObject, Entity struwalkerEntity, StruWalkerModel struwalkerModel)
        {            
            Hashtable stringProperties = new Hashtable();
            bool stringPropertySuccess = teklaObject.GetStringUserProperties(ref stringProperties);

            Hashtable doubleProperties = new Hashtable();
            bool doublePropertySuccess = teklaObject.GetDoubleUserProperties(ref doubleProperties);

            Hashtable intProperties = new Hashtable();
            bool intPropertySuccess = teklaObject.GetIntegerUserProperties(ref intProperties);

            AttributeDefinition Attr = null;

            // A display name from the XML file that matches a built-in display name reuses the
            // same StruWalker attribute, because definitions are found by name.
            foreach (KeyValuePair<string, Tuple<string, string>> userAttribute in mUserAttributeDefinitions)
            {
                switch (userAttribute.Value.Item2)
                {
                    case "Text":
                    default:
                        {
                            // Text branch: string, then double as "#0.000", then int, in the same
                            // order as ApplyReportProperties.
                            Attr = GetStringAttributeDefinition(struwalkerModel, userAttribute);

                            if (stringPropertySuccess && stringProperties.ContainsKey(userAttribute.Key))
                            {
                                struwalkerEntity.SetAttribute(Attr.Key, stringProperties[userAttribute.Key].ToString());
                                continue;
                            }

                            if (doublePropertySuccess && doubleProperties.ContainsKey(userAttribute.Key))
                            {
                                var result = (double)doubleProperties[userAttribute.Key];
                                // The double is formatted in the current culture, so the decimal
                                // separator follows the machine's settings.
                                struwalkerEntity.SetAttribute(Attr.Key, result.ToString("#0.000"));
                                continue;
                            }

                            if (intPropertySuccess && intProperties.ContainsKey(userAttribute.Key))
                            {
                                var result = (int)intProperties[userAttribute.Key];
                                struwalkerEntity.SetAttribute(Attr.Key, result.ToString());
                                continue;
                            }

                            break;
                        }

                    case "Integer":
                        {
                            // Flags such as SM_ASS_ON_HOLD and counts such as SM_RECEIVED_INV come
                            // through this branch.
                            Attr = GetIntegerAttributeDefinition(struwalkerModel, userAttribute);

                            if (stringPropertySuccess && stringProperties.ContainsKey(userAttribute.Key))
                            {
                                int result;
                                // Text such as "12.0" parses as 12, while "12.5" fails and leaves
                                // the attribute unset.
                                if (int.TryParse(stringProperties[userAttribute.Key].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out result))
                                {
                                    struwalkerEntity.SetAttribute(Attr.Key, result);
                                }
                                continue;
                            }

                            if (doublePropertySuccess && doubleProperties.ContainsKey(userAttribute.Key))
                            {
                                var result = (double)doubleProperties[userAttribute.Key];
                                // Truncates toward zero: 2.7 gives 2.
                                struwalkerEntity.SetAttribute(Attr.Key, (int)result);
                                continue;
                            }

                            if (intPropertySuccess && intProperties.ContainsKey(userAttribute.Key))
                            {
                                // For flag keys, a stored 0 sets true and any other int sets
                                // false.
                                if (Attr.DataType == typeof(bool))
                                {
                                    struwalkerEntity.SetAttribute(Attr.Key, (int)intProperties[userAttribute.Key] == 0);
                                    continue;
                                }
                                struwalkerEntity.SetAttribute(Attr.Key, (int)intProperties[userAttribute.Key]);
                                continue;
                            }

                            break;
                        }
                    case "Decimal":
                        {
                            // The Westok dimensions land here and are stored as float.
                            Attr = GetDoubleAttributeDefinition(struwalkerModel, userAttribute);
                            
                            if (doublePropertySuccess && doubleProperties.ContainsKey(userAttribute.Key))
                            {
                                struwalkerEntity.SetAttribute(Attr.Key, (float)(double)doubleProperties[userAttribute.Key]);
                                continue;
                            }

                            if (intPropertySuccess && intProperties.ContainsKey(userAttribute.Key))
                            {
                                var result = (int)intProperties[userAttribute.Key];
                                struwalkerEntity.SetAttribute(Attr.Key, (float)result);
                                continue;
                            }

                            if (stringPropertySuccess && stringProperties.ContainsKey(userAttribute.Key))
                            {
                                float result;
                                // Invariant parsing: the decimal point must be a dot, and a comma
                                // is treated as a thousands separator.
                                if (float.TryParse(stringProperties[userAttribute.Key].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out result))
                                {
                                    struwalkerEntity.SetAttribute(Attr.Key, result);
                                }
                                continue;
                            }

                            break;
                        }
                    case "Date":
                        {
                            Attr = GetDateAttributeDefinition(struwalkerModel, userAttribute);

                            // Int seconds are preferred over double seconds.
                            if (intPropertySuccess && intProperties.ContainsKey(userAttribute.Key))
                            {
                                var result = (int)intProperties[userAttribute.Key];
                                // Seconds from UnixEpochTime. Negative values give dates before
                                // 1970.
                                struwalkerEntity.SetAttribute(Attr.Key, UnixEpochTime.AddSeconds(result));
                            }
                            else if (doublePropertySuccess && doubleProperties.ContainsKey(userAttribute.Key))
                            {
                                var result = (double)doubleProperties[userAttribute.Key];
                                // The double is truncated to whole seconds, so 1.5 gives
                                // 1970-01-01 00:00:01.
                                struwalkerEntity.SetAttribute(Attr.Key, UnixEpochTime.AddSeconds((int)result));
                            }

                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Assign a Tekla object's user properties as attributes to a StruWalker entity.
        /// </summary>
        public void ApplyUserAttributes( Tekla.Structures.Model.Assembly teklaAssembly, AC.Applications.StruWalker.Controls.Assembly struwalkerAssembly, StruWalkerModel struwalkerModel )
        {           
            // Applies the same conversions as the ModelObject overload, reading the assembly's own
            // user properties and setting them on the StruWalker assembly.
            Hashtable stringProperties = new Hashtable();
            bool stringPropertySuccess = teklaAssembly.GetStringUserProperties( ref stringProperties );

            Hashtable doubleProperties = new Hashtable();
            bool doublePropertySuccess = teklaAssembly.GetDoubleUserProperties( ref doubleProperties );

            Hashtable intProperties = new Hashtable();
            bool intPropertySuccess = teklaAssembly.GetIntegerUserProperties( ref intProperties );

            AttributeDefinition Attr = null;

            foreach (KeyValuePair<string, Tuple<string, string>> userAttribute in mUserAttributeDefinitions)
            {
                switch (userAttribute.Value.Item2)
                {
                    case "Text":
                    default:
                        {
                            // Text branch: string, then double as "#0.000", then int.
                            Attr = GetStringAttributeDefinition(struwalkerModel, userAttribute);

                            if (stringPropertySuccess && stringProperties.ContainsKey(userAttribute.Key))
                            {
                                struwalkerAssembly.SetAttribute(Attr.Key, stringProperties[userAttribute.Key].ToString());
                                continue;
                            }

                            if (doublePropertySuccess && doubleProperties.ContainsKey(userAttribute.Key))
                            {
                                var result = (double)doubleProperties[userAttribute.Key];
                                struwalkerAssembly.SetAttribute(Attr.Key, result.ToString("#0.000"));
                                continue;
                            }

                            if (intPropertySuccess && intProperties.ContainsKey(userAttribute.Key))
                            {
                                var result = (int)intProperties[userAttribute.Key];
                                struwalkerAssembly.SetAttribute(Attr.Key, result.ToString());
                                continue;
                            }

                            break;
                        }

                    case "Integer":
                        {
                            Attr = GetIntegerAttributeDefinition(struwalkerModel, userAttribute);
                            
                            // An unparsable string leaves the attribute unset and skips the other
                            // sources.
                            if (stringPropertySuccess && stringProperties.ContainsKey(userAttribute.Key))
                            {
                                int result;
                                if (int.TryParse(stringProperties[userAttribute.Key].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out result))
                                {
                                    struwalkerAssembly.SetAttribute(Attr.Key, result);
                                }
                                continue;
                            }

                            if (doublePropertySuccess && doubleProperties.ContainsKey(userAttribute.Key))
                            {
                                var result = (double)doubleProperties[userAttribute.Key];
                                // Truncates toward zero before storing.
                                struwalkerAssembly.SetAttribute(Attr.Key, (int)result);
                                continue;
                            }
                            
                            if (intPropertySuccess && intProperties.ContainsKey(userAttribute.Key))
                            {
                                // 0 sets true and any other value sets false, matching the 0/1
                                // flags written back to Tekla.
                                if (Attr.DataType == typeof(bool))
                                {
                                    struwalkerAssembly.SetAttribute(Attr.Key, (int)intProperties[userAttribute.Key] == 0);
                                    continue;
                                }
                                struwalkerAssembly.SetAttribute(Attr.Key, (int)intProperties[userAttribute.Key]);
                                continue;
                            }
                            break;
                        }
                    case "Decimal":
                        {
                            // Stored as float, checked in the order double, int, string.
                            Attr = GetDoubleAttributeDefinition(struwalkerModel, userAttribute);
                            
                            if (doublePropertySuccess && doubleProperties.ContainsKey(userAttribute.Key))
                            {
                                struwalkerAssembly.SetAttribute(Attr.Key, (float)(double)doubleProperties[userAttribute.Key]);
                                continue;
                            }

                            if (intPropertySuccess && intProperties.ContainsKey(userAttribute.Key))
                            {
                                var result = (int)intProperties[userAttribute.Key];
                                struwalkerAssembly.SetAttribute(Attr.Key, (float)result);
                                continue;
                            }

                            if (stringPropertySuccess && stringProperties.ContainsKey(userAttribute.Key))
                            {
                                float result;
                                // Invariant culture: "3,5" parses as 35, not 3.5.
                                if (float.TryParse(stringProperties[userAttribute.Key].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out result))
                                {
                                    struwalkerAssembly.SetAttribute(Attr.Key, result);
                                }
                                continue;
                            }

                            break;
                        }
                    case "Date":
                        {
                            Attr = GetDateAttributeDefinition(struwalkerModel, userAttribute);

                            // The int source is checked before the double source.
                            if (intPropertySuccess && intProperties.ContainsKey(userAttribute.Key))
                            {
                                var result = (int)intProperties[userAttribute.Key];
                                // Seconds from UnixEpochTime.
                                struwalkerAssembly.SetAttribute(Attr.Key, UnixEpochTime.AddSeconds(result));
                            }
                            else if (doublePropertySuccess && doubleProperties.ContainsKey(userAttribute.Key))
                            {
                                var result = (double)doubleProperties[userAttribute.Key];
                                // Drops the fraction of a second before adding the seconds.
                                struwalkerAssembly.SetAttribute(Attr.Key, UnixEpochTime.AddSeconds((int)result));
                            }

                            break;
                        }
                }
            }
        }

        private AttributeDefinition GetStringUserAttributeDefinition(StruWalkerModel struwalkerModel, KeyValuePair<string, Tuple<string, string>> userAttribute)
        {
            var Attr = struwalkerModel.GetAttributeDefinitionByName(userAttribute.Value.Item1)
                    ?? struwalkerModel.AddUserAttributeDefinition(userAttribute.Value.Item1, typeof(string));

            if (Attr.Key == null)
            {
                Attr.Key = "EUA" + userAttribute.Value;
            }

            return Attr;
        }

        private AttributeDefinition GetDoubleUserAttributeDefinition(StruWalkerModel struwalkerModel, KeyValuePair<string, Tuple<string, string>> userAttribute)
        {
            var Attr = struwalkerModel.GetAttributeDefinitionByName(userAttribute.Value.Item1) 
                ?? struwalkerModel.AddUserAttributeDefinition(userAttribute.Value.Item1, typeof(float));

            if (Attr.Key == null)
            {
                Attr.Key = "EUA" + userAttribute.Value;
            }

            return Attr;
        }

        private AttributeDefinition GetIntegerUserAttributeDefinition(StruWalkerModel struwalkerModel, KeyValuePair<string, Tuple<string, string>> userAttribute)
        {
            var Attr = struwalkerModel.GetAttributeDefinitionByName(userAttribute.Value.Item1);

            if (Attr == null)
            {
                if (BooleanUserAttributeKeys.Contains(userAttribute.Key))
                {
                    Attr = struwalkerModel.AddUserAttributeDefinition(userAttribute.Value.Item1, typeof(bool));
                }
                else if (DateUserAttributeKeys.Contains(userAttribute.Key))
                {
                    Attr = struwalkerModel.AddUserAttributeDefinition(userAttribute.Value.Item1, typeof(DateTime));
                }
                else
                {
                    Attr = struwalkerModel.AddUserAttributeDefinition(userAttribute.Value.Item1, typeof(int));
                }
            }
            if (Attr.Key == null)
            {
                Attr.Key = "EUA" + userAttribute.Value;
            }

            return Attr;
        }

        private AttributeDefinition GetDateUserAttributeDefinition(StruWalkerModel struwalkerModel, KeyValuePair<string, Tuple<string, string>> userAttribute)
        {
            var Attr = struwalkerModel.GetAttributeDefinitionByName(userAttribute.Value.Item1);

            if (Attr == null)
            {
                Attr = struwalkerModel.AddUserAttributeDefinition(userAttribute.Value.Item1, typeof(DateTime));
            }
            if (Attr.Key == null)
            {
                Attr.Key = "EUA" + userAttribute.Value;
            }

            return Attr;
        }

        /// <summary>
        /// Finds the model's definition by display name, or adds a string one when the name is new.
        /// An existing definition's type is not checked, so whichever helper first creates a name
        /// fixes its type for every later key and branch that uses that name.
        /// </summary>
        private AttributeDefinition GetStringAttributeDefinition(StruWalkerModel struwalkerModel, KeyValuePair<string, Tuple<string, string>> userAttribute)
        {
            var Attr = struwalkerModel.GetAttributeDefinitionByName(userAttribute.Value.Item1) 
                ?? struwalkerModel.AddAttributeDefinition(userAttribute.Value.Item1, typeof(string));

            // A definition with no key gets the display name as its key. Because SetAttribute is
            // called with that key, two Tekla keys with one display name write the same attribute.
            if (Attr.Key == null)
            {
                Attr.Key = userAttribute.Value.Item1;
            }

            return Attr;
        }

        /// <summary>
        /// Decimal counterpart: adds a float definition when the name is new, with the same key
        /// rule.
        /// </summary>
        private AttributeDefinition GetDoubleAttributeDefinition(StruWalkerModel struwalkerModel, KeyValuePair<string, Tuple<string, string>> userAttribute)
        {
            var Attr = struwalkerModel.GetAttributeDefinitionByName(userAttribute.Value.Item1) 
                ?? struwalkerModel.AddAttributeDefinition(userAttribute.Value.Item1, typeof(float));

            if (Attr.Key == null)
            {
                Attr.Key = userAttribute.Value.Item1;
            }

            return Attr;
        }

        /// <summary>
        /// Integer counterpart: a new definition is bool for keys in BooleanUserAttributeKeys,
        /// DateTime for keys in DateUserAttributeKeys, and int otherwise.
        /// </summary>
        private AttributeDefinition GetIntegerAttributeDefinition(StruWalkerModel struwalkerModel, KeyValuePair<string, Tuple<string, string>> userAttribute)
        {
            var Attr = struwalkerModel.GetAttributeDefinitionByName(userAttribute.Value.Item1);

            if (Attr == null)
            {
                // Set membership is tested on the Tekla key, not on the display name. An XML entry
                // that reuses a built-in flag's display name under another key still finds that
                // bool definition by name.
                if (BooleanUserAttributeKeys.Contains(userAttribute.Key))
                {
                    Attr = struwalkerModel.AddAttributeDefinition(userAttribute.Value.Item1, typeof(bool));
                }
                else if (DateUserAttributeKeys.Contains(userAttribute.Key))
                {
                        Attr = struwalkerModel.AddAttributeDefinition(userAttribute.Value.Item1, typeof(DateTime)) ; 
                }
                else
                {
                    Attr = struwalkerModel.AddAttributeDefinition(userAttribute.Value.Item1, typeof (int));
                }
            }
            if (Attr.Key == null)
            {
                Attr.Key = userAttribute.Value.Item1;
            }

            return Attr;
        }

        /// <summary>
        /// Date counterpart: adds a DateTime definition when the name is new. An existing
        /// definition of another type is returned unchanged.
        /// </summary>
        private AttributeDefinition GetDateAttributeDefinition(StruWalkerModel struwalkerModel, KeyValuePair<string, Tuple<string, string>> userAttribute)
        {
            var Attr = struwalkerModel.GetAttributeDefinitionByName(userAttribute.Value.Item1);

            if (Attr == null)
            {
                Attr = struwalkerModel.AddAttributeDefinition(userAttribute.Value.Item1, typeof(DateTime));
            }
            if (Attr.Key == null)
            {
                Attr.Key = userAttribute.Value.Item1;
            }

            return Attr;
        }

        /// <summary>
        /// Copies StruWalker attribute values back to a part's Tekla user properties for every key
        /// in the user attribute table. A key is skipped when there is no definition or when
        /// GetAttribute returns no value, and the Tekla property then keeps its old value.
        /// </summary>
        public void ExtractUserAttributes(Tekla.Structures.Model.Part teklaPart, Entity struwalkerEntity, StruWalkerModel struwalkerModel)
        {
            var attributeKey = string.Empty;
            AttributeDefinition attributeDefinition = null;
            
            foreach (KeyValuePair<string, Tuple<string, string>> userAttribute in mUserAttributeDefinitions)
            {
                // The definition is looked up by "EUA" plus the display name. For example, the key
                // SM_DATE_CUT looks up "EUADate Cut".
                attributeKey = "EUA" + userAttribute.Value.Item1;
                attributeDefinition = struwalkerModel.GetAttributeDefinition(attributeKey);

                if (attributeDefinition != null)
                {
                    object result = null;

                    if (struwalkerEntity.GetAttribute(attributeDefinition, ref result))
                    {
                        // The branch follows the definition's type, not the type word in the
                        // table. A type matching none of the branches writes nothing.
                        if (attributeDefinition.DataType == typeof (string))
                        {
                            teklaPart.SetUserProperty(userAttribute.Key, result.ToString());
                        }
                        else if (attributeDefinition.DataType == typeof (double))
                        {
                            teklaPart.SetUserProperty(userAttribute.Key, (double) result);
                        }
                        else if (attributeDefinition.DataType == typeof (float))
                        {
                            // Float values are widened to double, because user properties are
                            // written only as string, double or int.
                            teklaPart.SetUserProperty(userAttribute.Key, (double)(float) result);
                        }
                        else if (attributeDefinition.DataType == typeof (int))
                        {
                            teklaPart.SetUserProperty(userAttribute.Key, (int) result);
                        }
                        else if (attributeDefinition.DataType == typeof (bool))
                        {
                            // Written as 0 for true and 1 for false, as the rest of the code reads flags.
                            teklaPart.SetUserProperty(userAttribute.Key, (bool) result ? 0 : 1);
                        }
                        else if (attributeDefinition.DataType == typeof (DateTime))
                        {
                            // Dates go back as whole seconds from UnixEpochTime, with fractions
                            // truncated. For example, 2000-01-01 00:00:30.9 is written as
                            // 946684830. An int can only hold dates from late 1901 to early 2038.
                            var timeSpan = ((DateTime) result).Subtract(UnixEpochTime);
                            teklaPart.SetUserProperty(userAttribute.Key, (int)timeSpan.TotalSeconds);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Assembly counterpart of the part overload, with the same type branches. It reads the
        /// value by the definition's Key, where the part overload passes the definition itself.
        /// </summary>
        public void ExtractUserAttributes(Tekla.Structures.Model.Assembly teklaAssembly, AC.Applications.StruWalker.Controls.Assembly struwalkerAssembly, StruWalkerModel struwalkerModel)
        {
            var attributeKey = string.Empty;
            AttributeDefinition attributeDefinition = null;
            
            foreach (KeyValuePair<string, Tuple<string, string>> userAttribute in mUserAttributeDefinitions)
            {
                attributeKey = "EUA" + userAttribute.Value.Item1;
                attributeDefinition = struwalkerModel.GetAttributeDefinition(attributeKey);

                if (attributeDefinition != null)
                {
                    object result = null;

                    // As in the part overload, a value is written only when GetAttribute reports
                    // one.
                    if (struwalkerAssembly.GetAttribute(attributeDefinition.Key, ref result))
                    {
                        if (attributeDefinition.DataType == typeof (string))
                        {
                            teklaAssembly.SetUserProperty(userAttribute.Key, result.ToString());
                        }
                        else if (attributeDefinition.DataType == typeof (double))
                        {
                            teklaAssembly.SetUserProperty(userAttribute.Key, (double) result);
                        }
                        else if (attributeDefinition.DataType == typeof (float))
                        {
                            teklaAssembly.SetUserProperty(userAttribute.Key, (double)(float) result);
                        }
                        else if (attributeDefinition.DataType == typeof (int))
                        {
                            teklaAssembly.SetUserProperty(userAttribute.Key, (int) result);
                        }
                        else if (attributeDefinition.DataType == typeof (bool))
                        {
                            // Written as 0 for true and 1 for false, as the rest of the code reads flags.
                            teklaAssembly.SetUserProperty(userAttribute.Key, (bool) result ? 0 : 1);
                        }
                        else if (attributeDefinition.DataType == typeof (DateTime))
                        {
                            var timeSpan = ((DateTime) result).Subtract(UnixEpochTime);
                            // Whole seconds from UnixEpochTime, with fractions truncated.
                            teklaAssembly.SetUserProperty(userAttribute.Key, (int) timeSpan.TotalSeconds);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes one status row onto a part's user properties through
        /// BrivorixStatusPartAttributeMap. The conversion follows each column's DataType: bool
        /// becomes 0 for true and 1 for false, double and int pass through, DateTime becomes
        /// seconds from UnixEpochTime, and any other type is written with ToString. DBNull values
        /// are skipped, so the existing property stays untouched.
        /// </summary>
        public static void SetBrivorixRoleAttributes(Tekla.Structures.Model.Part teklaPart, DataRow statusRow)
        {
            foreach (KeyValuePair<string, string> pair in BrivorixStatusPartAttributeMap)
            {
                // The indexer throws for a missing column before this DBNull check is reached.
                if (statusRow[pair.Key] != DBNull.Value)
                {
                    if (statusRow.Table.Columns[pair.Key].DataType == typeof(bool))
                    {
                        // A true column becomes 0, which is the value the Apply methods read back
                        // as true.
                        teklaPart.SetUserProperty(pair.Value, (bool)statusRow[pair.Key] ? 0 : 1);
                    }
                    else if (statusRow.Table.Columns[pair.Key].DataType == typeof(double))
                    {
                        // The DataType check above ensures the boxed value is a double, so the
                        // unboxing cast holds.
                        teklaPart.SetUserProperty(pair.Value, (double) statusRow[pair.Key]);
                    }
                    else if (statusRow.Table.Columns[pair.Key].DataType == typeof(int))
                    {
                        teklaPart.SetUserProperty(pair.Value, (int) statusRow[pair.Key]);
                    }
                    else if (statusRow.Table.Columns[pair.Key].DataType == typeof(DateTime))
                    {
                        // TotalSeconds is a double and goes to the double overload, so fractions
                        // of a second are kept here, while ExtractUserAttributes writes an int.
                        // For example, 2000-01-01 00:00:00.5 is written as 946684800.5, and
                        // ApplyUserAttributes later truncates it to whole seconds.
                        teklaPart.SetUserProperty(pair.Value, ( (DateTime) statusRow[pair.Key]).Subtract(UnixEpochTime).TotalSeconds);
                    }
                    else
                    {
                        // Strings, and any type not listed above such as decimal or long, are
                        // written as text. For numbers, ToString follows the current culture.
                        teklaPart.SetUserProperty(pair.Value, statusRow[pair.Key].ToString());
                    }
                }
            }
        }


        /// <summary>
        /// Assembly version of SetBrivorixRoleAttributes, driven by the assembly column map.
        /// </summary>
        public static void SetBrivorixRoleAttributes(Tekla.Structures.Model.Assembly teklaAssembly, DataRow statusRow)
        {
            // Applies the same conversions as the part overload, driven by
            // BrivorixStatusAssemblyAttributeMap. Only the columns in that map need to exist in
            // the row.
            foreach (KeyValuePair<string, string> pair in BrivorixStatusAssemblyAttributeMap)
            {
                if (statusRow[pair.Key] != DBNull.Value)
                {
                    if (statusRow.Table.Columns[pair.Key].DataType == typeof(bool))
                    {
                        teklaAssembly.SetUserProperty(pair.Value, (bool) statusRow[pair.Key] ? 0 : 1);
                    }
                    else if (statusRow.Table.Columns[pair.Key].DataType == typeof(double) )
                    {
                        teklaAssembly.SetUserProperty(pair.Value, (double) statusRow[pair.Key]);
                    }
                    else if (statusRow.Table.Columns[pair.Key].DataType == typeof(int))
                    {
                        teklaAssembly.SetUserProperty(pair.Value, (int) statusRow[pair.Key]);
                    }
                    else if (statusRow.Table.Columns[pair.Key].DataType == typeof(DateTime))
                    {
                        // Seconds go as a double here too, so fractions are kept.
                        teklaAssembly.SetUserProperty(pair.Value, ((DateTime)statusRow[pair.Key]).Subtract(UnixEpochTime).TotalSeconds);
                    }
                    else
                    {
                        teklaAssembly.SetUserProperty(pair.Value, statusRow[pair.Key].ToString());
                    }
                }
            }
        }
    }

}
