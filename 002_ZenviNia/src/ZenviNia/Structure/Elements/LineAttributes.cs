/*
 * Holds the settings attached to a structural line: ids, a name, a colour, restraint and support,
 * how the line is divided into elements, and its tied-interface flag. Each setting starts with a
 * default value.
 */
using System.Drawing;

namespace ZenviNia.Structure.Elements
{
    public class LineAttributes
    {
        public int mLoID = 1, mLoNodeID = 1, mAxisID = 0;
        public string mName = "";
        public Color mCol = Color.Empty;
        public StructNodeRestraint mRestraint = new StructNodeRestraint();
        public StructNodeSupport mSupport = new StructNodeSupport();

        public ZenviNia.Structure.GSA.STEPDEFINITION mStepDefinition = ZenviNia.Structure.GSA.STEPDEFINITION.USE_REGION_STEP_SIZE;
        public double mElemLenStart = 1, mElemLenEnd = 1;
        public int mNumElements = 5;
        public double mSize = 1, mRatio = 1;
        public ZenviNia.Structure.GSA.LINETIEDINT mTiedInterface = ZenviNia.Structure.GSA.LINETIEDINT.NO;

        public LineAttributes() { }
        /// <summary>
        /// Takes only the restraint, support, step definition, end element lengths, element count
        /// and tied interface from the source. The ids, name, colour, mSize and mRatio keep their
        /// defaults.
        /// </summary>
        public LineAttributes(LineAttributes atts)
        {
            mRestraint = atts.mRestraint;
            mSupport = atts.mSupport;
            mStepDefinition = atts.mStepDefinition;
            mElemLenStart = atts.mElemLenStart;
            mElemLenEnd = atts.mElemLenEnd;
            mNumElements = atts.mNumElements;
            mTiedInterface = atts.mTiedInterface;
        }
    }
}
