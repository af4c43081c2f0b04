/*
 * Models a bolt hole as the segment between a start point and an end point, with an Eliminated
 * flag, and tests whether one hole lies inside another.
 */
using ACELibrary;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;


namespace BIMReview
{
    internal class BoltHole
    {
        internal BoltHole(Point startPoint, Point endPoint)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
            Eliminated = false;
        }

        internal Point StartPoint { get; set; }
        internal Point EndPoint { get; set; }
        internal bool Eliminated { get; set; }

        /// <summary>
        /// Returns true when both the end points and the start points lie no farther apart than
        /// thisRadius minus otherRadius. For example, radii 11 and 8 with ends 2 apart give 2 + 8 =
        /// 10 ≤ 11.
        /// </summary>
        internal bool Contains(BoltHole other, double thisRadius, double otherRadius)
        {
            double difference = (EndPoint - other.EndPoint).ToVector().Length() + otherRadius;
            if (difference <= thisRadius)
            {
                difference = (StartPoint - other.StartPoint).ToVector().Length() + otherRadius;
                if (difference <= thisRadius)
                {
                    return true;
                }
            }
            return false;
        }

    }
}
