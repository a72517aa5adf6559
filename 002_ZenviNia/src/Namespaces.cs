// Project code: namespaces that files import with `using` but take nothing from, one empty marker type each.

namespace ZenviNia.Extract { internal static class ExtractNamespace { } }
namespace ZenviNia.Exchange { internal static class ExchangeNamespace { } }
namespace ZenviNia.Utility { internal static class UtilityNamespace { } }
namespace ZenviNia.Utilities { internal static class UtilitiesNamespace { } }
namespace ZenviNia.Generic { internal static class GenericNamespace { } }
namespace ZenviNia.GGSystemUtil { internal static class GGSystemUtilNamespace { } }
namespace ZenviNia.RURhino { internal static class RURhinoNamespace { } }
namespace ZenviNia.Structure.Result { internal static class ResultNamespace { } }
namespace ZenviNia.Structure.Load { internal static class LoadNamespace { } }
namespace ZenviNia.Structure.Materials { internal static class MaterialsNamespace { } }
namespace ZenviNia.Structure.Featureless { internal static class FeaturelessNamespace { } }
namespace bullant.hd { internal static class HdNamespace { } }
namespace bullant.Properties { internal static class PropertiesNamespace { } }
namespace IM { internal static class IMNamespace { } }
namespace Autodesk.DesignScript.Runtime { internal static class RuntimeNamespace { } }

/// <summary>
/// Target of StructFunctions.cs's `using IM = IndexMesh;`; nothing is taken from it.
/// </summary>
internal static class IndexMesh { }
