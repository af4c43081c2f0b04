/*
 * Reads a material catalog text file once at construction and sorts each material grade into a
 * steel, concrete, timber or other list by its type id, keeping each grade once per list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using Tekla.Structures.Model;

namespace BIMReview
{
    internal sealed class MaterialLists
    {
        #region Constructors

        public MaterialLists(string filePath)
        {
            ReadFile(filePath);
        }

        #endregion

        #region Fields

        /// <summary>
        /// Type ids are compared as text against the last token of the second field; any other id,
        /// not only 6, lands in the other list.
        /// </summary>
        private const string SteelTypeId = "1";
        private const string ConcreteTypeId = "2";
        private const string TimberTypeId = "5";
        private const string OtherTypeId = "6";

        private List<string> mSteelMaterials = new List<string>();
        private List<string> mConcreteMaterials = new List<string>();
        private List<string> mTimberMaterials = new List<string>();
        private List<string> mOtherMaterials = new List<string>();

        #endregion

        #region Properties

        public List<string> SteelMaterials { get { return mSteelMaterials; } }
        public List<string> ConcreteMaterials { get { return mConcreteMaterials; } }
        public List<string> TimberMaterials { get { return mTimberMaterials; } }
        public List<string> OtherMaterials { get { return mOtherMaterials; } }

        #endregion

        #region Methods

        /// <summary>
        /// Each MATERIAL_NAME line must have at least two semicolon-separated fields, or the
        /// indexing fails; all other lines are ignored.
        /// </summary>
        private void ReadFile(string filePath)
        {
            using (FileStream fs = File.OpenRead(filePath))
            using (StreamReader reader = new StreamReader(fs, Encoding.UTF8, true, 512))
            {
                string line;

                while ((line = reader.ReadLine()) != null)
                {
                    if (line.StartsWith("MATERIAL_NAME"))
                    {
                        string[] splittedLine = line.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        // For a line such as MATERIAL_NAME "S235"; TYPE 1, the grade is the first
                        // field's last word with quotes removed, S235, and the type is the second
                        // field's last word, 1, so the grade goes to the steel list.
                        string materialGrade = splittedLine[0].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Last().Replace("\"", string.Empty);
                        string materialType = splittedLine[1].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Last();

                        switch (materialType)
                        {
                            case SteelTypeId:
                                mSteelMaterials.Add(materialGrade);
                                break;
                            case ConcreteTypeId:
                                mConcreteMaterials.Add(materialGrade);
                                break;
                            case TimberTypeId:
                                mTimberMaterials.Add(materialGrade);
                                break;
                            case OtherTypeId:
                            default:
                                mOtherMaterials.Add(materialGrade);
                                break;
                        }
                    }
                }
            }

            // Duplicates are removed after reading, case-sensitively and keeping first-seen order;
            // the properties then return these new lists.
            mSteelMaterials = mSteelMaterials.Distinct().ToList();
            mConcreteMaterials = mConcreteMaterials.Distinct().ToList();
            mTimberMaterials = mTimberMaterials.Distinct().ToList();
            mOtherMaterials = mOtherMaterials.Distinct().ToList();
        }

        #endregion
    }
}
