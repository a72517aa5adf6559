using System.Collections.Generic;

using RH = Rhino; 
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

using Grasshopper.Kernel.Types;

using IM;
using ZenviNia.Structure;
using ZenviNia.Ifc;

namespace ZenviNia.GH.BullAnt
{
    internal class MelmeBexGH
    {
        /// <summary>
        /// Converts geometric goo to RhinoCommon geometry, trying point, then curve, then Brep;
        /// null entries and items that cast to none of these are dropped, so the result can be
        /// shorter than the input.
        /// </summary>
        internal static List<GeometryBase> convertGoo(List<IGH_GeometricGoo> gg)
        {
            int num = gg.Count;
            List<GeometryBase> geo = new List<GeometryBase>();
            for (int i = 0; i < num; i++)
            {   IGH_GeometricGoo subg = gg[i];
                if (subg != null)
                {   if (subg.CastTo(out Point3d pt)) geo.Add(new Point(pt));
                    else if(subg.CastTo(out Curve cv)) geo.Add(cv);
                    else if(subg.CastTo(out Brep bp)) geo.Add(bp);
            }   }
            return geo;
        }
    }
    /// <summary>
    /// Material settings for inflation; the default is E 1000, Poisson's ratio 0.25 and density 0.
    /// </summary>
    internal class InflateParams
    {
        internal double mE;
        internal double mPoissons;
        internal double mDensity;
        internal InflateParams() { mE = 1000; mPoissons = 0.25; mDensity = 0; }
        internal InflateParams(double E, double poissons, double density) { mE = E; mPoissons = poissons; mDensity = density; }
    }
    /// <summary>
    /// Canvas wrapper for InflateParams; it casts to nothing, and Read always reports failure, so a
    /// value written to a file is not restored on load.
    /// </summary>
    internal class GH_InflateParams:GH_Goo<InflateParams>
    {
        public GH_InflateParams(): base(new InflateParams()) {}
        internal GH_InflateParams(InflateParams p) { Value = p; }
        /// <summary>
        /// The copy shares the same InflateParams instance rather than cloning it, so Duplicate
        /// does not isolate edits to the fields.
        /// </summary>
        internal GH_InflateParams(GH_InflateParams r){ Value = r.Value; }
        public override bool CastTo<T>(ref T target)
        {   target = default(T);
            return false;
        }
        public override string ToString() { return Value != null? Value.ToString():""; }
        public override IGH_Goo Duplicate() { return new GH_InflateParams(this); }
        public override bool IsValid { get { return Value != null; } }
        public override string TypeDescription { get { return "InflateParams"; } }
        public override string TypeName { get { return "InflateParams"; } }
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {   
            return false;
        }
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // Only the ToString text is stored, under the "InflateParams" key of a "ReferenceData"
            // chunk.
            GH_IO.Serialization.GH_IWriter gh_IWriter = writer.CreateChunk("ReferenceData");
            gh_IWriter.SetString("InflateParams", ToString());
            return true;
        }
    }
}
