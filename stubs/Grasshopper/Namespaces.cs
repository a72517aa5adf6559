// Stand-in for the add-on: namespaces the plug-in imports without using anything from them.
namespace GH_IO
{
    internal static class NamespaceMarker { }
}

namespace Grasshopper.Kernel.Expressions
{
    internal static class NamespaceMarker { }
}

namespace Grasshopper.Kernel.Geometry
{
    internal static class NamespaceMarker { }
}

namespace Grasshopper.Kernel.Parameters.Hints
{
    internal static class NamespaceMarker { }
}

namespace Grasshopper.Kernel.Special
{
    internal static class NamespaceMarker { }
}

namespace Grasshopper.Kernel.Types.Transforms
{
    internal static class NamespaceMarker { }
}

namespace Grasshopper.Kernel.Undo
{
    internal static class NamespaceMarker { }
}
