/*
 * Describes a pair of back-to-back channels set Spacing apart, built on the single channel's
 * dimensions and geometry. The extrapSect2d and scale overrides carry Spacing into the new
 * section, and ToString names it as one channel. BuildIfcProfile places one IFC U-shape profile
 * off the axis, mirrors it about Y and combines the two into one composite profile.
 */
using System.Collections.Generic;

using Rhino.Geometry;

namespace ZenviNia.Structure.Props
{
    public class StructChannelDoubleProperties : StructChannelProperties
    {
        /// <summary>
        /// Spacing is the clear gap between the two channels; it starts at 0 and is set only by the
        /// eight-argument, copy and array constructors.
        /// </summary>
        internal double Spacing = 0;
        public StructChannelDoubleProperties() : base() { }
        /// <summary>Constructor</summary>
        /// <param name="name">Section name</param>
        /// <param name="depth">Section depth (web</param>
        /// <param name="width">Section width (flange)</param>
        /// <param name="webThick">Web Thickness</param>
        /// <param name="flangeThick">Flange Thickness</param>
        /// <param name="rootRadius">Section root radius</param>
        /// <param name="toeRadius">Section toe radius</param>
        public StructChannelDoubleProperties(string name, double depth, double width, double webThick, double flangeThick, double rootRadius, double toeRadius, double spacing) : base(name, depth, width, webThick, flangeThick, rootRadius, toeRadius)
        {
            Spacing = spacing;
        }
        public StructChannelDoubleProperties(StructChannelDoubleProperties p) : base(p)
        {
            Spacing = p.Spacing;
        }
        /// <summary>
        /// Uses the base parameterless constructor and then sets fields directly; dims must hold
        /// seven values, in the order depth, width, web thickness, flange thickness, root radius,
        /// edge radius, spacing.
        /// </summary>
        public StructChannelDoubleProperties(string name, double[] dims)
        {
            mName = name;
            LocalCentroidU = dims[0];
            LocalCentroidV = dims[1];
            WebThick = dims[2];
            cmd = dims[3];
            FilletRadius = dims[4];
            EdgeRadius = dims[5];
            Spacing = dims[6];
        }
        public override StructBaseProperties extrapSect2d(StructBaseProperties sect2, double scale)
        {
            StructChannelDoubleProperties l = (StructChannelDoubleProperties)sect2;
            // Only depth and width are interpolated; thicknesses, both radii and Spacing come from
            // this section.
            double u = LocalCentroidU + (l.LocalCentroidU - LocalCentroidU) * scale, v = LocalCentroidV + (l.LocalCentroidV - LocalCentroidV) * scale;
            return new StructChannelDoubleProperties("", u, v, WebThickness, FlangeThickness, FilletRadius, EdgeRadius, Spacing);
        }
        /// <summary>
        /// Only depth and width are multiplied, so Spacing and the thicknesses stay as they are.
        /// </summary>
        public override StructBaseProperties extrapSect2d(double scale)
        { return new StructChannelDoubleProperties("", LocalCentroidU * scale, LocalCentroidV * scale, WebThickness, FlangeThickness, FilletRadius, EdgeRadius, Spacing); }
        /// <summary>
        /// Every dimension, Spacing included, is multiplied, so the pair keeps its proportions.
        /// </summary>
        public override StructBaseProperties scale(double scale)
        { return new StructChannelDoubleProperties("", LocalCentroidU * scale, LocalCentroidV * scale, WebThickness * scale, FlangeThickness * scale, FilletRadius * scale, EdgeRadius * scale, Spacing * scale); }
        public override string ToString()
        {
            // Catalogue sections return their name; others give "C" with depth, width and the two
            // thicknesses joined by a lowercase "x", without Spacing.
            if (mIsCatalogue)
                return mName;
            else return "C" + LocalCentroidU.ToString(valleBex.CurrentNumberFormat) + "x" + LocalCentroidV.ToString(valleBex.CurrentNumberFormat) + "x" + WebThickness.ToString(valleBex.CurrentNumberFormat) + "x" + FlangeThickness.ToString(valleBex.CurrentNumberFormat);
        }
        internal override Ifc.IfcProfileDef BuildIfcProfile(Ifc.DatabaseIfc db, string n, double scl, List<int> entIds)
        {
            // The channel origin is offset by half of spacing plus width, so each channel sits
            // clear of the mirror axis. This offset is multiplied by scl, as the dimensions
            // are.
            Ifc.IfcCartesianPoint pt1c = new Ifc.IfcCartesianPoint(db, (Spacing + LocalCentroidV) / 2 * scl, 0);
            // For Spacing 10, width 75 and scl 1 the origin is at 42.5; an IFC U-shape profile is
            // centred on its bounding box, so the channel's near face sits 5 from the axis and the
            // gap between the pair equals Spacing.
            entIds.Add(pt1c.StepId);
            Ifc.IfcAxis2Placement2D pl1 = new Ifc.IfcAxis2Placement2D(pt1c);
            entIds.Add(pl1.StepId);
            // The single channel gets the fixed name "a"; only the composite carries the name n.
            Ifc.IfcUShapeProfileDef c3 = new Ifc.IfcUShapeProfileDef(db, "a", LocalCentroidU * scl, LocalCentroidV * scl, WebThickness * scl, FlangeThickness * scl);
            c3.FilletRadius = FilletRadius * scl;
            c3.EdgeRadius = EdgeRadius * scl;
            c3.Position = pl1;
            entIds.Add(c3.StepId);
            // Mirroring the placed channel about the Y axis gives the second channel on the other
            // side of the axis.
            Ifc.IfcMirroredProfileDef c4 = new Ifc.IfcMirroredProfileDef(c3, "Y");
            entIds.Add(c4.StepId);
            // The composite joins both channels; entIds gets the StepIds in creation order: point,
            // placement, channel, mirror, composite.
            Ifc.IfcCompositeProfileDef pr1 = new Ifc.IfcCompositeProfileDef(n, c3, c4);
            entIds.Add(pr1.StepId);
            return pr1;
        }
    }
}
