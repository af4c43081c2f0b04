/*
 * Holds the property names used to read Tekla report and user properties, and groups them into
 * lists by object kind and by the value type each is read as. The kinds are assemblies, parts,
 * rebars, bolts, bolt sets, nuts, second nuts, washers, second and third washers, and welds, each
 * with string, double or integer lists where it has keys of that type. The lists hold the same
 * strings as the single key fields, so editing a key's text changes it in every list built from
 * it.
 */
using System.Collections;

namespace BIMReview
{
    /// <summary>
    /// Static readonly fields are initialized in textual order, so each list must stay below the
    /// keys it names; a list moved above one of its keys would capture null for that key.
    /// </summary>
    public static class TeklaAttributes
    {
        /// <summary>
        /// ASSEMBLY_POS appears in the assembly, part, bolt, nut and washer lists; PART_POS appears
        /// only in the part and bolt lists.
        /// </summary>
        public static readonly string AssemblyPositionReportKey = "ASSEMBLY_POS";
        public static readonly string PartPositionReportKey = "PART_POS";
        public static readonly string RebarPositionReportKey = "REBAR_POS";
        /// <summary>
        /// The two preliminary mark keys belong to no list below, so code that reads them has to
        /// name these fields directly.
        /// </summary>
        public static readonly string PrelimAssemblyMarkUserPropertyKey =  "PRELIM_ASSEM_MARK";
        public static readonly string PrelimMarkUserPropertyKey = "PRELIM_MARK";
        /// <summary>
        /// Dotted keys such as ASSEMBLY.ASSEMBLY_NAME are passed as one string; only the part
        /// string list includes this key.
        /// </summary>
        public static readonly string AssemblyNamePropertyKey = "ASSEMBLY.ASSEMBLY_NAME";
        public static readonly string AssemblyGridLocationPropertyKey = "ASSEMBLY_POSITION_CODE";
        /// <summary>
        /// NAME and FINISH are read only for bolts, PROFILE only for parts, and IS_POLYBEAM is read
        /// as an integer for parts.
        /// </summary>
        public static readonly string NamePropertyKey = "NAME";
        public static readonly string FinishPropertyKey = "FINISH";
        public static readonly string ProfilePropertyKey = "PROFILE";
        public static readonly string IsPolyBeamPropertyKey = "IS_POLYBEAM";

        /// <summary>
        /// Measurement keys go into double lists. Assemblies and parts share the first thirteen in
        /// the same order, and parts add camber, the two densities and plate thickness.
        /// </summary>
        public static readonly string LengthReportKey = "LENGTH";
        public static readonly string GrossLengthReportKey = "LENGTH_GROSS";
        public static readonly string WidthReportKey = "WIDTH";
        public static readonly string HeightReportKey = "HEIGHT";
        public static readonly string AreaReportKey = "AREA";
        public static readonly string RadiusReportKey = "RADIUS";
        public static readonly string VolumeReportKey = "VOLUME";
        public static readonly string WeightReportKey = "WEIGHT";
        public static readonly string NetWeightReportKey = "WEIGHT_NET";
        public static readonly string GrossWeightReportKey = "WEIGHT_GROSS";
        /// <summary>
        /// The text of this key is lower case, unlike the others, and is passed as it stands.
        /// </summary>
        public static readonly string CamberReportKey = "cambering";
        public static readonly string ProfileDensity = "MATERIAL.PROFILE_DENSITY";
        public static readonly string PlateDensity = "MATERIAL.PLATE_DENSITY";
        /// <summary>
        /// PROFILE.PLATE_THICKNESS is in both the part double list and the part integer list, so it
        /// is read once as each type.
        /// </summary>
        public static readonly string PlateThickness = "PROFILE.PLATE_THICKNESS";
        public static readonly string ProfileType = "PROFILE_TYPE";
        public static readonly string CogXReportKey = "COG_X";
        public static readonly string CogYReportKey = "COG_Y";
        public static readonly string CogZReportKey = "COG_Z";
        /// <summary>
        /// LOT_NUMBER is read as an integer and LOT_NAME as a string, for assemblies, parts and
        /// bolts alike.
        /// </summary>
        public static readonly string LotNumberReportKey = "LOT_NUMBER";
        public static readonly string LotNameReportKey = "LOT_NAME";
        public static readonly string LockedReportKey = "OBJECT_LOCKED"; //Lock Reporting

