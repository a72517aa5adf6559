/*
 * Groups drawing, meshing, packing, licence and naming options as public fields of an appSettings
 * subclass, each starting from its initializer value. Unlike MelmeBexCatalogue, its constructor
 * only runs the base constructor and does not itself read or write a settings file.
 */
namespace ZenviNia
{
    public class ggStructDrawRhinoOptions : appSettings
    {
        public bool elemDefaultOrientation = true, pointsOnCurveIncludeEnds = false, bMeshInflateDraw = true, bMeshSmoothLocal = true, bMeshSmoothEqLengths = true, bPolyBox = false, bSuppressLicense = false, bMergeAdjacent = true, bSectionFillets = true, bCap = true, bDOT = true, detectExtrusion = true, bGrasshopperLicense = false;
        public bool bSectBrep = true, bPolyWorld = true;
        public int indexInsertionPoint = 1, daysLicenceLeft = 8, iMeshSmoothLoop = 20, iMeshResizeLoops = 5, iMeshMinSizeRedrawRate = 1, iPackPoly = 0, iPackArr = 0, iPackNature = 0, locAxis = 1;
        /// <summary>
        /// dMeshInflatePressure starts at 1.0 * 1000, which is 1000.
        /// </summary>
        public double elemOrientAngle = 0, threadDiam = 0.016, threadPitch = 0.002, dcoincPointTol = 0.001, dMaxMoveNode = 1.0, dMeshInflatePressure = 1.0 * 1000, dMeshSmoothEdgeRatio = 0.2, dMeshMinSurfaceRefreshRate = 10, dMeshEdgeSize = 1.0, dDistFromSrf = 1.0, dPackPolySize = 20, dPl2PcAng = 15.0, dPl2PCTol = 0.0, offsetClipPlane = 1.0;
        public string strSectDesc = "1x+axes+x+y+z+profilename1xsuffix", strNamePrefix = "", OwnerRole = "Structural Engineer", MappingFilenameMaterials = "", MappingFilenameProfiles = "";
        /// <summary>
        /// Each options object starts with its own new CatalogueIndex instance rather than a shared
        /// one.
        /// </summary>
        public SectionCatalogue.CatalogueIndex lastUsed = new SectionCatalogue.CatalogueIndex();

        public ggStructDrawRhinoOptions() : base()
        {
        }
    }
}
