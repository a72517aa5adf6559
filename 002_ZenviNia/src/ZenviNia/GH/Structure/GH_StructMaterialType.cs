/*
 * Grasshopper value for a structural material type, passing UNDEF to GH_SSIEnum when no type is
 * given.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using ZenviNia.Structure;

namespace ZenviNia.GH.Structure
{
    public class GH_StructMaterialType : GH_SSIEnum<StructMaterial.MaterialTypes>
    {
        public GH_StructMaterialType() : base(StructMaterial.MaterialTypes.UNDEF)
        { }
        public GH_StructMaterialType(StructMaterial.MaterialTypes mat) : base(mat)
        {}
    }
}
