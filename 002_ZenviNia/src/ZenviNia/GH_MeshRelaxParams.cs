/*
 * Wraps a MeshRelaxParams value as Grasshopper goo so it can travel between component parameters.
 * The wrapper always reports itself valid and shows the value's own ToString text. Its Read and
 * Write store nothing in the document.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace ZenviNia
{
    public class GH_MeshRelaxParams : GH_Goo<ZenviNia.Geometry.MeshRelaxParams>
    {
        public GH_MeshRelaxParams() : base() { }
        public GH_MeshRelaxParams(ZenviNia.Geometry.MeshRelaxParams t) : base(t) { }
        public GH_MeshRelaxParams(GH_MeshRelaxParams t) : base(t) { }
        public override string ToString()
        {
            return Value.ToString();
        }

        /// <summary>
        /// Returns this same instance rather than a copy, so every holder of the duplicate shares
        /// one MeshRelaxParams value.
        /// </summary>
        public override IGH_Goo Duplicate()
        {
            return this;
        }

        public override bool IsValid
        {
            get { return true; }
        }

        public override string TypeDescription
        {
            get
            {
                return "Mesh Relaxation Parameters";
            }
        }

        public override string TypeName
        {
            get
            {
                return "Relax Mesh Parameters";
            }
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {

            return true;
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {

            return true;
        }       
    }
}
