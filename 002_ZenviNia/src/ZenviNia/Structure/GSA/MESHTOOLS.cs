/*
 * Holds the settings of the mesh generators. The empty base class lets a region refer to either
 * tool set. CM2_MESHTOOLS carries quad splitting, triangle and optimisation options with target
 * size, gradient and shape weight. QUADBUILD carries step, density and speed choices.
 */
using ZenviNia.SolviFen;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System.Windows.Forms;

namespace ZenviNia.Structure.GSA
{
    public class MESHTOOLS
    {
        public MESHTOOLS() { }
    }
    public class CM2_MESHTOOLS : MESHTOOLS
    {
        public bool mSplitQuads = true, mCreateTriangles = false, mOddElements = false;
        public int mOptimumLevel = 3;
        public double mTarget = 1, mMaxGradient = 0.5, mShapeWeight = 0.6;

        public CM2_MESHTOOLS() { }
    }
    public class QUADBUILD : MESHTOOLS
    {
        public MESHGENSTEP mStep = MESHGENSTEP.CONSTANT;
        public MESHGENDENSITY mDensity = MESHGENDENSITY.SPARSE;
        public MESHGENSPEED mSpeed = MESHGENSPEED.FAST;

        public QUADBUILD() { }
    }
}
