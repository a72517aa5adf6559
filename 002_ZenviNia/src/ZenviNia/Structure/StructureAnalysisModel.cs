/*
 * Extends the base structure model with job information, enable and dirty flags, an element
 * counter and bake options, and can turn a list of curves into two-node elements. The Database
 * matches each curve's endpoints to existing nodes within a tolerance or creates new ones. Each
 * element keeps its curve as its axis.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rhino.Geometry;
using Grasshopper.Kernel;
using System.Xml.Serialization;
using System.Xml.Schema;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.Geometry.Intersect;
using ZenviNia.Structure;
using Rhino;
using Grasshopper.Kernel.Types;
using ZenviNia.Structure.Elements;
using ZenviNia.SectionCatalogue;
using ZenviNia.Ifc;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using Grasshopper;



namespace ZenviNia.Structure
{
    #region Structure Model
    public class StructureAnalysisModel : StructureModel
    {
        /// <summary>
        /// The parameterless model uses a point tolerance of 1e-3.
        /// </summary>
        internal StructureAnalysisModel() : this(1e-3) { }
        public class ModelInformation
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private string mTitle = "", mSubTitle = "", mJobNumber = "";
            public string Title { get => mTitle; set => mTitle = value; }
            public string SubTitle { get => mSubTitle; set => mSubTitle = value; }
            public string JobNumber { get => mJobNumber; set => mJobNumber = value; }
        }
        internal ModelInformation Information = new ModelInformation();
        internal StructureIndex cfi => Database;
        internal bool IsEnabled = true;
        internal bool IsDirty = false;
        internal int ElementCounter = 1;
        /// <summary>
        /// The base constructor already stores s as the Database point tolerance, and SetTolerance
        /// then applies the same value.
        /// </summary>
        internal StructureAnalysisModel(double s) : base(s) { Database.SetTolerance(s); }

        public class BakeOptions
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private bool mComBake = false;
            public bool ComBake { get => mComBake; set => mComBake = value;}
                public bool BakeAll = true, NewFile = true;
            public string DocumentPath = "", TemplatePath = "";
            public bool PlaceInClipboard = false;
            internal System.Text.StringBuilder ClipboardBuilder = null;
            internal System.Text.StringBuilder OutputBuilder = new StringBuilder();
            public BakeOptions() { }
            /// <summary>
            /// Tbl decides whether a clipboard builder exists at all, and LC sets BakeAll.
            /// PlaceInClipboard and both paths keep their defaults.
            /// </summary>
            internal BakeOptions(bool ComBk, bool NF, bool Tbl, bool LC)
            {
                ComBake = ComBk;
                if (Tbl)
                    ClipboardBuilder = new System.Text.StringBuilder();
                NewFile = NF;
                BakeAll = LC;
                OutputBuilder = new StringBuilder();
            }
            /// <summary>
            /// Copies flags and paths but gives the copy fresh, empty builders. A clipboard builder
            /// is created only when the source has one, and its text is not carried over.
            /// </summary>
            public BakeOptions(StructureAnalysisModel.BakeOptions options)
            {
                ComBake = options.ComBake;
                PlaceInClipboard = options.PlaceInClipboard;
                NewFile = options.NewFile;
                BakeAll = options.BakeAll;
                if (options.ClipboardBuilder != null)
                    ClipboardBuilder = new System.Text.StringBuilder();
                OutputBuilder = new StringBuilder();
                DocumentPath = options.DocumentPath;
                TemplatePath = options.TemplatePath;
            }
        }

        internal bool ImportCurves(List<Curve> crv, bool bKeepDuplicate, double dblTol)
        {
            double t = dblTol;
            // Only a negative tolerance is replaced by 1e-3, so a tolerance of 0 is passed on as
            // is.
            if (dblTol < 0)
                t = 1e-3;
            // i is passed by reference to every node lookup, so its value carries across both
            // endpoints and all curves. j numbers new elements from 1 and advances only when an
            // element is created.
            int n = crv.Count, i = 1, j = 1;
            for (int c = 0; c < n; c++)
            {
                Curve curve = crv[c];
                Point3d ptt = curve.PointAtStart;
                bool b = false;
                StructNode n1 = Database.FindOrCreateNodeWithTolerance(ptt, ref i, t, out b);
                ptt = curve.PointAtEnd;
                StructNode n2 = Database.FindOrCreateNodeWithTolerance(ptt, ref i, t, out b);
                // With bKeepDuplicate set, a curve is skipped when the start node already lists an
                // element that contains the end node. Without it, every curve becomes an element.
                if (bKeepDuplicate && n1.FindElement(n2.objectId) != null)
                    continue;
                StructElem rl = Elements.StructElem.cwr(j++);
                rl.nodeIds = new int[] { n1.objectId, n2.objectId };
                rl.mAxisCurve = curve;
                Database.AddElement(rl);
            }
            // The result is true no matter how many curves were skipped, including for an empty
            // list.
            return true;
        }
        internal bool addElemsFromCurves(List<Curve> crv, bool bKeepDuplicate, double dblTol) { return ImportCurves(crv, bKeepDuplicate, dblTol); }
    }

    #endregion
    #region SolveOptions
    public class SolveOptions
    {
    public SolveOptions() { }
    }
    #endregion

}
