/*
 * Holds two string constants and one shared StructureModel in the static field mModel, created
 * with 0.0001.
 */
using System;
using Grasshopper.Kernel.Data;
using ZenviNia.Structure.Elements;

namespace ZenviNia.Structure
{
  internal class StructModel
  {
    internal static String mSSI3DREP = "SSI3DREP";
    internal static String mSSI3D = "SSI3D";

    public StructModel()
    {
    }

    internal static StructureModel mModel = new StructureModel(0.0001);

  }
}
