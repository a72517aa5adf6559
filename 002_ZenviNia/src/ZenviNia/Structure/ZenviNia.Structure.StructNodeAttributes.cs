using System.Drawing;

namespace ZenviNia.Structure
{	
	/// <summary>
	/// StructNodeAttributes -  attributes applicable to nodes and associated structural elements
	/// </summary>
	public class StructNodeAttributes
	{
		/// <summary>Display Color of Node and associated structural elements</summary>
		public Color mCol = new Color();
		/// <summary>Node restraint</summary>
		public StructNodeRestraint mRestraint = null;
		/// <summary>Spring stiffness of node</summary>
		public StructNodeSupport mSpringStiff = null;
		/// <summary>Name of Node </summary>
		public string mName = "";
		/// <summary>Axis along which the node is constrained to account for nodes offset from Beam</summary>
		public int mAxis = 0;
		/// <summary>Index of lowest ID node that is deemed equivalent if nodes are deemed equivalent during analysis</summary>
		public int mLowID = 1;
		/// <summary>Tolerance within which this node will be joined with other nodes during analysis</summary>
		public double mDetectionTol = 0;
		/// <summary>Point spring property of the node</summary>
		public int mPointSpringProp = 0;
		/// <summary>Mass property of the node</summary>
		public int mMassProperty = 0;
		/// <summary>
		/// Constructor requiring no parameters
		/// </summary>
		public StructNodeAttributes()
		{
		}
		/// <summary>
		/// Create a new instance based on the attributes of the input
		/// </summary>
		public StructNodeAttributes(StructNodeAttributes atts)
		{
			mCol = atts.Color;
			mRestraint = atts.mRestraint;
			mSpringStiff = atts.mSpringStiff;
			mPointSpringProp = atts.mPointSpringProp;
			// Color and Name properties read the same fields as mCol and mName.
			mName = atts.Name;
			mAxis = atts.mAxis;
			mLowID = atts.mLowID;
			mDetectionTol = atts.mDetectionTol;
			mMassProperty = atts.mMassProperty;
		}
		/// <summary>
		/// mDetectionTol keeps its default of 0 here; use the overload that takes tol to set it.
		/// </summary>
		internal StructNodeAttributes(Color col, StructNodeRestraint restraint, StructNodeSupport spring, string name, int axis, int lowID)
		{
			mCol = col;
			mRestraint = restraint;
			mSpringStiff = spring;
			mName = name;
			mAxis = axis;
			mLowID = lowID;
		}
		internal StructNodeAttributes(Color col, StructNodeRestraint restraint, StructNodeSupport spring, string name, int axis, int lowID, double tol)
		{
			mCol = col;
			mRestraint = restraint;
			mSpringStiff = spring;
			mName = name;
			mAxis = axis;
			mLowID = lowID;
			mDetectionTol = tol;
		}
		/// <summary>
		/// Get or set the Color
		/// </summary>
		public Color Color { get { return mCol; } set { mCol = value; } }
		/// <summary>
		/// Get or set the constraint applied along a particular axis to account for nodes offset from a beam
		/// </summary>
		public int ConstraintAxis { get { return mAxis; } set { mAxis = value; } }
		/// <summary>
		/// Get or set the node name
		/// </summary>
		public string Name { get { return mName; } set { mName = value; } }
		/// <summary>
		/// Get or set the node restraints
		/// </summary>
		public StructNodeRestraint Restraint { get { return mRestraint; } set { mRestraint = value; } }
		/// <summary>
		/// Get or set the node point spring
		/// </summary>
		public StructNodeSupport SupportStiffness { get { return mSpringStiff; } set { mSpringStiff = value; } }
		/// <summary>
		/// Get or set the node point spring property
		/// </summary>
		public int SpringProp { get { return mPointSpringProp; } set { mPointSpringProp = value; } }

	}
}
