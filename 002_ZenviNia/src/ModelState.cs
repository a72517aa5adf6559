/*
 * Holds static shared state that the static constructor sets once: a base name, a descriptive base
 * path string and one StructureModel built with point tolerance 1e-4.
 */
using System.Xml.Serialization;
using System.Xml.Schema;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel;
using Grasshopper;
using Rhino.Geometry;
using ZenviNia.Structure;
using Grasshopper.GUI;

internal class ModelState
{
    internal static string BaseName, BasePath;
    internal static StructureModel CurrentModel;
    static ModelState()
    {
        BaseName = "REFERENCE";
        BasePath = "This file determines colors for structural objects";
        CurrentModel = new StructureModel(1e-4);
    }
}
