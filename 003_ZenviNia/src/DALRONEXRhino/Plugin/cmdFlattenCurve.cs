/*
 * Registers a set of Rhino commands under fixed Ids and English names. Only ggCurveFlatten carries
 * its own logic: it duplicates each picked curve, fits a plane to the copy, projects the copy onto
 * that plane and adds the result to the active document, leaving the source curve unchanged. Every
 * other command forwards RunCommand to a single static helper and returns that helper's value,
 * usually through an explicit cast to Result. Most helpers are reached through the static import
 * of BullAntUtil and one through sdrPackPolys, and some of them receive the document.
 */
using System;

using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.DocObjects;
using Rhino.UI;

using ZenviNia.BullAnt;
using Eto.Forms;
using Rhino.DocObjects.Tables;
using static ZenviNia.BullAnt.BullAntUtil;

namespace ZenviNia.DALRONEXRhino.Plugin
{
  public class cmdFlattenCurve : Rhino.Commands.Command
  {
        /// <summary>
        /// Rhino identifies a command by this Guid, so it must stay unique across the plug-in and
        /// unchanged once in use; the same holds for every Id below, while EnglishName is what the
        /// user types.
        /// </summary>
        public override System.Guid Id  {get { return new System.Guid("{7EE3E6AC-B63E-4274-8CA4-CD1E5E0C8516}");}}
        public override string EnglishName { get { return "ggCurveFlatten"; } }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            GetObject go = new GetObject();
            go.GeometryFilter = ObjectType.Curve;
            go.SetCommandPrompt("Select Curves to make planar duplicates");
            // GetMultiple(1, 0) requires at least one curve and sets no upper limit on how many
            // may be picked.
            go.GetMultiple(1, 0);
            // A cancelled or failed pick ends the command with that same result, before any curve
            // is touched.
            if (go.CommandResult() != Result.Success) return go.CommandResult();
            // This initial value is never read; TryGetPlane overwrites it for each curve.
            Plane plane = new Plane();
            int num = go.ObjectCount;
            for (int i = 0; i < num; i++)
            {
                // Duplicating keeps the picked document curve untouched; only the copy is
                // projected and added.
                Curve crv = go.Object(i).Curve().DuplicateCurve();
                // The tolerance of 10000 model units lets curves that stray well out of a single
                // plane still yield a fitted plane, so they are flattened rather than rejected; a
                // curve for which no plane is found is skipped without a message.
                if (crv.TryGetPlane(out plane,10000))
                {
                    // PlanarProjection moves each point of the copy straight onto the fitted plane
                    // along its normal; for example, a point 3 units above the plane lands on it
                    // at the same in-plane position.
                    Transform x2 = Transform.PlanarProjection(plane);
                    crv.Transform(x2);
                    // The flattened copy is added to RhinoDoc.ActiveDoc rather than the doc
                    // argument, with default attributes, so it lands on the current layer.
                    RhinoDoc.ActiveDoc.Objects.AddCurve(crv);
                }
            }
            // Success is returned even when no curve yielded a plane and nothing was added.
            return Result.Success;
        }
    }
    /// <summary>
    /// Forwards to curveZigZag and returns its value directly, with no cast.
    /// </summary>
    public class cmdZigCurves : Rhino.Commands.Command
    {
        public override System.Guid Id { get { return new System.Guid("{C5D7A3A1-CD59-47c5-805E-BA9E0E733060}"); } }
        public override string EnglishName { get { return "ggCurveZigZag"; } }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            return curveZigZag();
        }
    }
    public class cmdPl2Pc : Rhino.Commands.Command
    {
        public override System.Guid Id { get { return new System.Guid("{3893E7D1-AF0A-4250-8CA2-528C2D85B9FE}"); } }
        public override string EnglishName { get { return "ggPolylineToPolyCurve"; } }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // The helper's return value is cast to Result, so it must map onto a Result member;
            // the commands that follow use the same cast pattern.
            return (Result)polylineToPolycurve();
        }
    }
    /// <summary>
    /// Passes the command's document through to alignEdge.
    /// </summary>
    public class alignEdges : Rhino.Commands.Command
    {
        public override System.Guid Id { get { return new System.Guid("{4864B615-46BE-4F15-9F6D-A24A2FF1F75A}"); } }
        public override string EnglishName { get { return "ggAlignEdge"; } }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            return (Result)alignEdge(doc);
        }
    }

    public class cmdMovePointsToCurve : Rhino.Commands.Command
    {
        public override System.Guid Id { get { return new System.Guid("{68FF6994-53FD-4856-99E0-D958BAD0A9DF}"); } }
        public override string EnglishName { get { return "ggUtilMovePointsToCurve"; } }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            return (Result)pointsToCurveSpaced();
        }
    }
    public class cmdMovePointsToCurvesNear : Rhino.Commands.Command
    {
        public override System.Guid Id { get { return new System.Guid("{4A3BEA22-7627-4d5c-A0FB-188290202AE8}"); } }
        public override string EnglishName { get { return "ggUtilMovePointsToNearestOnCurve"; } }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            return (Result)pointsToCurveNearest();
        }
    }
    public class cmdMatchPoints : Rhino.Commands.Command
    {
        public override System.Guid Id { get { return new System.Guid("{06B4D186-2B15-4c12-B1C8-58BF874119F9}"); } }
        public override string EnglishName { get { return "ggUtilMatchClosestPoint"; } }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            return (Result)pointsToPointSetNearest();
        }
    }
    public class cmdPointSetMinGap : Rhino.Commands.Command
    {
        public override System.Guid Id { get { return new System.Guid("{8672EBF5-0094-4ab7-A971-E80271090CC9}"); } }
        public override string EnglishName { get { return "ggPointsClosestGap"; } }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            return (Result)pointsClosestGap();
        }
    }
    public class cmdShearLinePoints : Rhino.Commands.Command
    {
        public override System.Guid Id { get { return new System.Guid("{F2371A0C-7976-4959-A6E7-89205E336795}"); } }
        public override string EnglishName { get { return "ggShearLinePoints"; } }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            return (Result)pointsLineShear(doc);
        }
    }
    /// <summary>
    /// Style.Hidden keeps the command out of command-line autocomplete, although it can still be
    /// run by typing its full English name; the same applies to the next three commands.
    /// </summary>
    [CommandStyle(Style.Hidden)]
    public class cmdImportPointCloud : Rhino.Commands.Command
    {
        public override System.Guid Id { get { return new System.Guid("{2586F6AD-F1FE-4a35-A435-AEB614570C64}"); } }
        public override string EnglishName { get { return "ggPC"; } }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            return (Result)importPointCloud();
        }
    }
    [CommandStyle(Style.Hidden)]
    public class cmdSrfTri : Rhino.Commands.Command
    {
        public override System.Guid Id { get { return new System.Guid("{2E01DE32-CAD3-4da5-ACC4-31E649CB2466}"); } }
        public override string EnglishName { get { return "ggqq"; } }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            return (Result)srfTriangulate();
        }
    }
    [CommandStyle(Style.Hidden)]
    public class cmdSrfSphTri : Rhino.Commands.Command
    {
        public override System.Guid Id { get { return new System.Guid("{3EB921B1-EDB9-4d32-87AA-ED5961D8F8EC}"); } }
        public override string EnglishName { get { return "ggqw"; } }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            return (Result)srfSphereIntersect();
        }
    }
    [CommandStyle(Style.Hidden)]
    public class cmdSrfSphTri2 : Rhino.Commands.Command
    {
        public override System.Guid Id { get { return new System.Guid("{AFA2A3C8-F421-4102-8904-D2756372A0F7}"); } }
        public override string EnglishName { get { return "ggqe"; } }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            return (Result)srfSphereSphereIntersect();
        }
    }
    public class cmdSelectIntersectManyWithSingle : Rhino.Commands.Command
    {
        public override System.Guid Id { get { return new System.Guid("{263A62F7-DB1E-426c-9315-D56335530C7F}"); } }
        public override string EnglishName { get { return "ggSelectIntersectManySrfWithSingle"; } }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            return (Result)selectIntersectManyWithSingle(doc);
        }
    }
    /// <summary>
    /// The Id is written without braces, which System.Guid parses the same as the braced form; the
    /// user types ggSplitBrepsByBreps, not the class name.
    /// </summary>
    public class cmdSplitEdgesByBrepVertex : Rhino.Commands.Command
    {
        public override System.Guid Id { get { return new System.Guid("979D3D1B-9034-4773-B2DB-C7F60149FEEC"); } }
        public override string EnglishName { get { return "ggSplitBrepsByBreps"; } }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            return (Result)splitBrepEdgesByBreps(doc);
        }
    }
    public class cmdIntersectManyWithSingle : Rhino.Commands.Command
    {
        public override System.Guid Id { get { return new System.Guid("{5D203064-A9FB-4fb8-B159-453F21A3F161}"); } }
        public override string EnglishName { get { return "ggIntersectManySrfWithSingle"; } }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            return (Result)intersectManySrfWithSingle(doc);
        }
    }
    /// <summary>
    /// Unlike its neighbours, this command calls packPolys on sdrPackPolys rather than a
    /// BullAntUtil member.
    /// </summary>
    public class cmdPackPolys : Rhino.Commands.Command
    {
        public override System.Guid Id { get { return new System.Guid("{38C22A94-E293-4631-B844-54F91FE468A4}"); } }
        public override string EnglishName { get { return "ggPackPolygons"; } }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            return (Result)sdrPackPolys.packPolys();
        }
    }
    public class cmdVoronoi : Rhino.Commands.Command
    {
        public override System.Guid Id { get { return new System.Guid("{E31A97F8-C092-4042-8DA7-E86B60D80458}"); } }
        public override string EnglishName { get { return "ggVoronoiRandom"; } }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            return (Result)voronoiRandom();
        }
    }
    public class cmdSurfaceRandomPoints : Rhino.Commands.Command
    {
        public override System.Guid Id { get { return new System.Guid("{F64D2677-DF56-4dc3-9CC5-10FF2E5C4B3E}"); } }
        public override string EnglishName { get { return "ggSrfRandomPoints"; } }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            return (Result)srfRandomPoints();
        }
    }
    /// <summary>
    /// GenerateGeodesicDome is returned without a cast, so its value is already a Result.
    /// </summary>
    public class cmdGeodesicDome : Rhino.Commands.Command
    {
        public override System.Guid Id { get { return new System.Guid("{5BF1AF20-C143-4531-A252-2A8539D0AB63}"); } }
        public override string EnglishName { get { return "ggGeoDesicDome"; } }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            return GenerateGeodesicDome();
        }
    }
    /// <summary>
    /// Calls convertExtrusions through its fully qualified name even though BullAntUtil is
    /// statically imported, and passes the document through.
    /// </summary>
    public class cmdConvertToExtrusions : Rhino.Commands.Command
    {
        public override System.Guid Id { get { return new System.Guid("{FF2F8D61-7D08-4a61-9C87-FA24EB4518E3}"); } }
        public override string EnglishName { get { return "ggConvertToExtrusion"; } }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            return ZenviNia.BullAnt.BullAntUtil.convertExtrusions(doc);
        }
    }
}
