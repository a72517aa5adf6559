/*
 * Holds the meshing settings for a region: an id, a name, a colour, the region type, the mesh tool
 * set, the element type, several yes/no generator options, the element size, the meshing option,
 * the grid and a quad flag.
 */
using System.Drawing;

namespace ZenviNia.Structure.GSA
{
    public class RegionAttributes
    {
        public int mLoID = 1;
        public string mName = "";
        public Color mCol = Color.Empty;
        public REGIONTYPE mType = REGIONTYPE.TWOD_MESH;
        /// <summary>
        /// A new region uses the CM2 tool set by default.
        /// </summary>
        public MESHTOOLS mMeshTools = new CM2_MESHTOOLS();
        public MESHGenElem mElem = MESHGenElem.QUAD4;
        public MESHGENCAD mCad = MESHGENCAD.YES;
        public MESHGENBANDWIDTH mBandWidth = MESHGENBANDWIDTH.NO;
        public MESHGENOFFSET mOffset = MESHGENOFFSET.NO;
        public MESHGENMEMB mMemb = MESHGENMEMB.NO;
        public MESHGENSS mSoilSpring = MESHGENSS.NO;
        public double mElementSize = 0.1;
        public MESHINGOPTION mOption = MESHINGOPTION.SIMPLE;
        public int mGrid = 0;
        public bool mQuadMesh = true;

        public RegionAttributes() { }
        /// <summary>
        /// Leaves mLoID, mName, mCol, mElementSize and mQuadMesh at their defaults.
        /// </summary>
        public RegionAttributes(RegionAttributes atts)
        {
            mType = atts.mType;
            // MESHTOOLS is a class, so the copy and the source share one tool object. Editing its
            // fields through either region affects both.
            mMeshTools = atts.mMeshTools;
            mElem = atts.mElem;
            mCad = atts.mCad;
            mBandWidth = atts.mBandWidth;
            mOffset = atts.mOffset;
            mMemb = atts.mMemb;
            mSoilSpring = atts.mSoilSpring;
            mOption = atts.mOption;
            mGrid = atts.mGrid;
        }
    }
}
