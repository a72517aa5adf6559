// Stand-in for the visual-programming add-on (Grasshopper.dll): assembly marker.
namespace Grasshopper { internal static class StandInInfo { } }
