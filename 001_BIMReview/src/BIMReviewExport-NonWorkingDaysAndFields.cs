/*
 * Reads the model folder's nonworkingdays.nwd calendar into a table of time ranges grouped by
 * weekday, supplies a remainder-based greatest-common-divisor helper, and holds the constants,
 * lookup tables and static caches shared by the other parts of the partial BIMReviewExport class.
 * The calendar reader works on its own. It first parses VEVENT blocks into tuples, then groups
 * only the day-of-week events by the weekday name of their start time. Every cache field here is
 * static, so its contents belong to the type rather than to one export. They persist between
 * BIMReviewExport instances in the same process unless other code clears them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using AC.Applications.StruWalker.Controls;
using AC.Shared.Utility;

namespace BIMReview
{
    internal sealed partial class BIMReviewExport
    {
        /// <summary>
        /// Returns null when the file is absent. Otherwise it returns a dictionary keyed by
        /// DayOfWeek names such as "Monday", and each value holds the working-day flag of the first
        /// event seen for that weekday plus a flat list of start/end times in pairs. Reading takes
        /// two passes: lines are first parsed into tuples, then grouped. An event's position in the
        /// file therefore decides only list order and which flag is kept.
        /// </summary>
        private Dictionary<string, Pair<bool, List<DateTime>>> ReadNonWorkingDaysFile(Tekla.Structures.Model.Model teklaModel)
        {
            // Tuple items are, in order, summary, start, end, working-day flag and
            // day-of-week-schedule flag; the grouping below reads them as Item1 to Item5.
            var nonWorkingDays = new List<Tuple<string, DateTime, DateTime, bool, bool>>();

            // The file name is fixed and is looked up in the model's own folder, so each model is
            // read with its own calendar.
            var filePath = Path.Combine(teklaModel.GetInfo().ModelPath, "nonworkingdays.nwd");
            if (File.Exists(filePath))
            {
                string line;
                // The using block disposes the reader even when a parse below throws; such an
                // exception is not caught here and leaves the method.
                using (TextReader tr = new StreamReader(filePath))
                {
                    while ((line = tr.ReadLine()) != null)
                    {
                        // Lines must match exactly, with no leading or trailing spaces; lines
                        // outside a BEGIN/END pair are ignored.
                        if (line == "BEGIN:VEVENT")
                        {
                            // Fields default to DateTime.MinValue, null and false, so an event
                            // lacking a DTSTART, DTEND or flag line is still stored with these
                            // values.
                            DateTime start = new DateTime();
                            DateTime end = new DateTime();
                            string summary = null;
                            bool isWorkingDay = false;
                            bool isDayOfWeekSchedule = false;

                            // This inner loop shares the reader with the outer one; if the file
                            // ends before END:VEVENT, the half-read event is dropped and the outer
                            // loop also stops.
                            while ((line = tr.ReadLine()) != null)
                            {
                                if (line == "END:VEVENT")
                                {
                                    // An event is committed only here, and the break hands control
                                    // back to the outer loop to look for the next BEGIN:VEVENT.
                                    nonWorkingDays.Add(new Tuple<string, DateTime, DateTime, bool, bool>(summary, start, end, isWorkingDay, isDayOfWeekSchedule));
                                    break;
                                }
                                else if (line.StartsWith("DTSTART:"))
                                {
                                    // The value after the first colon is split at 'T' into a date
                                    // part and a time part, each read by fixed position:
                                    // characters 0-3 year, 4-5 month, 6-7 day, then 0-1 hour, 2-3
                                    // minute, 4-5 second. A time part of 083000 gives 8:30:00, and
                                    // anything after the sixth time character, such as a trailing
                                    // Z, is ignored. A value with no time part makes startParts[1]
                                    // throw, and an out-of-range field makes the DateTime
                                    // constructor throw.
                                    var startParts = line.Split(':')[1].Split(new char[] { 'T' }, StringSplitOptions.RemoveEmptyEntries);
                                    int startYear = Convert.ToInt32(startParts[0].Substring(0, 4));
                                    int startMonth = Convert.ToInt32(startParts[0].Substring(4, 2));
                                    int startDay = Convert.ToInt32(startParts[0].Substring(6, 2));
                                    int startHour = Convert.ToInt32(startParts[1].Substring(0, 2));
                                    int startMinute = Convert.ToInt32(startParts[1].Substring(2, 2));
                                    int startSecond = Convert.ToInt32(startParts[1].Substring(4, 2));
                                    start = new DateTime(startYear, startMonth, startDay, startHour, startMinute, startSecond);
                                }
                                else if (line.StartsWith("DTEND:"))
                                {
                                    // Parsed exactly like DTSTART, with the same fixed positions
                                    // and the same exceptions on a short or out-of-range value.
                                    var endParts = line.Split(':')[1].Split(new char[] { 'T' }, StringSplitOptions.RemoveEmptyEntries);
                                    int endYear = Convert.ToInt32(endParts[0].Substring(0, 4));
                                    int endMonth = Convert.ToInt32(endParts[0].Substring(4, 2));
                                    int endDay = Convert.ToInt32(endParts[0].Substring(6, 2));
                                    int endHour = Convert.ToInt32(endParts[1].Substring(0, 2));
                                    int endMinute = Convert.ToInt32(endParts[1].Substring(2, 2));
                                    int endSecond = Convert.ToInt32(endParts[1].Substring(4, 2));
                                    end = new DateTime(endYear, endMonth, endDay, endHour, endMinute, endSecond);
                                }
                                else if (line.StartsWith("SUMMARY:"))
                                {
                                    // Only the text between the first and second colon is kept, so
                                    // a summary that itself contains a colon is cut short.
                                    summary = line.Split(':')[1];
                                }
                                else if (line.StartsWith("ISWORKINGDAY="))
                                {
                                    // Compared case-sensitively with "True", so any other value,
                                    // including "true", leaves the flag false; the day-of-week
                                    // flag below follows the same rule.
                                    isWorkingDay = line.Split('=')[1] == "True";
                                }
                                else if (line.StartsWith("ISDAYOFWEEKSCHEDULE="))
                                {
                                    isDayOfWeekSchedule = line.Split('=')[1] == "True";
                                }
                            }
                        }
                    }
                }
                // Built only after the whole file has been read, so grouping sees every parsed
                // event regardless of where it appears.
                var nonWorkingDaysDictionary = new Dictionary<string, Pair<bool, List<DateTime>>>();

                // Events without the day-of-week flag are parsed but never reach the result.
                var dayOfWeekSchedule = nonWorkingDays.Where(day => day.Item5);
                foreach (var nonWorkingDay in dayOfWeekSchedule)
                {
                    // The key is the enum name of the start time's weekday, not the end time's, so
                    // an event ending on a later weekday is still filed under its start day.
                    if (nonWorkingDaysDictionary.ContainsKey(nonWorkingDay.Item2.DayOfWeek.ToString()))
                    {
                        // Appending keeps the list as consecutive start/end pairs. The flag stored
                        // with the first event for this weekday is kept, and this event's flag is
                        // not used. Two Monday events, for example, give a list of start1, end1,
                        // start2, end2.
                        nonWorkingDaysDictionary[nonWorkingDay.Item2.DayOfWeek.ToString()].Second.AddRange(new[] { nonWorkingDay.Item2, nonWorkingDay.Item3 });
                    }
                    else if (!nonWorkingDaysDictionary.ContainsKey(nonWorkingDay.Item3.DayOfWeek.ToString()))
                    {
                        var times = new List<DateTime> { nonWorkingDay.Item2, nonWorkingDay.Item3 };
                        var nonWorkingTime = new Pair<bool, List<DateTime>>(nonWorkingDay.Item4, times);
                        nonWorkingDaysDictionary.Add(nonWorkingDay.Item2.DayOfWeek.ToString(), nonWorkingTime);
                    }
                    else
                    {
                        var times = new List<DateTime> { nonWorkingDay.Item2, nonWorkingDay.Item3 };
                        var nonWorkingTime = new Pair<bool, List<DateTime>>(nonWorkingDay.Item4, times);
                        nonWorkingDaysDictionary.Add(nonWorkingDay.Item2.DayOfWeek.ToString(), nonWorkingTime);
                    }
                }

                // Can be empty when the file exists but holds no day-of-week events, which callers
                // can tell apart from the null returned for a missing file.
                return nonWorkingDaysDictionary;
            }

            return null;
        }

        /// <summary>
        /// Repeated remainder: the larger value is replaced by its remainder modulo the smaller
        /// until one of them reaches zero, and the other is the result. For 12 and 18, 18 % 12
        /// gives 6, then 12 % 6 gives 0, so 6 is returned.
        /// </summary>
        private int GetGCD(int numberOne, int numberTwo)
        {
            while (numberOne != 0 && numberTwo != 0)
            {
                if (numberOne > numberTwo) numberOne %= numberTwo;
                else numberTwo %= numberOne;
            }

            // Also handles a zero input from the start: GetGCD(0, 5) returns 5, and GetGCD(0, 0)
            // returns 0.
            if (numberOne == 0) return numberTwo;

            return numberOne;
        }

        /// <summary>
        /// Static and not readonly, so a reassignment anywhere in the class changes the value seen
        /// by every instance; the same holds for HoursInWorkingDay.
        /// </summary>
        private static int DefaultFileVersion = 8;
        private static double HoursInWorkingDay = 8.0;

        private static readonly char[] SubstituteChars = { '~', '-', '_' };
        /// <summary>
        /// Mutable static settings keep their last assigned value for the life of the process
        /// unless reassigned.
        /// </summary>
        private static bool AttachDrawingsChecked = false;
        private static string DrawingOutputFolder = string.Empty;
        /// <summary>
        /// The static collections from here down are shared caches. Entries added during one export
        /// stay visible to a later export in the same process unless cleared.
        /// </summary>
        private static List<int> ProcessedAssemblyIDs = new List<int>();
        private static Dictionary<string, List<Entity>> PositionEntityMap = new Dictionary<string, List<Entity>>();
        private static Dictionary<string, List<AC.Applications.StruWalker.Controls.Assembly>> PositionAssemblyMap = new Dictionary<string, List<AC.Applications.StruWalker.Controls.Assembly>>();
        /// <summary>
        /// Keys are tuples of three doubles compared by exact value equality, so dimensions that
        /// differ only by rounding produce separate entries.
        /// </summary>
        private static Dictionary<Tuple<double, double, double>, string> mPlateDimensionProfileMap = new Dictionary<Tuple<double, double, double>, string>();
        private static List<Tekla.Structures.Model.TaskDependency> TeklaTaskDependencies = new List<Tekla.Structures.Model.TaskDependency>();
        private static Dictionary<int, List<Tekla.Structures.Model.Task>> TeklaScenarioTaskMap = new Dictionary<int, List<Tekla.Structures.Model.Task>>();
        private static Dictionary<string, Tuple<string, string, string>> BoltSets = new Dictionary<string, Tuple<string, string, string>>();
        private static Dictionary<string, string> NutMaterialMap = new Dictionary<string, string>();
        private static Dictionary<string, string> WasherMaterialMap = new Dictionary<string, string>();
        /// <summary>
        /// Equals the number of entries in ClassColours, which covers classes 0 to 13.
        /// </summary>
        private static readonly int NumberOfClasses = 14;
        private static readonly System.Drawing.Color ClassZeroColour = System.Drawing.Color.FromArgb(255, 0, 0);
        private static readonly string OutOfDateMarkSuffix = "(?)";
        private static readonly string msLogSeperator = "***********************************************************************************************************************************************";
        private static readonly string msWarningMessageSeperator = "-----------------------------------------------------------------------------------------------------------------------------------------------";
        /// <summary>
        /// Class 0 is listed last but is looked up like any other key. A class outside 0-13 has no
        /// entry, so an indexer lookup for it throws KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<int, System.Drawing.Color> ClassColours = new Dictionary<int, System.Drawing.Color>
        {
            {1, System.Drawing.Color.FromArgb(128, 128, 128)},
            {2, System.Drawing.Color.FromArgb(255, 0, 0)},
            {3, System.Drawing.Color.FromArgb(0, 255, 33)},
            {4, System.Drawing.Color.FromArgb(0, 38, 255)},
            {5, System.Drawing.Color.FromArgb(0, 255, 255)},
            {6, System.Drawing.Color.FromArgb(255, 255, 0)},
            {7, System.Drawing.Color.FromArgb(255, 0, 110)},
            {8, System.Drawing.Color.FromArgb(64, 64, 64)},
            {9, System.Drawing.Color.FromArgb(165, 0, 0)},
            {10, System.Drawing.Color.FromArgb(0, 127, 14)},
            {11, System.Drawing.Color.FromArgb(0, 127, 127)},
            {12, System.Drawing.Color.FromArgb(178, 0, 255)},
            {13, System.Drawing.Color.FromArgb(255, 106, 0)},
            {0, System.Drawing.Color.FromArgb(0, 19, 127)}
        };
        /// <summary>
        /// Covers five assembly type values; the indexer throws for any value not listed here.
        /// </summary>
        private static readonly Dictionary<Tekla.Structures.Model.Assembly.AssemblyTypeEnum, string> AssemblyTypeStrings = new Dictionary<Tekla.Structures.Model.Assembly.AssemblyTypeEnum, string>
        {
            { Tekla.Structures.Model.Assembly.AssemblyTypeEnum.IN_SITU_ASSEMBLY, "In Place Assembly" },
            { Tekla.Structures.Model.Assembly.AssemblyTypeEnum.PRECAST_ASSEMBLY, "Precast Assembly" },
            { Tekla.Structures.Model.Assembly.AssemblyTypeEnum.STEEL_ASSEMBLY, "Steel Assembly" },
            { Tekla.Structures.Model.Assembly.AssemblyTypeEnum.TIMBER_ASSEMBLY, "Timber Assembly" },
            { Tekla.Structures.Model.Assembly.AssemblyTypeEnum.UNKNOWN_ASSEMBLY, "Unknown Assembly" }
        };
        /// <summary>
        /// Only the two cast unit types are mapped.
        /// </summary>
        private static readonly Dictionary<Tekla.Structures.Model.Part.CastUnitTypeEnum, string> CastUnitStrings = new Dictionary<Tekla.Structures.Model.Part.CastUnitTypeEnum, string>
        {
            { Tekla.Structures.Model.Part.CastUnitTypeEnum.CAST_IN_PLACE, "Cast in place" },
            { Tekla.Structures.Model.Part.CastUnitTypeEnum.PRECAST, "Precast" }
        };
        /// <summary>
        /// Keys are zero-based while the labels start at 1, so key 0 yields EXC1 and key 3 yields
        /// EXC4.
        /// </summary>
        private static readonly Dictionary<int, string> ExecutionClassStrings = new Dictionary<int, string>
        {
            {0, "EXC1"},
            {1, "EXC2"},
            {2, "EXC3"},
            {3, "EXC4"},
        };
        /// <summary>
        /// The first entry is an empty string, so pdf, dwg and dxf sit at indices 1 to 3.
        /// </summary>
        private static readonly List<string> DrawingExtensions = new List<string>() { "", "pdf", "dwg", "dxf" };

        /// <summary>
        /// Attribute key texts. Most are private, but the keys from Flange Width 1 through Width 2
        /// are public, so code outside the class can reference them.
        /// </summary>
        private static readonly string UniqueIdentifierAttributeKey = "GUID";
        private static readonly string IdentifierAttributeKey = "ID";
        private static readonly string AssemblyNumberAttributeKey = "Assembly Number";
        private static readonly string AssemblyTypeAttributeKey = "Assembly Type";
        private static readonly string MainPartNumberAttributeKey = "Main Part Number";
        private static readonly string PartNumberAttributeKey = "Part Number";
        private static readonly string RebarNumberAttributeKey = "Rebar Number";
        private static readonly string MarkAttributeKey = "Mark";
        private static readonly string PreliminaryMarkAttributeKey = "Preliminary Mark";
        private static readonly string NameAttributeKey = "Name";
        private static readonly string ClassAttributeKey = "Class";
        private static readonly string FinishAttributeKey = "Finish";
        private static readonly string MaterialAttributeKey = "Material";
        private static readonly string ProfileAttributeKey = "Profile";
        private static readonly string ProfileTypeAttributeKey = "Profile Type";
        /// <summary>
        /// Unlike the other keys this one contains no space, so any lookup must match ElementType
        /// exactly.
        /// </summary>
        private static readonly string ElementTypeAttributeKey = "ElementType";
        private static readonly string PhaseNumberAttributeKey = "Phase Number";
        private static readonly string PhaseNameAttributeKey = "Phase Name";
        private static readonly string LotNumberAttributeKey = "Lot Number";
        private static readonly string LotNameAttributeKey = "Lot Name";
        private static readonly string ExecutionClassAttributeKey = "Execution Class";
        private static readonly string PolyBeamAttributeKey = "PolyBeam";
        private static readonly string CamberingAttributeKey = "Cambering";
        private static readonly string LengthAttributeKey = "Length";
        private static readonly string GrossLengthAttributeKey = "Gross Length";
        private static readonly string WidthAttributeKey = "Width";
        private static readonly string HeightAttributeKey = "Height";
        private static readonly string SizeAttributeKey = "Size";
        private static readonly string RadiusAttributeKey = "Radius";
        private static readonly string AreaAttributeKey = "Area";
        private static readonly string VolumeAttributeKey = "Volume";
        private static readonly string WeightAttributeKey = "Weight";
        private static readonly string NetWeightAttributeKey = "Net Weight";
        private static readonly string GrossWeightAttributeKey = "Gross Weight";
        private static readonly string DensityAttributeKey = "Density";
        private static readonly string CentreOfGravityAttributeKey = "Centre Of Gravity";
        private static readonly string CamberAttributeKey = "Camber";
        private static readonly string CenterLineStartPointAttributeKey = "Center Line Start Point";
        private static readonly string CenterLineEndPointAttributeKey = "Center Line End Point";
        private static readonly string StartPointAttributeKey = "Start Point";
        private static readonly string EndPointAttributeKey = "End Point";
        private static readonly string StartOffsetAttributeKey = "Start Offset";
        private static readonly string EndOffsetAttributeKey = "End Offset";
        private static readonly string DepthAttributeKey = "Depth";
        private static readonly string DepthOffsetAttributeKey = "Depth Offset";
        private static readonly string PlaneAttributeKey = "Plane";
        private static readonly string PlaneOffsetAttributeKey = "Plane Offset";
        private static readonly string RotationAttributeKey = "Rotation";
        private static readonly string RotationOffsetAttributeKey = "Rotation Offset";
        private static readonly string ProfileDiameterAttributeKey = "Diameter";
        private static readonly string ProfileThicknessAttributeKey = "Thickness";
        private static readonly string ProfileFlangeSlopeAttributeKey = "Flange Slope";
        private static readonly string ProfileFlangeThicknessOneAttributeKey = "Flange Thickness 1";
        private static readonly string ProfileFlangeThicknessTwoAttributeKey = "Flange Thickness 2";
        private static readonly string ProfileRoundingRadiusOneAttributeKey = "Rounding Radius 1";
        private static readonly string ProfileRoundingRadiusTwoAttributeKey = "Rounding Radius 2";
        private static readonly string ProfileWebThicknessAttributeKey = "Web Thickness";
        public static readonly string ProfileFlangeWidthOneAttributeKey = "Flange Width 1";
        public static readonly string ProfileFlangeWidthTwoAttributeKey = "Flange Width 2";
        public static readonly string ProfileHeightOneAttributeKey = "Height 1";
        public static readonly string ProfileHeightTwoAttributeKey = "Height 2";
        public static readonly string ProfileHeightThreeAttributeKey = "Height 3";
        public static readonly string ProfileHeightFourAttributeKey = "Height 4";
        public static readonly string ProfileWebThicknessOneAttributeKey = "Web Thickness 1";
        public static readonly string ProfileWebThicknessTwoAttributeKey = "Web Thickness 2";
        public static readonly string ProfileWidthOneAttributeKey = "Width 1";
        public static readonly string ProfileWidthTwoAttributeKey = "Width 2";
        private static readonly string DrawingAttributeKey = "Drawing";
        private static readonly string DrawingDateCreatedAttributeKey = "Date Drawing Created";
        private static readonly string DrawingDateModifiedAttributeKey = "Date Drawing Modified";
        private static readonly string DrawingDateIssuedAttributeKey = "Date Drawing Issued";
        private static readonly string DrawingRevisionDateAttributeKey = "Date Drawing Revised";
        private static readonly string DrawingRevisionAttributeKey = "Drawing Revision";
        private static readonly string DrawingRevisionNumberAttributeKey = "Drawing Revision Number";
        private static readonly string CamFileAttributeKey = "CamFile";

        /// <summary>
        /// Keys for bolt values, kept apart from the part attribute keys above.
        /// </summary>
        private static readonly string BoltSetKey = "Bolt Set";
        private static readonly string BoltStandardKey = "Bolt Standard";
        private static readonly string BoltTypeKey = "Bolt Type";
        private static readonly string BoltCountKey = "Bolt Count";
        private static readonly string NutTypeKey = "Nut Type";
        private static readonly string WasherTypeKey = "Washer Type";
        private static readonly string InnerDiameterKey = "Inner Diameter";

        /// <summary>
        /// Enum members take ordinal values in declaration order starting at 0, so Plate is 0; the
        /// same holds for the two enums below.
        /// </summary>
        public enum ProfileTypes
        {
            Plate,
            ProfileWithWebAndFlanges,
            SpecialProfiles
        }

        public enum BoltGroupLocation
        {
            BoltIsOnWeb,
            BoltIsOnFlange,
        }

        public enum SlotDirection
        {
            SlotOnBothAxes,
            SlotOnXAxis,
            SlotOnYAxis,
        }
    }
}
