/*
 * Base class for two-node structural elements. It keeps the end node ids, a release for each end,
 * an orientation node, a rotation angle, a property id and a group. Several aliases read and write
 * the same backing fields. The setters create the node and release arrays when they are null. The
 * copy constructor gives the copy its own node, axis and release arrays.
 */
using System.Collections.Generic;
using System.Linq;

namespace ZenviNia.Structure.Elements
{
    public abstract class StructElementBase : StructObj
    {        
        public int NodeA { get { return nodeIds[0]; } set { if (nodeIds == null) nodeIds = new int[2]; nodeIds[0] = value; } }
        public int NodeB { get { return nodeIds[1]; } set { if (nodeIds == null) nodeIds = new int[2]; nodeIds[1] = value; } }
        /// <summary>
        /// Returns null until a release is set. The first set of either end fills both slots with
        /// new default releases, so setting ReleaseA also makes ReleaseB non-null.
        /// </summary>
        public StructElementRelease ReleaseA { get { return releases == null ? null : releases[0]; } set { if (releases == null) releases = new StructElementRelease[2] { new StructElementRelease(), new StructElementRelease() }; releases[0] = value; } }
        public StructElementRelease ReleaseB { get { return releases == null ? null : releases[1]; } set { if (releases == null) releases = new StructElementRelease[2] { new StructElementRelease(), new StructElementRelease() }; releases[1] = value; } }
        public virtual int OrientNode { get { return orientation; } set { orientation = value; } }
        /// <summary>
        /// A NaN stored angle reads back as 0. Writes go through the virtual RotationStore, so a
        /// subclass can change where the angle is kept.
        /// </summary>
        public virtual double RotationAngle { get { return double.IsNaN(mDoubleOrientation) ? 0 : mDoubleOrientation; } set { RotationStore = value; } }

        public int PropID { get { return propId; } set { propId = value; } }
        public int GroupID { get { return group; } set { group = value; } }

        internal int propId = 0;
        internal int orientation = 0;
        internal int mOrientNodeID { get => orientation; set => orientation = value; }

        internal int[] nodeIds = new int[2];
        // Older and obfuscated names of the node id array used by callers.
        internal int[] mArrTopologyIDs { get => nodeIds; set => nodeIds = value; }
        internal int[] cvx { get => nodeIds; set => nodeIds = value; }
        internal virtual double RotationStore { get { return mDoubleOrientation; } set { mDoubleOrientation = value; } }
        private double mDoubleOrientation;
        internal bool isEnabled = true;
        internal Rhino.Geometry.Vector3d[] axes = null;
        internal StructElementRelease[] releases = null;

        /// <summary>
        /// Node ids start as -1 and -2, so NodeA and NodeB differ before real nodes are assigned.
        /// </summary>
        public StructElementBase() { nodeIds = new int[2] { -1, -2 }; }
        /// <summary>
        /// This constructor keeps the field initializer's nodes {0, 0}, not -1 and -2.
        /// </summary>
        internal StructElementBase(int ele) { objectId = ele; }
        internal StructElementBase(StructElementBase obj) : base(obj)
        {   propId = obj.propId;
            // Builds a new array, so changing the copy's node ids leaves the source unchanged.
            nodeIds = new List<int>(obj.nodeIds).ToArray();
            orientation = obj.orientation;
            // Copies the backing field directly and bypasses any RotationStore override.
            mDoubleOrientation = obj.mDoubleOrientation;
            if (obj.axes != null)
            {
                // GetUpperBound(0) is the last index, so M + 1 is the length. For example, three
                // axes give M = 2.
                int M = obj.axes.GetUpperBound(0);
                axes = new Rhino.Geometry.Vector3d[M + 1];
                for (int i = 0; i <= M; i++)
                    axes[i] = obj.axes[i];
            }
            if (obj.releases != null)
            {
                int M = obj.releases.GetUpperBound(0);
                releases = new StructElementRelease[M + 1];
                for (int i = 0; i <= M; i++)
                    releases[i] = obj.releases[i].Duplicate();
            }
        }
    }
}
