// Build-wide aliases: names the files use for namespaces and nested types that are not in their scope.
global using PolyHedron = ZenviNia.Tools.PolyHedron;
global using Geodesic = ZenviNia.Tools.Geodesic;
global using Truss = ZenviNia.Structure.Truss;
global using ggUtility = ZenviNia;
global using AXIS = ZenviNia.Structure.Elements.StructElem.OrientationAxis.AXIS;
