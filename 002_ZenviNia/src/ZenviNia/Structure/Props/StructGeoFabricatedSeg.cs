/*
 * Describes a cross-section made of straight strips of given thickness, parsed from a text
 * definition and exported to IFC as a composite of rectangles. The parsing constructor fills
 * mSegments. BuildIfcProfile then asks each segment for a placed rectangle profile and wraps these
 * together, falling back to the base profile when no segment yields one. The step ID of each IFC
 * entity created is appended to genData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Security.Cryptography;
using Rhino.Geometry;
using Rhino.ApplicationSettings;
using System.Xml.Schema;
using ZenviNia.Ifc;
using ZenviNia.Structure.Materials;
using ZenviNia.Structure.Featureless;

namespace ZenviNia.Structure.Props
{
    internal class StructGeoFabricatedSeg : StructGeomProperties
    {
        internal List<UPFabricatedSeg> mSegments = new List<UPFabricatedSeg>();
        internal StructGeoFabricatedSeg() : base() { }
        internal StructGeoFabricatedSeg(StructGeoFabricatedSeg p) : base(p)
        { mSegments = p.mSegments.Select(s => new UPFabricatedSeg(s.mStart, s.mEnd, s.mThick)).ToList(); }
        internal StructGeoFabricatedSeg(string def, double scaleFactor) : base(def, scaleFactor)
        {
            // Shorter definitions, and any that do not start with GEO, leave mSegments empty.
            if (def.Length < 6)
                return;
            if (def.StartsWith("GEO"))
            {
                //GEO(DUMMY)S(x|y|x|y|w)S(x|y|x|y|w)
                double scale = 1;
                // When the sixth character opens a bracket, the text up to the first closing
                // bracket names a length unit, and scale becomes the inverse of that unit's
                // factor; a factor of 1000 gives 0.001 for every coordinate and thickness.
                if (def[5] == '(')
                {
                    int index = def.IndexOf(')');
                    string unityTemp = def.Substring(6, index - 6);
                    Units.Length lenthUnitTemp = Units.ParseLength(unityTemp, 1);
                    scale = 1 / Units.getLengthUnitFactor(lenthUnitTemp);
                }
                // Every piece after the first is read as one segment.
                string[] splits = def.Split("S".ToCharArray());
                foreach (string str in splits.Skip(1))
                {
                    string work = str.Replace(" ", "");
                    // Drops the first and last characters, which are the brackets, and then reads
                    // start x, start y, end x, end y and thickness in that order.
                    string[] strs = work.Substring(1, work.Length - 2).Split("|".ToCharArray());
                    double xs = parseDouble(strs[0]);
                    double ys = parseDouble(strs[1]);
                    double xe = parseDouble(strs[2]);
                    double ye = parseDouble(strs[3]);
                    double t = parseDouble(strs[4]);
                    mSegments.Add(new UPFabricatedSeg(new Point2d(xs * scale, ys * scale), new Point2d(xe * scale, ye * scale), t * scale));
                }
            }
        }
        /// <summary>
        /// Text that contains a comma is read with the comma-decimal format, and all other text
        /// with the dot format; text that fails to parse gives 0 instead of throwing.
        /// </summary>
        private double parseDouble(string str)
        {
            double val = 0;
            if (str.Contains(','))
            {
                if (double.TryParse(str, System.Globalization.NumberStyles.Any, valleBex.niCOMMA, out val))
                    return val;
                else
                    return 0;
            }
            else if (double.TryParse(str, System.Globalization.NumberStyles.Any, valleBex.niDOT, out val))
                return val;
            else
                return 0;
        }
        internal override IfcProfileDef BuildIfcProfile(DatabaseIfc db, string name, double scale, List<int> genData)
        {
            List<IfcProfileDef> profiles = new List<IfcProfileDef>();
            foreach(UPFabricatedSeg seg in mSegments)
            {
                // A segment that returns null adds nothing to the composite.
                IfcProfileDef segProf = seg.getIfc(db, scale, genData);
                if (segProf != null)
                    profiles.Add(segProf);
            }
            if (profiles.Count > 0)
            {
                IfcCompositeProfileDef ifcProfile = new IfcCompositeProfileDef(name, profiles);
                genData.Add(ifcProfile.StepId);
                AddStepProperties(ifcProfile, scale, genData);
                return ifcProfile;
            }
            return base.BuildIfcProfile(db,name,scale,genData);
        }
        internal class UPFabricatedSeg
        {
            internal Point2d mStart;
            internal Point2d mEnd;
            internal double mThick;
            internal UPFabricatedSeg(Point2d start, Point2d end, double t) { mStart = start; mEnd = end; mThick = t; }
            internal IfcProfileDef getIfc(DatabaseIfc db, double scale, List<int> genData)
            {
                Line l = new Line(mStart.X, mStart.Y, 0, mEnd.X, mEnd.Y, 0);
                // The thickness goes in as the first dimension and the segment length as the
                // second, and both are scaled.
                IfcRectangleProfileDef ifcProfile = new IfcRectangleProfileDef(db, "", mThick*scale, l.Length* scale);
                genData.Add(ifcProfile.StepId);
                // The rectangle is centred on the strip midpoint. The midpoint coordinates are
                // written with the same scale factor as the dimensions.
                Point3d pt = (l.From + l.To) / 2;
                IfcCartesianPoint ifcLocation = new IfcCartesianPoint(db, pt.X * scale, pt.Y * scale);
                genData.Add(ifcLocation.StepId);
                IfcAxis2Placement2D ifcAxis = new IfcAxis2Placement2D(ifcLocation);
                genData.Add(ifcAxis.StepId);
                // Crossing the tangent with Z gives the in-plane normal to the strip; for a
                // segment from (0,0) to (10,0) this is (0,-1), and the profile is placed at (5,0)
                // before scaling.
                Vector3d v = Vector3d.CrossProduct(l.UnitTangent, Vector3d.ZAxis);
                IfcDirection ifcVector = new IfcDirection(db, v.X, v.Y);
                ifcAxis.RefDirection = ifcVector;
                genData.Add(ifcVector.StepId);
                ifcProfile.Position = ifcAxis;
                return ifcProfile;
            }
        }
    }
}
