using System;
using System.Collections.Generic;
using System.Linq;

#if (RHINO_COMPUTE)
using RH_C = Rhino;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
#else
    
using RH_C = Rhino.Commands;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
#if (!GRASSHOPPER)
using Autodesk.DesignScript.Runtime;
#endif
#endif

#if (GRASSHOPPER)
using Rhino;
#endif

namespace ZenviNia.Geometry
{
    internal static partial class Curves
    {
        /// <summary>
        /// Option to determine the orientation plane of a Curve
        /// </summary>
        public enum CURVEORIENTOPTION
        {
            /// <summary>
            /// Orientation Align to Z
            /// </summary>
            SURFACE,
            /// <summary>
            /// Orientation relative to Constructuion Plane
            /// </summary>
            CPLANE,
            /// <summary>
            /// Orientation relative to point location
            /// </summary>
            POINT,
            /// <summary>
            /// Orientation proportional to the projection of another curve
            /// </summary>
            INPLANE
        }

        /// <summary>
        /// Function to create the fillet for each section of the Cell
        /// </summary>
        internal partial class CellFillet
        {
            static bool filletCurveClose(ref Curve c1, double radius, double tol, Point3d ptNear, Plane pl)
            {
                double start, end;
                double intersect_start = 0.0;
                double intersect_end = 0.0;
                CurveIntersections selfIntersect = Intersection.CurveSelf(c1, tol);
                Plane planeOfFillet;
                double curveLocationAtStartPoint, curveLocationAtEndPoint, minLength, midParam, curveLocationOfPointB;
                Point3d start_pt, end_pt;
                Vector3d start_vector, end_vector;
                double angle;
                ArcCurve curveFillet;
                double filletTol;
                Curve[] filletCrvs;
                if (selfIntersect.Count > 0)
                {
                    int iKeep = 0;
                    double dist = selfIntersect[0].PointA.DistanceTo(ptNear);
                    {
                        for (int i = 1; i < selfIntersect.Count; i++)
                        {
                            double dA = selfIntersect[i].PointA.DistanceTo(ptNear);
                            if (dA < dist)
                            {
                                dist = dA;
                                iKeep = i;
                            }
                        }
                    }
                    start = selfIntersect[iKeep].ParameterA;
                    end = selfIntersect[iKeep].ParameterB; ;
                    Point3d pt = selfIntersect[iKeep].PointA;
                    c1 = c1.Trim(start, end);
                    start = c1.Domain.Min;
                    end = c1.Domain.Max;
                    if (radius == 0)
                        return true;
                    Vector3d v1 = c1.TangentAt(start);
                    Vector3d v0 = c1.TangentAt(end);
                    Vector3d dif = v1 - v0;
                    if (!dif.IsTiny(tol))
                    {
                        v1.Reverse();
                        v1.Unitize();
                        v0.Unitize();
                        double dp = Vector3d.Multiply(v1, v0);
                        Vector3d cross = Vector3d.CrossProduct(v1, v0);
                        Vector3d move = v1 + v0;
                        Point3d ptA = c1.PointAt(start);
                        LineCurve test = new LineCurve(ptA, ptA + move);
                        Curve[] offset_curves = new Curve[0];
                        intersect_start = start;
                        intersect_end = start;
                        GeometryBase[] proj = new GeometryBase[] { c1 };
                        bool testCrv = true;
                        offset_curves = test.Offset(ptA, cross, radius * dp * dp, tol, CurveOffsetCornerStyle.None);
                        if (offset_curves == null)
                            testCrv = false;
                        else
                        {
                            if (offset_curves.GetUpperBound(0) >= 0)
                            {
                                Curve offCrv = offset_curves[0];
                                testCrv = true;
                                Curve offCrvExtend = offCrv.ExtendByLine(CurveEnd.Start, proj);
                                if (offCrvExtend != null)
                                    offCrv = offCrvExtend;
                                if (offCrv == null)
                                    testCrv = false;
                                else if (!c1.ClosestPoint(offCrv.PointAtStart, out intersect_start, 2 * tol))
                                    testCrv = false;
                            }
                            offset_curves = test.Offset(ptA, cross, -radius * dp * dp, tol, CurveOffsetCornerStyle.None);
                            if (testCrv && offset_curves.GetUpperBound(0) >= 0)
                            {
                                Curve offCrv = offset_curves[0];
                                Curve offCrvExtend = offCrv.ExtendByLine(CurveEnd.Start, proj);
                                if (offCrvExtend != null)
                                    offCrv = offCrvExtend;
                                if (offCrv == null)
                                    testCrv = false;
                                else if (!c1.ClosestPoint(offCrv.PointAtStart, out intersect_end, 2 * tol))
                                    testCrv = false;
                            }
                        }
                        if (testCrv)
                        {
                            if ((intersect_start > start) && (intersect_end > start))
                            {
                                start = Math.Min(intersect_start, intersect_end);
                                end = Math.Max(intersect_start, intersect_end);
                            }
                            else if (intersect_start > start)
                            {
                                if (intersect_start - start < end - intersect_start)
                                    start = intersect_start;
                                else
                                    end = intersect_start;
                            }
                            else if (intersect_end > start)
                            {
                                if (intersect_end - start < end - intersect_end)
                                    start = intersect_end;
                                else
                                    end = intersect_end;
                            }
                        }
                        else
                        {
                            Plane pl1 = new Plane(pl.Origin, pl.ZAxis) { Origin = pt };
                            Circle cir = new Circle(pl1, radius);
                            ArcCurve cir_arc = new ArcCurve(cir);
                            CurveIntersections ci = Intersection.CurveCurve(c1, cir_arc, tol, tol);
                            if (ci.Count > 0)
                            {
                                start = ci[0].ParameterA;
                                end = ci[0].ParameterA;
                                for (int i = 1; i < ci.Count; i++)
                                {
                                    double t = ci[i].ParameterA;
                                    if (t < start)
                                        start = t;
                                    if (t > end)
                                        end = t;
                                }
                            }
                        }
                    }
                }
                else
                {
                    start = c1.Domain.Min;
                    end = c1.Domain.Max;
                }
                planeOfFillet = new Plane();
                curveLocationAtStartPoint = 0.0;
                curveLocationAtEndPoint = 0.0;
                minLength = (c1.Domain.Max - c1.Domain.Min) / 200.0;
                if (!Curve.GetFilletPoints(c1, c1, radius, start, end, out curveLocationAtStartPoint, out curveLocationAtEndPoint, out planeOfFillet) ||
                    Math.Abs(curveLocationAtStartPoint - curveLocationAtEndPoint) < minLength)
                {
                    if (!Curve.GetFilletPoints(c1, c1, radius, c1.Domain.Min + radius / 2, c1.Domain.Max - radius / 2, out curveLocationAtStartPoint, out curveLocationAtEndPoint, out planeOfFillet))
                    {
                        c1 = null;
                        return false;
                    }
                }
                midParam = c1.Domain.Mid;

                if ((curveLocationAtStartPoint > midParam && curveLocationAtEndPoint > midParam) || curveLocationAtStartPoint < midParam && curveLocationAtEndPoint < midParam)
                {
                    Curve trimmed = c1.Trim(intersect_start, intersect_end);
                    if (trimmed != null)
                    {
                        c1 = trimmed;
                        if (!Curve.GetFilletPoints(c1, c1, radius, start, end, out curveLocationAtStartPoint, out curveLocationAtEndPoint, out planeOfFillet))
                            return false;
                    }
                }
                start_pt = c1.PointAt(curveLocationAtStartPoint);
                end_pt = c1.PointAt(curveLocationAtEndPoint);
                c1 = c1.Trim(curveLocationAtStartPoint, curveLocationAtEndPoint);

                start_vector = start_pt - planeOfFillet.Origin;
                end_vector = end_pt - planeOfFillet.Origin;
                start_vector.Unitize();
                end_vector.Unitize();
                angle = Math.Acos(Vector3d.Multiply(start_vector, end_vector));
                curveFillet = new ArcCurve(new Arc(planeOfFillet, radius, angle));
                filletTol = 2.1 * tol;
                if (curveFillet.PointAtStart.DistanceTo(start_pt) < filletTol)
                {
                    if (curveFillet.PointAtEnd.DistanceTo(end_pt) > filletTol)
                        curveFillet = new ArcCurve(new Arc(planeOfFillet, radius, -angle));
                }
                else if (curveFillet.PointAtStart.DistanceTo(end_pt) < filletTol)
                {
                    if (curveFillet.PointAtEnd.DistanceTo(start_pt) > filletTol)
                        curveFillet = new ArcCurve(new Arc(planeOfFillet, radius, -angle));
                }
                else if (curveFillet.PointAtEnd.DistanceTo(start_pt) < filletTol)
                {
                    if (curveFillet.PointAtStart.DistanceTo(end_pt) > filletTol)
                        curveFillet = new ArcCurve(new Arc(planeOfFillet, radius, -angle));
                }
                else if (curveFillet.PointAtEnd.DistanceTo(end_pt) < filletTol)
                {
                    if (curveFillet.PointAtStart.DistanceTo(start_pt) > filletTol)
                        curveFillet = new ArcCurve(new Arc(planeOfFillet, radius, -angle));
                }

                filletCrvs = Curve.JoinCurves(new CurveList(new Curve[] { c1, curveFillet }), tol * 2.1);
                if (filletCrvs.GetUpperBound(0) >= 0)
                    c1 = filletCrvs[0];
                return true;
            }
            internal static void drawCells(List<Brep> cells)
            {
                for (int i = 0; i < cells.Count; i++)
                {
                    Brep b = cells[i];
                    if (b != null)
                        RhinoDoc.ActiveDoc.Objects.AddBrep(b);
                }
            }
            internal static void drawCells(List<Curve> cells)
            {
                for (int i = 0; i < cells.Count; i++)
                {
                    Curve c = cells[i];
                    if (c != null)
                        RhinoDoc.ActiveDoc.Objects.AddCurve(c);
                }
            }
            internal static List<GeometryBase> networkPatch(List<Curve> crvs, int maxEdges, bool invert, bool surface)
            {
                Structure.StructureAnalysisModel sam = new Structure.StructureAnalysisModel();
                sam.addElemsFromCurves(crvs, true, -1);
                Structure.Models.NetworkModel nm = new Structure.Models.NetworkModel(sam, false, true, false, maxEdges);

                return nm.networkPatch(invert,  maxEdges,  surface);
            }     
            internal static List<Curve> networkPolyGons(List<Curve> crvs, int maxEdges)
            {
                Structure.StructureAnalysisModel sam = new Structure.StructureAnalysisModel();
                sam.addElemsFromCurves(crvs, true, -1);
                Structure.Models.NetworkModel nm = new Structure.Models.NetworkModel(sam, false, true, false, maxEdges);
                
                return nm.networkPolygons();
            }     
            internal static Mesh networkMesh(List<Curve> crvs)
            {
                Structure.StructureAnalysisModel sam = new Structure.StructureAnalysisModel();
                sam.addElemsFromCurves(crvs, true, -1);
                Structure.Models.NetworkModel nm = new Structure.Models.NetworkModel(sam, false, true, false, 4);
                
                return nm.networkMesh();
            }     
            internal static List<Curve> networkFillet(List<Curve> crvs, double width, double radius, int maxEdges, double lenTol, double tol, double angTol)
            {
                Structure.StructureAnalysisModel sam = new Structure.StructureAnalysisModel();
                sam.addElemsFromCurves(crvs, true, tol);
                Structure.Models.NetworkModel nm = new Structure.Models.NetworkModel(sam, false, true, false, maxEdges);

                return nm.networkFillet(width, radius, lenTol, tol, angTol);
            }     
            internal static List<Brep> networkFillet(List<Curve> crvs, double width, double radius, double solidThickness, int maxEdges, double lenTol, double tol, double angTol)
            {
                Structure.StructureAnalysisModel sam = new Structure.StructureAnalysisModel();
                sam.addElemsFromCurves(crvs, true, 0.0);
                Structure.Models.NetworkModel nm = new Structure.Models.NetworkModel(sam, false, true, false, maxEdges);

                return nm.networkFillet(width, radius, solidThickness, lenTol, tol, angTol);
            }     
        }
    }
    internal class InterpolatedCurveInput
    {
        internal Rhino.Geometry.Polyline mPolyline = null;
        internal Rhino.Geometry.Vector3d mStartTangent = Rhino.Geometry.Vector3d.Unset;
        internal Rhino.Geometry.Vector3d mEndTangent = Rhino.Geometry.Vector3d.Unset;
        internal InterpolatedCurveInput(Rhino.Geometry.Polyline polyline)
        {
            mPolyline = polyline;
        }
        internal InterpolatedCurveInput(Rhino.Geometry.Polyline polyline, Rhino.Geometry.Vector3d startTangent, Rhino.Geometry.Vector3d endTangent) :
            this(polyline)
        {
            mStartTangent = startTangent;
            mEndTangent = endTangent;
        }
    }
}
