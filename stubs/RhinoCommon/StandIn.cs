namespace Rhino { internal static class StandInInfo { } }