        /// <summary>
        /// For both assemblies and parts, drawing dates and the revision number go into the integer
        /// lists, while drawing name, revision mark and last-revision text go into the string
        /// lists.
        /// </summary>
        public static readonly string DrawingNameReportKey = "DRAWING.NAME";
        public static readonly string DrawingCreateDateReportKey = "DRAWING.DATE_CREATE";
        public static readonly string DrawingModifyDateReportKey = "DRAWING.DATE_MODIFY";
        public static readonly string DrawingIssueDateReportKey = "DRAWING.DATE_ISSUE";
        /// <summary>
        /// DR_APPROVAL_DATE, DRAWING.REVISION.DATE_LAST and DRAWING.REVISION.LAST are in no list
        /// below.
        /// </summary>
        public static readonly string DrawingApprovalDateReportKey = "DR_APPROVAL_DATE";
        public static readonly string DrawingRevisionDateReportKey = "DRAWING.REVISION.DATE_CREATE";
        public static readonly string DrawingRevisionReportKey = "DRAWING.REVISION.MARK";
        public static readonly string DrawingRevisionNumberReportKey = "DRAWING.REVISION.NUMBER";
        public static readonly string DrawingLastRevisionDateReportKey = "DRAWING.REVISION.DATE_LAST";
        public static readonly string DrawingLastRevisionReportKey = "DRAWING.REVISION.LAST";
        public static readonly string DrawingLastRevisionTextReportKey = "DRAWING.REVISION.LAST_TEXT1";

        /// <summary>
        /// BOLT_STANDARD and TYPE1 are included in the bolt set list and in every nut and washer
        /// string list, next to that item's own keys.
        /// </summary>
        public static readonly string BoltStandardReportKey = "BOLT_STANDARD";
        public static readonly string BoltTypeOneReportKey = "TYPE1";

        /// <summary>
        /// The two nut string lists differ only in their type and name keys (NUT.TYPE and NUT.NAME
        /// against NUT.TYPE2 and NUT.NAME2). Both share NUT.GUID, and only the first nut has double
        /// and integer lists.
        /// </summary>
        public static readonly string NutWeightReportKey = "NUT.WEIGHT";
        public static readonly string NutTypeReportKey = "NUT.TYPE";
        public static readonly string NutTwoTypeReportKey = "NUT.TYPE2";
        public static readonly string NutCountReportKey = "NUT.NUMBER";
        public static readonly string NutNameReportKey = "NUT.NAME";
        public static readonly string NutTwoNameReportKey = "NUT.NAME2";
        public static readonly string NutInnerDiameterReportKey = "NUT.INNER_DIAMETER";
        public static readonly string NutGUIDReportKey = "NUT.GUID";
        public static readonly string NutDiameterReportKey = "NUT.DIAMETER";

        /// <summary>
        /// The three washer string lists share the standard, position, GUID, material and TYPE1
        /// keys and differ only in their type and name keys. Only the first washer has double and
        /// integer lists.
        /// </summary>
        public static readonly string WasherDiameterReportKey = "WASHER.DIAMETER";
        public static readonly string WasherGUIDReportKey = "WASHER.GUID";
        public static readonly string WasherInnerDiameterReportKey = "WASHER.INNER_DIAMETER";
        public static readonly string WasherMaterialReportKey = "WASHER.MATERIAL";
        public static readonly string WasherNameReportKey = "WASHER.NAME";
        public static readonly string WasherTwoNameReportKey = "WASHER.NAME2";
        public static readonly string WasherThreeNameReportKey = "WASHER.NAME3";
        public static readonly string WasherCountReportKey = "WASHER.NUMBER";
        public static readonly string WasherTypeReportKey = "WASHER.TYPE";
        public static readonly string WasherTwoTypeReportKey = "WASHER.TYPE2";
        public static readonly string WasherThreeTypeReportKey = "WASHER.TYPE3";
        public static readonly string WasherWeightReportKey = "WASHER.WEIGHT";

        /// <summary>
        /// Only the bolt double list uses this key.
        /// </summary>
        public static readonly string BoltMaterialLengthReportKey = "BOLT_MATERIAL_LENGTH";

        /// <summary>
        /// Weld keys lack the ReportKey suffix but feed the weld double and string lists in the
        /// same way as the other keys.
        /// </summary>
        public static readonly string WeldLength1 = "WELD_LENGTH1";
        public static readonly string WeldLength2 = "WELD_LENGTH2";
        public static readonly string WeldFatherCode = "WELD_FATHER_CODE";
        public static readonly string WeldFatherNumber = "WELD_FATHER_NUMBER";
        public static readonly string WeldStandard = "WELD_STANDARD";
        public static readonly string WeldErrorList = "WELD_ERRORLIST";
        /// <summary>
        /// These fields are readonly, but ArrayList contents can still be changed at run time, and
        /// such a change is seen by every user of the shared list.
        /// </summary>
        public static readonly ArrayList WeldDoubleReportProperties = new ArrayList { WeldLength1, WeldLength2 };
        public static readonly ArrayList WeldStringReportProperties = new ArrayList { WeldFatherCode, WeldFatherNumber, WeldStandard, WeldErrorList };

