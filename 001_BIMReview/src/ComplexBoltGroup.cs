using System.Collections.Generic;
using System.Linq;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;

namespace BIMReview
{
    /// <summary>
    /// A bolt group with slotted or countersunk holes. It gathers the hole collections of every
    /// part the group passes through, so the holes can be shaped once all parts are known.
    /// </summary>
    internal class ComplexBoltGroup
    {
        #region Fields

        private readonly BoltGroup mBoltGroup;
        private readonly bool mCountersunk;

        #endregion

        #region Constructors

        internal ComplexBoltGroup(BoltGroup boltGroup, bool countersunk)
        {
            mBoltGroup = boltGroup;
            mCountersunk = countersunk;
            HoleCollectionList = new List<HoleCollection>();
        }

        #endregion

        #region Properties

        internal List<HoleCollection> HoleCollectionList { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Orders the parts' hole collections from the bolt head (the high end of the group's Z
        /// axis) down, so the n-th part is the one of the HoleN flag. Parts whose flag is set get
        /// their own copy of the group's slot, rotated for their index; the countersink is kept
        /// only in the part under the head.
        /// </summary>
        internal void ResolveHoles()
        {
            List<HoleCollection> ordered = HoleCollectionList.Where(h => h.Count > 0)
                .OrderByDescending(h => h.BoltGroupCoords.AxisZ().Dot((h[0].StartPoint - h.BoltGroupCoords.Origin).ToVector()))
                .ToList();

            bool[] holeFlags = { mBoltGroup.Hole1, mBoltGroup.Hole2, mBoltGroup.Hole3, mBoltGroup.Hole4, mBoltGroup.Hole5 };
            SlotDefinition slot = mBoltGroup.SlottedHoleX > 0 || mBoltGroup.SlottedHoleY > 0 ? new SlotDefinition(mBoltGroup) : null;

            for (int i = 0; i < ordered.Count; i++)
            {
                ordered[i].Countersunk = mCountersunk && i == 0;
                if (slot != null && i < holeFlags.Length && holeFlags[i])
                {
                    ordered[i].SlotDefinition = new SlotDefinition(slot);
                    ordered[i].SlotDefinition.Rotate(i);
                }
            }
        }

        #endregion
    }
}
