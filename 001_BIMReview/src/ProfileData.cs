/*
 * Turns catalogue entries into section profiles for review, caching each result by the requested
 * profile name. GetPartProfile checks the cache first. On a miss it selects the catalogue item by
 * that name or else by the part's own profile string, copies the item's parameters into a
 * property-to-value map and builds the profile type that matches the item's section type. Value
 * supplies each dimension from that map. The cache is filled on the first call for a name, so
 * later calls with that name reuse that result whichever part they pass.
 */
using System.Collections.Generic;
using AC.Applications.StruWalker.Controls.Profiles;
using Tekla.Structures.Catalogs;
using Tekla.Structures.Model;
using Profile = AC.Applications.StruWalker.Controls.Profiles.Profile;

namespace BIMReview
{
    /// <summary>
    /// Builds the review profiles of parts from the profile catalogue, once per profile name.
    /// </summary>
    internal class ProfileData
    {
        #region Fields

        /// <summary>
        /// Cached profile per requested name; null results are stored too, so a name without a
        /// supported section is not looked up in the catalogue again.
        /// </summary>
        private readonly Dictionary<string, Profile> mProfiles = new Dictionary<string, Profile>();

        #endregion

        #region Methods

        /// <summary>
        /// Returns the profile named profileName with the section details of the part's catalogue
        /// profile, or null for plates and profiles the catalogue does not hold as a rolled
        /// section. The name is looked up first, then the part's own profile string.
        /// </summary>
        internal Profile GetPartProfile(Part part, string profileName)
        {
            Profile profile = null;
            // A hit returns the cached object itself, null included, without touching the
            // catalogue or the part.
            if (mProfiles.TryGetValue(profileName, out profile))
            {
                return profile;
            }

            LibraryProfileItem profileItem = new LibraryProfileItem();
            // The part's profile string is tried only when the requested name is not found in the
            // catalogue.
            if (profileItem.Select(profileName) || profileItem.Select(part.Profile.ProfileString))
            {
                Dictionary<string, double> values = new Dictionary<string, double>();
                foreach (ProfileItemParameter parameter in profileItem.aProfileItemParameters)
                {
                    // Indexer assignment rather than Add, so a repeated property name keeps its
                    // last value instead of throwing.
                    values[parameter.Property] = parameter.Value;
                }

                switch (profileItem.ProfileItemType)
                {
                    case ProfileItem.ProfileItemTypeEnum.PROFILE_I:
                    case ProfileItem.ProfileItemTypeEnum.PROFILE_T:
                        // TProfile is filled through the IProfile variable, so both section kinds
                        // take the same five parameters.
                        IProfile iProfile = profileItem.ProfileItemType == ProfileItem.ProfileItemTypeEnum.PROFILE_T ? new TProfile() : new IProfile();
                        iProfile.FlangeSlope = Value(values, "FLANGE_SLOPE_RATIO");
                        iProfile.FlangeThickness = Value(values, "FLANGE_THICKNESS");
                        iProfile.FilletRadius = Value(values, "ROUNDING_RADIUS_1");
                        iProfile.FlangeEdgeRadius = Value(values, "ROUNDING_RADIUS_2");
                        iProfile.WebThickness = Value(values, "WEB_THICKNESS");
                        profile = iProfile;
                        break;
                    case ProfileItem.ProfileItemTypeEnum.PROFILE_U:
                        profile = new UProfile
                        {
                            FlangeSlope = Value(values, "FLANGE_SLOPE_RATIO"),
                            FlangeThickness = Value(values, "FLANGE_THICKNESS"),
                            FilletRadius = Value(values, "ROUNDING_RADIUS_1"),
                            EdgeRadius = Value(values, "ROUNDING_RADIUS_2"),
                            WebThickness = Value(values, "WEB_THICKNESS")
                        };
                        break;
                    case ProfileItem.ProfileItemTypeEnum.PROFILE_L:
                        profile = new LProfile
                        {
                            FilletRadius = Value(values, "ROUNDING_RADIUS_1"),
                            EdgeRadius = Value(values, "ROUNDING_RADIUS_2"),
                            Thickness = Value(values, "FLANGE_THICKNESS")
                        };
                        break;
                    case ProfileItem.ProfileItemTypeEnum.PROFILE_PD:
                        // The catalogue gives a diameter and the radius is half of it, e.g.
                        // DIAMETER 168.3 gives OuterRadius 84.15.
                        profile = new CHSProfile
                        {
                            OuterRadius = 0.5 * Value(values, "DIAMETER"),
                            Thickness = Value(values, "PLATE_THICKNESS")
                        };
                        break;
                    case ProfileItem.ProfileItemTypeEnum.PROFILE_P:
                        profile = new RHSProfile
                        {
                            InnerFilletRadius = Value(values, "ROUNDING_RADIUS_1"),
                            OuterFilletRadius = Value(values, "ROUNDING_RADIUS_2"),
                            Thickness = Value(values, "PLATE_THICKNESS")
                        };
                        break;
                }

                // Section types without a case above leave profile null, which is then cached and
                // returned as is.
                if (profile != null)
                {
                    // The name is the requested one even when the match came from the part's
                    // profile string.
                    profile.Name = profileName;
                }
            }

            mProfiles.Add(profileName, profile);
            return profile;
        }

        private static double Value(Dictionary<string, double> values, string property)
        {
            // A missing parameter reads as 0.0, so an item lacking FLANGE_SLOPE_RATIO gives a
            // flange slope of zero rather than an error.
            double value = 0.0;
            values.TryGetValue(property, out value);
            return value;
        }

        #endregion
    }
}
