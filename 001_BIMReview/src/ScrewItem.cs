/*
 * Reads a binary screw catalogue of fixed-size records into four typed lists, and describes the
 * slotted holes of a bolt group. ReadScrewDBFile takes an item count and a record size from the
 * header, then visits the records one after another. For each record it reads the fields that
 * ScrewItem shares and a type byte. That byte picks BoltItem, NutItem, StudItem or WasherItem and
 * the extra floats each one reads. SlotDefinition is built from a TSM.BoltGroup and can be copied.
 * Its Rotate method flips the slot direction for a bolt index according to the group's rotation
 * rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;

using TSM = Tekla.Structures.Model;

namespace BIMReview
{
    /// <summary>
    /// Holds the fields that every catalogue entry shares; ReadScrewDBFile sets them through the
    /// subclass constructors, and ToString joins them into one line.
    /// </summary>
    internal class ScrewItem
    {
        internal string Name { get; set; }
        internal string Standard { get; set; }
        internal float Diameter { get; set; }
        internal float Length { get; set; }
        internal float Weight { get; set; }

        internal ScrewItem(string name, string standard, float diameter, float length, float weight)
        {
            Name = name;
            Standard = standard;
            Diameter = diameter;
            Length = length;
            Weight = weight;
        }

        public override string ToString()
        {
            return string.Format("Name = {0} ; Standard = {1} ; Diameter = {2} ; Length = {3}; Weight = {4}", Name, Standard, Diameter, Length, Weight);
        }

        /// <summary>
        /// Appends parsed records to the four lists the caller supplies, and returns true only when
        /// their combined count equals the item count in the header. The lists are not cleared, so
        /// items already in them count toward that total. If they already hold more than itemCount,
        /// no record is read and false is returned. An unknown type byte throws
        /// InvalidDataException, and a missing or too-short file throws from the stream classes, so
        /// those cases surface as exceptions, not as false.
        /// </summary>
        internal static bool ReadScrewDBFile(string fileName, List<BoltItem> boltList, List<NutItem> nutList, List<StudItem> studList, List<WasherItem> washerList)
        {
            bool success = false;

            using (Stream SR = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                using (BinaryReader BR = new BinaryReader(SR, Encoding.Default))
                {
                    // Records start at byte 13; the three Int32 header values read below occupy
                    // bytes 0 to 11.
                    int readPosition = 13;
                    char[] inChars = new char[40];
                    // The first header Int32 is skipped; only the item count and the record size
                    // are used.
                    BR.ReadInt32();

                    int itemCount = BR.ReadInt32();
                    int recordSize = BR.ReadInt32();

                    // Each pass adds exactly one item to one of the lists or throws, so the
                    // combined count drives the loop, and it ends after itemCount new records.
                    while (boltList.Count + nutList.Count + studList.Count + washerList.Count < itemCount)
                    {
                        // Every field is read by seeking to an absolute offset from readPosition,
                        // so no field depends on how many bytes the previous read consumed.
                        BR.BaseStream.Position = readPosition;

                        int stringLength = 40;
                        // The name is at most 40 characters and is cut at the first NUL; if there
                        // is no NUL, all 40 characters are kept.
                        for (int i = 0; i < 40; i++)
                        {
                            inChars[i] = BR.ReadChar();
                            if (inChars[i] == '\0')
                            {
                                stringLength = i;
                                break;
                            }
                        }
                        string name = new string(inChars, 0, stringLength);
                        // The two known record sizes put the numeric fields at different offsets:
                        // diameter, length and standard sit at +32, +36 and +40 in 88-byte
                        // records, and at +44, +48 and +52 in 116-byte records.
                        if (recordSize == 88)
                        {
                            BR.BaseStream.Position = readPosition + 32;
                        }
                        else if (recordSize == 116)
                        {
                            BR.BaseStream.Position = readPosition + 44;
                        }
                        float diameter = BR.ReadSingle();
                        if (recordSize == 88)
                        {
                            BR.BaseStream.Position = readPosition + 36;
                        }
                        else if (recordSize == 116)
                        {
                            BR.BaseStream.Position = readPosition + 48;
                        }
                        float length = BR.ReadSingle();
                        if (recordSize == 88)
                        {
                            BR.BaseStream.Position = readPosition + 40;
                        }
                        else if (recordSize == 116)
                        {
                            BR.BaseStream.Position = readPosition + 52;
                        }

                        // The standard string is read the same way as the name, up to 40
                        // characters, ending at the first NUL.
                        stringLength = 18;
                        for (int i = 0; i < 40; i++)
                        {
                            inChars[i] = BR.ReadChar();
                            if (inChars[i] == '\0')
                            {
                                stringLength = i;
                                break;
                            }
                        }
                        string standard = new string(inChars, 0, stringLength);

                        // The remaining fields are addressed from the end of the record, so they
                        // keep the same relative place for both record sizes; weight is the float
                        // 28 bytes before the end.
                        BR.BaseStream.Position = readPosition + recordSize - 28;
                        float weight = BR.ReadSingle();

                        // The type byte lies 36 bytes before the end of the record, for example at
                        // 13 + 88 - 36 = 65 in the first 88-byte record.
                        BR.BaseStream.Position = readPosition + recordSize - 36;

                        ScrewItemType type = ScrewItemType.Unknown;
                        // Codes 1, 2 and 3 are bolts, 45 is a stud, 101 a nut and 201 a washer.
                        // Any other value aborts the whole read, and the items parsed so far stay
                        // in the lists.
                        int screwType = BR.ReadByte();
                        switch (screwType)
                        {
                            case 1:
                                type = ScrewItemType.BoltXOX;
                                break;
                            case 2:
                                type = ScrewItemType.BoltCup;
                                break;
                            case 3:
                                type = ScrewItemType.BoltCSK;
                                break;
                            case 45:
                                type = ScrewItemType.Stud;
                                break;
                            case 101:
                                type = ScrewItemType.Nut;
                                break;
                            case 201:
                                type = ScrewItemType.Washer;
                                break;
                            default:
                                throw new InvalidDataException("Unknown screw type: " + screwType);
                        }
                        // Each type reads its own trailing floats, each at a fixed distance from
                        // the end of the record; in the first 88-byte record, TopDiam sits at 13 +
                        // 88 - 8 = 93.
                        if (type == ScrewItemType.BoltCSK || type == ScrewItemType.BoltCup || type == ScrewItemType.BoltXOX)
                        {
                            BoltItem item = new BoltItem(name, standard, diameter, length, weight);
                            item.Type = type;
                            boltList.Add(item);
                            BR.BaseStream.Position = readPosition + recordSize - 28;
                            item.AddDist = BR.ReadSingle();
                            BR.BaseStream.Position = readPosition + recordSize - 24;
                            item.TopThick = BR.ReadSingle();
                            BR.BaseStream.Position = readPosition + recordSize - 20;
                            item.ThreadLen = BR.ReadSingle();
                            BR.BaseStream.Position = readPosition + recordSize - 16;
                            item.WasherTol = BR.ReadSingle();
                            BR.BaseStream.Position = readPosition + recordSize - 12;
                            item.SpanSize = BR.ReadSingle();
                            BR.BaseStream.Position = readPosition + recordSize - 8;
                            item.TopDiam = BR.ReadSingle();
                        }
                        else if (type == ScrewItemType.Nut)
                        {
                            NutItem item = new NutItem(name, standard, diameter, length, weight);
                            nutList.Add(item);
                            BR.BaseStream.Position = readPosition + recordSize - 24;
                            item.CalcThick = BR.ReadSingle();
                            BR.BaseStream.Position = readPosition + recordSize - 20;
                            item.RealThick = BR.ReadSingle();
                            BR.BaseStream.Position = readPosition + recordSize - 16;
                            item.InnerDiam = BR.ReadSingle();
                            BR.BaseStream.Position = readPosition + recordSize - 12;
                            item.SpanSize = BR.ReadSingle();
                            BR.BaseStream.Position = readPosition + recordSize - 8;
                            item.TopDiam = BR.ReadSingle();
                        }
                        else if (type == ScrewItemType.Stud)
                        {
                            StudItem item = new StudItem(name, standard, diameter, length, weight);
                            studList.Add(item);
                            BR.BaseStream.Position = readPosition + recordSize - 24;
                            item.TopThick = BR.ReadSingle();
                            BR.BaseStream.Position = readPosition + recordSize - 8;
                            item.TopDiam = BR.ReadSingle();
                        }
                        else if (type == ScrewItemType.Washer)
                        {
                            WasherItem item = new WasherItem(name, standard, diameter, length, weight);
                            washerList.Add(item);
                            BR.BaseStream.Position = readPosition + recordSize - 24;
                            item.CalcThick = BR.ReadSingle();
                            BR.BaseStream.Position = readPosition + recordSize - 20;
                            item.RealThick = BR.ReadSingle();
                            BR.BaseStream.Position = readPosition + recordSize - 16;
                            item.InnerDiam = BR.ReadSingle();
                            BR.BaseStream.Position = readPosition + recordSize - 12;
                            item.OuterDiam = BR.ReadSingle();
                        }
                        // Records are recordSize + 1 bytes apart, so with recordSize 88 the second
                        // record starts at 13 + 89 = 102.
                        readPosition += recordSize + 1;
                    }
                    // Only an exact match counts as success; a starting count above itemCount
                    // skips the loop and leaves success false.
                    if (itemCount == boltList.Count + nutList.Count + studList.Count + washerList.Count)
                    {
                        success = true;
                    }

                }
            }
            return success;
        }
    }

    /// <summary>
    /// A catalogue bolt with six extra measurements read from the tail of its record, plus the bolt
    /// kind taken from the type byte.
    /// </summary>
    internal class BoltItem : ScrewItem
    {
        internal BoltItem(string name, string standard, float diameter, float length, float weight)
            : base(name, standard, diameter, length, weight)
        {

        }
        
        internal float AddDist { get; set; }
        internal float TopThick { get; set; }
        internal float ThreadLen { get; set; }
        internal float WasherTol { get; set; }
        internal float SpanSize { get; set; }
        internal float TopDiam { get; set; }

        /// <summary>
        /// ReadScrewDBFile sets this to BoltXOX, BoltCup or BoltCSK; the other item classes have no
        /// such field.
        /// </summary>
        internal ScrewItemType Type { get; set; }

        public override string ToString()
        {
            return base.ToString() + string.Format("; AddDist = {0} ; TopThick = {1} ; ThreadLen = {2} ; WasherTol = {3} ; SpanSize = {4} ; TopDiam = {5}", AddDist,
                                                    TopThick, ThreadLen, WasherTol, SpanSize, TopDiam);
        }
    }

    /// <summary>
    /// A nut record whose five extra floats are read from 24 to 8 bytes before the end of the
    /// record.
    /// </summary>
    internal class NutItem : ScrewItem
    {
        internal NutItem(string name, string standard, float diameter, float length, float weight)
            : base(name, standard, diameter, length, weight)
        {

        }
        internal float CalcThick { get; set; }
        internal float RealThick { get; set; }
        internal float InnerDiam { get; set; }
        internal float SpanSize { get; set; }
        internal float TopDiam { get; set; }

        public override string ToString()
        {
            return base.ToString() + string.Format("; CalcThick = {0} ; RealThick = {1} ; InnerDiam = {2} ; SpanSize = {3} ; TopDiam = {4}", CalcThick, RealThick,
                                                    InnerDiam, SpanSize, TopDiam);
        }

    }

    /// <summary>
    /// A stud record: TopThick is read 24 bytes and TopDiam 8 bytes before the end of the record,
    /// and the reader skips the bytes between them.
    /// </summary>
    internal class StudItem : ScrewItem
    {
        internal StudItem(string name, string standard, float diameter, float length, float weight)
            : base(name, standard, diameter, length, weight)
        {

        }
        internal float TopThick { get; set; }
        internal float TopDiam { get; set; }

        public override string ToString()
        {
            return base.ToString() + string.Format("; TopThick = {0} ; TopDiam = {1}", TopThick, TopDiam);
        }

    }

    /// <summary>
    /// A washer record whose four extra floats are read from 24 to 12 bytes before the end of the
    /// record.
    /// </summary>
    internal class WasherItem : ScrewItem
    {
        internal WasherItem(string name, string standard, float diameter, float length, float weight)
            : base(name, standard, diameter, length, weight)
        {

        }
        internal float CalcThick { get; set; }
        internal float RealThick { get; set; }
        internal float InnerDiam { get; set; }
        internal float OuterDiam { get; set; }

        public override string ToString()
        {
            return base.ToString() + string.Format("; CalcThick = {0} ; RealThick = {1} ; InnerDiam = {2} ; OuterDiam = {3}", CalcThick, RealThick,
                                                    InnerDiam, OuterDiam);
        }
    }

    /// <summary>
    /// Slot geometry for the holes of one bolt group: the shape, the axis the slot runs along, its
    /// length, half its width and the group's slot rotation rule.
    /// </summary>
    internal class SlotDefinition
    {
        internal enum ShapeEnum
        {
            None = 0,
            Round = 1,
            Square = 2
        }
        internal enum DirectionEnum
        {
            X = 0,
            Y = 1
        }
        /// <summary>
        /// A slot size of 0.1 or less counts as no slot. Example: BoltSize 20, Tolerance 2,
        /// SlottedHoleX 10 and SlottedHoleY 6 give Square, X, Length 32 and HalfWidth 14.
        /// </summary>
        internal SlotDefinition(TSM.BoltGroup boltGroup)
        {
            if (boltGroup.SlottedHoleX > 0.1 && boltGroup.SlottedHoleY > 0.1)
            {
                Shape = ShapeEnum.Square;
                Direction = DirectionEnum.X;
                Length = boltGroup.BoltSize + boltGroup.Tolerance + boltGroup.SlottedHoleX;
                HalfWidth = 0.5 * (boltGroup.BoltSize + boltGroup.Tolerance + boltGroup.SlottedHoleY);
            }
            else
            {
                // With at most one slot size above 0.1, the shape is Round and Length is the slot
                // size alone, without the bolt size. With neither size above 0.1, Direction stays
                // X and Length stays 0. Example: BoltSize 20, Tolerance 2 and SlottedHoleY 8 give
                // Y, Length 8 and HalfWidth 11.
                Shape = ShapeEnum.Round;
                if (boltGroup.SlottedHoleX > 0.1)
                {
                    Direction = DirectionEnum.X;
                    Length = boltGroup.SlottedHoleX;
                }
                else if (boltGroup.SlottedHoleY > 0.1)
                {
                    Direction = DirectionEnum.Y;
                    Length = boltGroup.SlottedHoleY;
                }
                HalfWidth = 0.5 * (boltGroup.BoltSize + boltGroup.Tolerance);
            }
            // The rule is stored so that Rotate can apply it to each bolt later.
            Rotation = boltGroup.RotateSlots;
        }

        /// <summary>
        /// Copies every field into a new instance, so Rotate can change the copy without affecting
        /// the source definition.
        /// </summary>
        internal SlotDefinition(SlotDefinition other)
        {
            Shape = other.Shape;
            Direction = other.Direction;
            Length = other.Length;
            HalfWidth = other.HalfWidth;
            Rotation = other.Rotation;
        }

        internal ShapeEnum Shape { get; set; }

        internal DirectionEnum Direction { get; set; }

        internal double Length { get; set; }
        internal double HalfWidth { get; set; }

        internal TSM.BoltGroup.BoltRotateSlotsEnum Rotation { get; set; }
        /// <summary>
        /// Flips Direction in place when the rule matches the parity of the index: EVEN flips for
        /// 0, 2 and 4, ODD flips for 1, 3 and 5, and any other rule never flips. The calls build on
        /// each other, so rotating one instance for two matching indices brings back the first
        /// direction. A negative odd index gives i % 2 == -1, so ODD does not flip it.
        /// </summary>
        internal void Rotate(int i)
        {
            if (Rotation == TSM.BoltGroup.BoltRotateSlotsEnum.ROTATE_SLOTS_EVEN)
            {
                if (i % 2 == 0)
                {
                    SwitchDirection();
                }
            }
            else if (Rotation == TSM.BoltGroup.BoltRotateSlotsEnum.ROTATE_SLOTS_ODD)
            {
                if (i % 2 == 1)
                {
                    SwitchDirection();
                }
            }
        }

        /// <summary>
        /// Toggles between the two axes and leaves Length and HalfWidth unchanged.
        /// </summary>
        private void SwitchDirection()
        {
            if (Direction == DirectionEnum.X)
            {
                Direction = DirectionEnum.Y;
            }
            else
            {
                Direction = DirectionEnum.X;
            }
        }

    }
}
