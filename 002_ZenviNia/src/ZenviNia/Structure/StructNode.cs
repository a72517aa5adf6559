/*
 * Represents a node of the structural model. Coordinates holds the position in model units, while
 * Point converts it on the fly through SolviFen's CAD scale factors. The node keeps the lines that
 * meet it as a set and the ids of connected elements as a list, and FindElement resolves those ids
 * through the owning model's Database. Nodes can be built from "ND" text records, copied with
 * their restraint and support duplicated, updated from attribute objects, and written out as
 * comma-separated restraint and support text.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.DocObjects;
using Rhino.Display;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using System.Xml.Schema;

namespace ZenviNia.Structure
{
    /// <summary>
    /// Node of the structural model; Coordinates hold model units and Point converts to and from
    /// CAD units through the SolviFen scale factors.
    /// </summary>
    public class StructNode : StructMergeableGeometry, IStructNode
    {
        #region Fields
        internal StructNodeRestraint RestraintData;
        internal StructNodeSupport SupportData;
        internal int ConstraintAxis;
        /// <summary>
        /// Because this is a set, adding the same line twice does nothing, and AddLine then returns
        /// false.
        /// </summary>
        internal HashSet<StructLine> Lines = new HashSet<StructLine>();
        internal HashSet<StructLine> mCurvesConnected => Lines;
        #endregion
        #region Properties

        /// <summary>
        /// Returns the first connected line that has nodeId as an endpoint. HashSet enumeration
        /// order is not defined, so when several lines match, any one of them may be returned. Null
        /// entries are skipped.
        /// </summary>
        internal StructLine FindLine(int nodeId)
        {
            foreach (StructLine line in Lines)
            {
                if (line == null) continue;
                if (line.HasEndpointIndex(nodeId))
                    return line;
            }
            return null;
        }

        internal bool AddLine(StructLine a)
        { return Lines.Add(a); }
        internal bool connectCurve(StructLine a) { return AddLine(a); }
        internal bool RemoveLine(StructLine a)
        { return Lines.Remove(a); }
        internal bool disconnectCurve(StructLine a) { return RemoveLine(a); }

        internal int SpringProperty = 0;
        /// <summary>
        /// AddElementId keeps this list free of duplicates, and its order decides which element
        /// FindElement returns first.
        /// </summary>
        internal List<int> ElementIds = new List<int>();
        internal List<int> mElementsConnected => ElementIds;
        // Ids of elements oriented by this node.
        internal List<int> ReservedIds = new List<int>();
        internal List<int> mElementsOriented => ReservedIds;
        internal int Status2 = 0;
        // Reference count of the node (older name).
        internal int mGHRefs { get => Status2; set => Status2 = value; }
        internal bool IsLocked2 = false;

        /// <summary>Point of Node</summary>
        public Point3d Point
        {
            // Reading scales model units to CAD units and writing scales them back. With a to-CAD
            // factor of 1000, a coordinate of (1, 2, 0) reads as (1000, 2000, 0). A written point
            // reads back the same only if the two factors are reciprocal.
            get { return Coordinates * SolviFen.SolviFen.mScaleToCAD; }
            set { Coordinates = value * SolviFen.SolviFen.mScaleFromCAD; }
        }
        protected Point3d mPt = new Point3d();
        internal virtual Point3d Coordinates { get { return mPt; } set { mPt = value; } }
        // Older name of Coordinates (model units).
        internal Point3d mPoint { get => Coordinates; set => Coordinates = value; }
        internal StructureModel mModel { get => model; set => model = value; }

        /// <summary>Restraint of node</summary>
        public StructNodeRestraint Restraint { get { return RestraintData; } set { RestraintData = value; } }
        internal StructNodeRestraint mRestraint { get => RestraintData; set => RestraintData = value; }
        /// <summary>Support Stiffness of node</summary>
        public StructNodeSupport Support { get { return SupportData; } set { SupportData = value; } }
        #endregion
        internal StructNode(IStructNode destObj) : base(destObj)
        {       
            // Assigning through Point treats the source point as CAD units and converts it to
            // model units.
            Point = destObj.Point;
        }

        #region Constructors
        internal StructNode(StructNode src) : base(src)
        {
            // Copies the backing field directly, bypassing the virtual Coordinates setter.
            // Restraint and support are duplicated so the copy never shares them with the source,
            // while the line set and element ids start empty.
            mPt = src.mPt;
            if (src.RestraintData != null)
                RestraintData = src.RestraintData.Duplicate();
            if (src.SupportData != null)
                SupportData = src.SupportData.Duplicate();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StructNode" /> class.
        /// </summary>
        public StructNode() : base() { }
        internal StructNode(int id, Point3d pt) : base(id) { Coordinates = new Point3d(pt.X, pt.Y, pt.Z); }
        internal StructNode(int id, string name, Point3d pt) : this(id, pt) { label = name; }
        internal StructNode(int id) : this(id, new Point3d()) { }
        /// <summary>
        /// This constructor does not chain to the id-only one. It sets objectId directly and takes
        /// pt as model units, not CAD units.
        /// </summary>
        internal StructNode(int id, Point3d pt, int constraintAxis, StructNodeRestraint restraint, StructNodeSupport support)
        {
            objectId = id;
            Coordinates = pt;
            if (restraint != null)
                RestraintData = restraint.Duplicate();
            if (support != null)
                SupportData = support.Duplicate();
            ConstraintAxis = constraintAxis;
        }
        #endregion

        /// <summary>
        /// Null attributes change nothing. Name, restraint and support are taken only when present,
        /// and the spring property only when it is greater than 0. Colour and constraint axis are
        /// always overwritten.
        /// </summary>
        internal void ApplyAttributes(StructNodeAttributes a)
        {
            if (a == null)
                return;
            if (!String.IsNullOrEmpty(a.Name))
            {
                // Line breaks become spaces so the label stays on one line, and "A\r\nB" becomes
                // "A  B" with two spaces.
                label = a.Name.Replace("\n", " ");
                label = label.Replace("\r", " ");
            }
            if (a.Restraint != null)
                RestraintData = a.Restraint.Duplicate();
            if (a.SpringProp > 0)
                SpringProperty = a.SpringProp;
            if (a.SupportStiffness != null)
                SupportData = a.SupportStiffness.Duplicate();
            colour = a.Color;
            ConstraintAxis = a.ConstraintAxis;
        }

        internal static StructNode Parse(StructureAnalysisModel m, string str)
        { List<string> arrText = getFields(str); return ParseFields(m, arrText); }
        internal static StructNode ParseFields(StructureAnalysisModel a, List<string> b)
        { return ParseFieldsScaled(a, b, 1, 1); }
        /// <summary>
        /// The record must start with "ND" in any case, or null is returned. Field 1 is the id and
        /// fields 2–4 are x, y, z, each multiplied by length. For ["ND", "5", "1.5", "0", "2"] and
        /// length 1000, the node gets id 5 at (1500, 0, 2000). A matching record needs at least
        /// five fields.
        /// </summary>
        internal static StructNode ParseFieldsScaled(StructureAnalysisModel a, List<string> arrText, double length, double k)
        {
            if (arrText != null)
            {
                do
                {
                    if (string.Compare(arrText[0], "ND", true) != 0)
                        break;
                    int id = int.Parse(arrText[1]);
                    StructNode structNode = new StructNode(id);
                    structNode.Coordinates = new Point3d(double.Parse(arrText[2], valleBex.CurrentNumberFormat) * length, double.Parse(arrText[3], valleBex.CurrentNumberFormat) * length, double.Parse(arrText[4], valleBex.CurrentNumberFormat) * length);
                    return structNode;
                }
                while (false);
                return null;
            }
            return null;
        }

        /// <summary>
        /// Writes the six degrees of freedom in the order X, Y, Z, XX, YY, ZZ, with "1" for
        /// restrained and "2" for free. X, Y, Z fixed with free rotations gives "1,1,1,2,2,2", and
        /// a missing restraint gives an empty string.
        /// </summary>
        protected string restraintToString()
        { return RestraintData == null ? "" : (RestraintData.X ? "1" : "2") + "," + (RestraintData.Y ? "1" : "2") + "," + (RestraintData.Z ? "1" : "2") + "," + (RestraintData.XX ? "1" : "2") + "," + (RestraintData.YY ? "1" : "2") + "," + (RestraintData.ZZ ? "1" : "2"); }
        /// <summary>
        /// Uses the same order as restraintToString, with each stiffness formatted by
        /// valleBex.CurrentNumberFormat, and returns an empty string when no support is set.
        /// </summary>
        protected string supportToString() { return SupportData == null ? "" : SupportData.X.ToString(valleBex.CurrentNumberFormat) + "," + SupportData.Y.ToString(valleBex.CurrentNumberFormat) + "," + SupportData.Z.ToString(valleBex.CurrentNumberFormat) + "," + SupportData.XX.ToString(valleBex.CurrentNumberFormat) + "," + SupportData.YY.ToString(valleBex.CurrentNumberFormat) + "," + SupportData.ZZ.ToString(valleBex.CurrentNumberFormat); }
        /// <summary>
        /// A compact form with no separators in the same order, so the pinned example above becomes
        /// "TTTFFF". A null argument throws because it is dereferenced.
        /// </summary>
        private string RestraintFlags(StructNodeRestraint a) { return (a.X ? "T" : "F") + (a.Y ? "T" : "F") + (a.Z ? "T" : "F") + (a.XX ? "T" : "F") + (a.YY ? "T" : "F") + (a.ZZ ? "T" : "F"); }
        /// <summary>
        /// Only translations count, so a node restrained only in XX, YY or ZZ returns false.
        /// </summary>
        internal bool IsRestrained()
        { return RestraintData != null && (RestraintData.X || RestraintData.Y || RestraintData.Z); }

        /// <summary>
        /// Returns false and leaves the list unchanged when the id is already present.
        /// </summary>
        internal bool AddElementId(int a)
        {
            if (!ElementIds.Contains(a))
                ElementIds.Add(a);
            else
                return false;
            return true;
        }
        internal bool connectElement(int a) { return AddElementId(a); }
        internal bool RemoveElementId(int a)
        { return ElementIds.Remove(a); }

        /// <summary>
        /// Looks up each connected element id in the model's element table and returns the first
        /// element, in ElementIds order, that also contains otherNodeId. Null table entries are
        /// skipped, and null is returned when nothing matches.
        /// </summary>
        internal Elements.StructElem FindElement(int otherNodeId)
        {
            foreach (int i in ElementIds)
            {
                Elements.StructElem ele = model.Database.Elements[i];
                if (ele == null)
                    continue;
                if (ele.ContainsNode(otherNodeId))
                    return ele;
            }
            return null;
        }
        internal Elements.StructElem isConnectedTo(int otherNodeId) { return FindElement(otherNodeId); }
    }
}
