// Stand-in for the host's work planes (Tekla.Structures.Model.TransformationPlane, WorkPlaneHandler): objects' coordinates are given in the current plane.
using Tekla.Structures.Geometry3d;

namespace Tekla.Structures.Model
{
    public class TransformationPlane
    {
        internal readonly Frame Frame;

        /// <summary>The global plane.</summary>
        public TransformationPlane()
            : this(new CoordinateSystem())
        {
        }

        /// <summary>A plane whose coordinate system is given in global coordinates.</summary>
        public TransformationPlane(CoordinateSystem coordinateSystem)
        {
            Frame = new Frame(coordinateSystem);
        }
    }

    public partial class WorkPlaneHandler
    {
        static TransformationPlane msCurrent = new TransformationPlane();

        public TransformationPlane GetCurrentTransformationPlane()
        {
            return msCurrent;
        }

        public bool SetCurrentTransformationPlane(TransformationPlane plane)
        {
            msCurrent = plane;
            return true;
        }

        /// <summary>Global point → current plane.</summary>
        internal static Point ToCurrent(Point global)
        {
            return msCurrent.Frame.ToLocal(global);
        }

        internal static Vector DirToCurrent(Vector global)
        {
            return msCurrent.Frame.DirToLocal(global);
        }

        internal static CoordinateSystem ToCurrent(CoordinateSystem global)
        {
            return new CoordinateSystem(ToCurrent(global.Origin), DirToCurrent(global.AxisX), DirToCurrent(global.AxisY));
        }
    }
}