        public static readonly ArrayList AssemblyStringReportProperties = new ArrayList { AssemblyPositionReportKey, LotNameReportKey, DrawingNameReportKey, DrawingLastRevisionTextReportKey, AssemblyGridLocationPropertyKey, DrawingRevisionReportKey };
        public static readonly ArrayList AssemblyDoubleReportProperties = new ArrayList { LengthReportKey, GrossLengthReportKey, WidthReportKey, HeightReportKey, RadiusReportKey, AreaReportKey, VolumeReportKey, WeightReportKey, NetWeightReportKey, GrossWeightReportKey, CogXReportKey, CogYReportKey, CogZReportKey };
        public static readonly ArrayList AssemblyIntegerReportProperties = new ArrayList { LotNumberReportKey, DrawingCreateDateReportKey, DrawingModifyDateReportKey, DrawingIssueDateReportKey, DrawingRevisionDateReportKey, DrawingRevisionNumberReportKey };

        public static readonly ArrayList PartStringReportProperties = new ArrayList { AssemblyPositionReportKey, PartPositionReportKey, AssemblyNamePropertyKey, ProfilePropertyKey, LotNameReportKey, DrawingNameReportKey, DrawingLastRevisionTextReportKey, ProfileType, DrawingRevisionReportKey };
        public static readonly ArrayList PartDoubleReportProperties = new ArrayList { LengthReportKey, GrossLengthReportKey, WidthReportKey, HeightReportKey, RadiusReportKey, AreaReportKey, VolumeReportKey, WeightReportKey, NetWeightReportKey, GrossWeightReportKey, CogXReportKey, CogYReportKey, CogZReportKey, CamberReportKey, ProfileDensity, PlateDensity, PlateThickness };
        public static readonly ArrayList PartIntegerReportProperties = new ArrayList { LotNumberReportKey, IsPolyBeamPropertyKey, LockedReportKey, DrawingCreateDateReportKey, DrawingModifyDateReportKey, DrawingIssueDateReportKey, DrawingRevisionDateReportKey, DrawingRevisionNumberReportKey, PlateThickness };

        /// <summary>
        /// Rebars get only a string list, which holds REBAR_POS.
        /// </summary>
        public static readonly ArrayList RebarStringReportProperties = new ArrayList() { RebarPositionReportKey };

        public static readonly ArrayList BoltStringReportProperties = new ArrayList { AssemblyPositionReportKey, PartPositionReportKey, LotNameReportKey, NamePropertyKey, FinishPropertyKey };
        public static readonly ArrayList BoltDoubleReportProperties = new ArrayList() { WeightReportKey, LengthReportKey, GrossLengthReportKey, BoltMaterialLengthReportKey };
        public static readonly ArrayList BoltIntegerReportProperties = new ArrayList { LotNumberReportKey };

        /// <summary>
        /// The bolt set list has only string keys and gathers the type keys of every washer and nut
        /// slot.
        /// </summary>
        public static readonly ArrayList BoltSetStringReportProperties = new ArrayList { BoltStandardReportKey, WasherTypeReportKey, WasherTwoTypeReportKey, WasherThreeTypeReportKey, NutTypeReportKey, NutTwoTypeReportKey, BoltTypeOneReportKey };

        public static readonly ArrayList NutStringReportProperties = new ArrayList { BoltStandardReportKey, AssemblyPositionReportKey, NutTypeReportKey, NutNameReportKey, NutGUIDReportKey, BoltTypeOneReportKey };
        public static readonly ArrayList NutDoubleReportProperties = new ArrayList() { NutWeightReportKey, NutInnerDiameterReportKey, NutDiameterReportKey };
        public static readonly ArrayList NutIntegerReportProperties = new ArrayList { NutCountReportKey };

        public static readonly ArrayList NutTwoStringReportProperties = new ArrayList { BoltStandardReportKey, AssemblyPositionReportKey, NutTwoTypeReportKey, NutTwoNameReportKey, NutGUIDReportKey, BoltTypeOneReportKey };

        public static readonly ArrayList WasherStringReportProperties = new ArrayList { BoltStandardReportKey, AssemblyPositionReportKey, WasherTypeReportKey, WasherNameReportKey, WasherGUIDReportKey, WasherMaterialReportKey, BoltTypeOneReportKey };
        public static readonly ArrayList WasherDoubleReportProperties = new ArrayList() { WasherWeightReportKey, WasherInnerDiameterReportKey, WasherDiameterReportKey };
        public static readonly ArrayList WasherIntegerReportProperties = new ArrayList { WasherCountReportKey };
        public static readonly ArrayList WasherTwoStringReportProperties = new ArrayList { BoltStandardReportKey, AssemblyPositionReportKey, WasherTwoTypeReportKey, WasherTwoNameReportKey, WasherGUIDReportKey, WasherMaterialReportKey, BoltTypeOneReportKey };
        public static readonly ArrayList WasherThreeStringReportProperties = new ArrayList { BoltStandardReportKey, AssemblyPositionReportKey, WasherThreeTypeReportKey, WasherThreeNameReportKey, WasherGUIDReportKey, WasherMaterialReportKey, BoltTypeOneReportKey };
    }
}
