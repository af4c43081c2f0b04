// Stand-in for the maker's profile descriptions (AC.Applications.StruWalker.Controls.Profiles) and their part of the review file.
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace AC.Applications.StruWalker.Controls.Profiles
{
    /// <summary>A cross-section of the model's parts; sizes in mm.</summary>
    public abstract class Profile
    {
        public enum ShapeEnum { I, Pipe, Rhs, L, T, C }

        protected Profile(ShapeEnum shape) { Shape = shape; }

        public ShapeEnum Shape { get; }
        public string Name { get; set; }

        /// <summary>Type name and every settable double/string property.</summary>
        internal XElement ToXml()
        {
            var e = new XElement("Profile", new XAttribute("Type", GetType().Name));
            foreach (var p in GetType().GetProperties().Where(p => p.CanWrite && p.GetValue(this) != null))
                e.SetAttributeValue(p.Name, p.GetValue(this));
            return e;
        }

        internal static Profile FromXml(XElement e)
        {
            var profile = (Profile)Activator.CreateInstance(typeof(Profile).Assembly.GetType(typeof(Profile).Namespace + "." + (string)e.Attribute("Type"), true));
            foreach (var p in profile.GetType().GetProperties().Where(p => p.CanWrite))
            {
                var a = (string)e.Attribute(p.Name);
                if (a != null) p.SetValue(profile, p.PropertyType == typeof(double) ? (object)XmlConvert.ToDouble(a) : a);
            }
            return profile;
        }
    }

    public class IProfile : Profile
    {
        public IProfile() : base(ShapeEnum.I) { }
        protected IProfile(ShapeEnum shape) : base(shape) { }
        public double FlangeSlope { get; set; }
        public double FlangeThickness { get; set; }
        public double FilletRadius { get; set; }
        public double FlangeEdgeRadius { get; set; }
        public double WebThickness { get; set; }
    }

    public class TProfile : IProfile
    {
        public TProfile() : base(ShapeEnum.T) { }
    }

    public class CHSProfile : Profile
    {
        public CHSProfile() : base(ShapeEnum.Pipe) { }
        public double OuterRadius { get; set; }
        public double Thickness { get; set; }
    }

    public class RHSProfile : Profile
    {
        public RHSProfile() : base(ShapeEnum.Rhs) { }
        public double InnerFilletRadius { get; set; }
        public double OuterFilletRadius { get; set; }
        public double Thickness { get; set; }
    }

    public class LProfile : Profile
    {
        public LProfile() : base(ShapeEnum.L) { }
        public double FilletRadius { get; set; }
        public double EdgeRadius { get; set; }
        public double Thickness { get; set; }
    }

    public class UProfile : Profile
    {
        public UProfile() : base(ShapeEnum.C) { }
        public double FlangeSlope { get; set; }
        public double FlangeThickness { get; set; }
        public double FilletRadius { get; set; }
        public double EdgeRadius { get; set; }
        public double WebThickness { get; set; }
    }
}
