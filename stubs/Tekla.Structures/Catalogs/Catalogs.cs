// Stand-in for the host's catalogues (Tekla.Structures.Catalogs): materials and profiles listed in the open model's model.xml.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Tekla.Structures.Model;

namespace Tekla.Structures.Catalogs
{
    /// <summary>The catalogue elements (MaterialItem, ProfileItem) of the model file, read again when the file changes.</summary>
    internal static class CatalogData
    {
        static ModelData msData;
        static List<XElement> msMaterials = new List<XElement>(), msProfiles = new List<XElement>();

        static void Load()
        {
            ModelData data = ModelStore.Current();
            if (data == msData)
                return;
            msData = data;
            // With no model open, this stub's catalogues are empty, whereas Tekla Structures reads
            // its own material and profile catalogues and does not depend on a model file.
            XElement root = data == null ? new XElement("Model") : XDocument.Load(data.FileName).Root;
            msMaterials = root.Elements("MaterialItem").ToList();
            msProfiles = root.Elements("ProfileItem").ToList();
        }

        internal static List<XElement> Materials() { lock (typeof(CatalogData)) { Load(); return msMaterials; } }

        internal static XElement Profile(string name)
        {
            lock (typeof(CatalogData))
            {
                Load();
                return msProfiles.FirstOrDefault(p => (string)p.Attribute("Name") == name);
            }
        }
    }

    public class CatalogHandler
    {
        public MaterialItemEnumerator GetMaterialItems()
        {
            return new MaterialItemEnumerator(CatalogData.Materials().Select(m => new MaterialItem
            {
                MaterialName = (string)m.Attribute("Name"),
                Type = (MaterialItem.MaterialItemTypeEnum)Enum.Parse(typeof(MaterialItem.MaterialItemTypeEnum), (string)m.Attribute("Type"))
            }).ToList());
        }
    }

    public class MaterialItem
    {
        public enum MaterialItemTypeEnum
        {
            MATERIAL_STEEL = 1,
            MATERIAL_CONCRETE,
            MATERIAL_TIMBER,
            MATERIAL_MISC
        }

        public string MaterialName { get; set; }
        public MaterialItemTypeEnum Type { get; set; }
    }

    /// <summary>
    /// Unlike the Tekla Structures class, which implements IEnumerator and also offers Reset and
    /// GetSize, this stub has only Current and MoveNext.
    /// </summary>
    public class MaterialItemEnumerator
    {
        readonly List<MaterialItem> mItems;
        int mIndex = -1;

        internal MaterialItemEnumerator(List<MaterialItem> items)
        {
            mItems = items;
        }

        public MaterialItem Current { get { return mItems[mIndex]; } }

        public bool MoveNext() { return ++mIndex < mItems.Count; }
    }

    public class ProfileItem
    {
        public enum ProfileItemTypeEnum
        {
            PROFILE_UNKNOWN,
            PROFILE_I,
            PROFILE_L,
            PROFILE_Z,
            PROFILE_U,
            PROFILE_PL,
            PROFILE_D,
            PROFILE_PD,
            PROFILE_P,
            PROFILE_T,
            PROFILE_C
        }

        public string ProfileName { get; set; } = "";
        public ProfileItemTypeEnum ProfileItemType { get; set; }
        public ArrayList aProfileItemParameters { get; set; } = new ArrayList();
    }

    public class ProfileItemParameter
    {
        public string Property { get; set; }
        public double Value { get; set; }
    }

    /// <summary>A catalogue profile: &lt;ProfileItem Name= Type="PROFILE_I" HEIGHT= WIDTH= WEB_THICKNESS= FLANGE_THICKNESS= …/&gt;.</summary>
    public class LibraryProfileItem : ProfileItem
    {
        public bool Select(string name)
        {
            XElement item = CatalogData.Profile(name);
            if (item == null)
                return false;
            ProfileName = name;
            ProfileItemType = (ProfileItemTypeEnum)Enum.Parse(typeof(ProfileItemTypeEnum), (string)item.Attribute("Type"));
            aProfileItemParameters = new ArrayList(item.Attributes().Where(a => a.Name != "Name" && a.Name != "Type")
                .Select(a => new ProfileItemParameter { Property = a.Name.LocalName, Value = double.Parse(a.Value, CultureInfo.InvariantCulture) }).ToArray());
            return true;
        }
    }

    public static class ProfileConversion
    {
        /// <summary>Parametric dimensions (mm) to inches with the inch mark; catalogue names stay as they are.</summary>
        public static bool ConvertToCurrentUnits(string profile, ref string converted)
        {
            if (CatalogData.Profile(profile) != null)
            {
                converted = profile;
                return true;
            }
            // Tekla Structures converts the profile string from millimetres to the units set in
            // its environment; this stub always turns each number into inches with an inch mark,
            // and it returns true every time.
            converted = Regex.Replace(profile, @"\d+(\.\d+)?", m =>
                (double.Parse(m.Value, CultureInfo.InvariantCulture) / 25.4).ToString("0.###", CultureInfo.InvariantCulture) + "\"");
            return true;
        }
    }
}
