/*
 * Holds the numeric properties shared by every structural cross-section (area, second moments,
 * torsion and shear areas) together with a GeomXsect outline that subclasses build through
 * genGeomXSectWorker. Parse turns text into a concrete subclass: an IFC STEP instance, a JSON
 * profile, a catalogue designation or a dimensioned description. Most dimensioned rules scale
 * their numbers by 0.001, and Parse falls back through StructureModel.mCatalogue and retries on
 * rewritten text. FromIfcProfile maps IFC profile types to subclasses, and BuildIfcProfile with
 * AddStepProperties writes the mechanical values back out. The geometry queries delegate to mGeom;
 * Face, Profile and getOuterProfileCurveSI build it first when it is absent.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.DocObjects;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Display;
using Rhino.UI;
using System.IO.Compression;
using ZenviNia.Ifc;
using ZenviNia.SectionCatalogue;

namespace ZenviNia
{
  namespace Structure
  {
    namespace Props
    {
      /// <summary>
      /// Base functionality for a property used to define the shape of a section
      /// </summary>
      public class StructBaseProperties
      {
        /// <summary>
        /// Cached section outline. It stays null until genGeomXSect produces it, and each query
        /// below checks it for null before use; getWidth and getDepth are the exceptions.
        /// </summary>
        public GeomXsect mGeom;
        internal double LocalCentroidU;
        internal double LocalCentroidV;
        public double ShearLength_y;
        public double ShearLength_z;
        /// <summary>
        /// Written to IFC as ShearDeformationAreaY/Z for releases before IFC4 and as ShearAreaY/Z
        /// in Pset_ProfileMechanical otherwise.
        /// </summary>
        public double ShearDeformationAreaY;
        public double ShearDeformationAreaZ;
        public double weight;
        /// <summary>
        /// Of the primary values, only CrossSectionArea, the two moments of inertia,
        /// TorsionalConstantX and the two shear deformation areas are copied by CopyPropertiesFrom
        /// and exported by AddStepProperties. The copy constructor copies the others too.
        /// </summary>
        public double CrossSectionArea;
        public double MomentOfInertiaY;
        public double Welyy;
        public double Wplyy;
        public double RadiusOfGyrationY;
        public double ShearAreaZ;
        public double MomentOfInertiaZ;
        public double Welzz;
        public double PlasticSectionModulusZ;
        public double RadiusOfGyrationZ;
        public double SectionS;
        public double TorsionalConstantX;
        public double WarpingConstant;
        /// <summary>
        /// calcXSectFromCurve declares a local with this same name, so calling it does not assign
        /// this field.
        /// </summary>
        protected GeomXsect xSectionGeom;

        /// <summary>
        /// Returns the Brep representation of the section where global placement determined by IFC cardinal point.
        /// </summary>
        public Rhino.Geometry.Brep Face(double tol, IfcCardinalPointReference IP, bool fillets)
        {
          // Geometry is built on demand without forcing the section centroid. genGeomXSect lowers
          // the tolerance to at most 0.0001 before the subclass worker runs.
          if (mGeom == null)
            genGeomXSect(false, tol);
          // Checked a second time because the worker may leave mGeom unset; the base worker does
          // nothing at all.
          if (mGeom == null)
            return null;
          Brep b = mGeom.GetBrepSect(IP, fillets);
          // Converts the Brep from the section's own units to CAD units. GetBrepSect and GetBrep
          // below return their results without this scaling.
          if (b != null)
            b.Scale(SolviFen.SolviFen.mScaleToCAD);
          return b;
        }
        /// <summary>
        /// Returns a planar outer profile curve for the section where global placement determined by IFC cardinal point.
        /// </summary>
        public Curve Profile(double tol, IfcCardinalPointReference IP, bool fillets)
        {
          if (mGeom == null)
            genGeomXSect(false, tol);
          if (mGeom == null)
            return null;
          // Placement follows the IFC cardinal point IP. The curve is then scaled by mScaleToCAD,
          // just as Face scales its Brep.
          Curve c = mGeom.GetOuterProfileCurve( IP, fillets);
          c.Scale(SolviFen.SolviFen.mScaleToCAD);
          return c;
        }

        /// <summary>
        /// Backed by mName, which ToString also returns and calcXSectFromCurve passes to the
        /// GeomXsect it creates.
        /// </summary>
        public string Title
        {
          get { return mName; }
          set { mName = value; }
        }
        /// <summary>
        /// Chains to the name constructor and then copies the scalar properties one by one.
        /// CatagogueGroup, mIsExplicit, the shear lengths and the local centroid are not copied, so
        /// they keep their defaults.
        /// </summary>
        protected StructBaseProperties(StructBaseProperties bp)
          : this(bp.mName)
        {
          ShearDeformationAreaY = bp.ShearDeformationAreaY;
          ShearDeformationAreaZ = bp.ShearDeformationAreaZ;
          mIsCatalogue = bp.mIsCatalogue;
          weight = bp.weight;
          //--- primary properties ---
          CrossSectionArea = bp.CrossSectionArea;
          MomentOfInertiaY = bp.MomentOfInertiaY;
          Welyy = bp.Welyy;
          Wplyy = bp.Wplyy;
          RadiusOfGyrationY = bp.RadiusOfGyrationY;
          ShearAreaZ = bp.ShearAreaZ;
          MomentOfInertiaZ = bp.MomentOfInertiaZ;
          Welzz = bp.Welzz;
          PlasticSectionModulusZ = bp.PlasticSectionModulusZ;
          RadiusOfGyrationZ = bp.RadiusOfGyrationZ;

          //--- torsional properties ---
          SectionS = bp.SectionS;
          TorsionalConstantX = bp.TorsionalConstantX;

          WarpingConstant = bp.WarpingConstant;

          // A copy whose source transform is invalid keeps the Identity default.
          if (bp.ProfileTransform.IsValid)
            ProfileTransform = bp.ProfileTransform;

          // The copy gets its own GeomXsect built by the GeomXsect copy constructor; with no
          // source geometry, it stays null and is built on demand later.
          if(bp.mGeom != null)
            mGeom = new GeomXsect(bp.mGeom);
        }
        /// <summary>
        /// Identity unless FromIfcProfile takes it from the operator of an IfcDerivedProfileDef.
        /// </summary>
        internal Transform ProfileTransform = Rhino.Geometry.Transform.Identity;
        /// <summary>
        /// Set by Parse when a STEP profile converts directly and its name is also found in the
        /// catalogue.
        /// </summary>
        public bool mIsCatalogue = false;
        public string CatagogueGroup = "";
        protected string mName = "";
        public bool mIsExplicit = false;
        #region Constructors
        /// <summary>
        /// Goes through the Title setter, which simply stores the text in mName.
        /// </summary>
        internal StructBaseProperties(string t) { Title = t; }
        /// <summary>
        /// These zeros match the defaults the fields would have anyway; the other values also stay
        /// zero.
        /// </summary>
        public StructBaseProperties()
        {
          CrossSectionArea = 0;
          MomentOfInertiaY = 0;
          MomentOfInertiaZ = 0;
          TorsionalConstantX = 0;
          ShearDeformationAreaY = 0;
          ShearDeformationAreaZ = 0;
        }
        /// <summary>
        /// The arguments map in order to area, moment of inertia about Y, moment of inertia about
        /// Z, torsional constant, then the Y and Z shear deformation areas. FromIfcProfile uses
        /// this constructor for profiles it cannot map to a shape.
        /// </summary>
        internal StructBaseProperties(string n, double a, double i1, double i2, double i3, double s2, double s3)
          : this(n)
        {
          CrossSectionArea = a;
          MomentOfInertiaY = i1;
          MomentOfInertiaZ = i2;
          TorsionalConstantX = i3;
          ShearDeformationAreaY = s2;
          ShearDeformationAreaZ = s3;
        }
        #endregion

        #region Parsers
        /// <summary>
        /// Returns section properties described by <paramref name="def"/>, which may be an IFC STEP or JSON profile definition,
        /// a catalogue designation or a dimensioned section description.
        /// </summary>
        public static StructBaseProperties Parse(string def)
        {
          // Null or empty text yields null before any character is indexed.
          if(string.IsNullOrEmpty(def))
            return null;
          // A leading '#' marks a single STEP instance, read as IFC2x3. If the text does not give
          // an IfcProfileDef, it falls through to the JSON check and then to the text rules.
          if (def[0] == '#')
          {
            IfcProfileDef p = ParserIfc.getInstance(def, ReleaseVersion.IFC2x3, null) as IfcProfileDef;
            if (p != null)
            {
              StructBaseProperties bp = FromIfcProfile(p);
              // Converts from CAD units into the section's own units through the subclass override
              // of scale. The base scale returns null, and that null leads to the catalogue lookup
              // below.
              bp = bp.scale(SolviFen.SolviFen.mScaleFromCAD);
              if (bp == null)
              {
                // The catalogue is searched by the IFC profile name. If nothing is found, the
                // whole parse returns null.
                bp = StructureModel.mCatalogue.FindSectionProperties(p.Name);
                if (bp == null)
                  return null;
                bp = bp.scale(SolviFen.SolviFen.mScaleFromCAD);
              }
              else if (StructureModel.mCatalogue.FindSectionProperties(p.Name) != null)
                bp.mIsCatalogue = true;
              // The IFC profile name becomes the title whichever route produced the properties.
              bp.Title = p.Name;
              return bp;
            }
          }
          // A leading '{' is read as a JSON profile into a new database with
          // ModelView.Ifc4NotAssigned. Unlike the STEP branch, a catalogue entry with the same
          // name replaces the converted section, and catalogue results are used without a further
          // scale call.
          if (def[0] == '{')
          {//JSON
            Newtonsoft.Json.Linq.JObject o = Newtonsoft.Json.Linq.JObject.Parse(def);
            if (o != null)
            {
              DatabaseIfc db = new DatabaseIfc(false, ModelView.Ifc4NotAssigned);
              IfcProfileDef p = db.ParseJsonObject<IfcProfileDef>(o);
              if (p != null)
              {
                StructBaseProperties bp =  FromIfcProfile(p);
                bp = bp.scale(SolviFen.SolviFen.mScaleFromCAD);
                if (bp == null)
                {
                  bp = StructureModel.mCatalogue.FindSectionProperties(p.Name);
                  if (bp == null)
                    return null;
                }
                else
                {
                  StructBaseProperties sp = StructureModel.mCatalogue.FindSectionProperties(p.Name);
                  if (sp != null)
                    bp = sp;
                }
                bp.Title = p.Name;
                return bp;
              }
            }
          }
          // "TInv" and "BoldI" are replaced by the four separator characters, so the split below
          // breaks the text at those points. "Angle", "Tapered", "Zed" and a StringTable entry are
          // removed outright.
          string defUp = def.Replace("TInv", " -,.");
          defUp = defUp.Replace("BoldI", " -,.");
          defUp = defUp.Replace("Angle", "");
          defUp = defUp.Replace("Tapered", "");
          defUp = defUp.Replace("Zed", "");
          defUp = defUp.Replace(StringTable.nqc(7591), "");
          // Splitting on space, hyphen, comma and period decides the route. A single token goes
          // through the shape rules below, and two or more tokens go to the typed-description path
          // further down.
          string[] splits = defUp.Split(" -,.".ToCharArray());
          // Default unit factor for the multi-token path; the unit checks on the second token may
          // change it.
          double uf = 0.001;
          // In the single-token path, the exact catalogue name wins first. Every later rule is
          // tried only when the catalogue has no such entry.
          if (splits.Length == 1)
          {
            StructBaseProperties bp = StructureModel.mCatalogue.FindSectionProperties(defUp);
            if (bp != null)
              return bp;
            // "AxB" with two plain numbers gives a rectangle whose first constructor argument is
            // the number after the 'x'. For "200x100" in a document not set to inches, the result
            // is StructRectProperties("", 0.1, 0.2). In an inch document, mScaleFromCAD replaces
            // the 0.001.
            int idx = defUp.IndexOf('x');
            if (idx > 0)
            {
              double yy, xx;
              if (double.TryParse(defUp.Substring(0, idx), out xx))
              {
                if (double.TryParse(defUp.Substring(idx + 1), out yy))
                {
                  double squareScale = 0.001;
                  RhinoDoc d = RhinoDoc.ActiveDoc;
                  if (d != null)
                  {
                    if (d.ModelUnitSystem == UnitSystem.Inches)
                      squareScale = SolviFen.SolviFen.mScaleFromCAD;
                  }

                  return new StructRectProperties("", yy * squareScale, xx * squareScale);
                }
              }
            }
            // The upper-cased text is compared, and the last five characters are removed before
            // the diameter is parsed into a solid circle.
            if (defUp.ToUpper().EndsWith(valleBex.mMetric))
            {
              double d;
              if (double.TryParse(defUp.Substring(0, defUp.Length - 5).Trim(), out d))
                return new StructCircProperties("", d * 0.001);
            }
            // The text is upper-cased before matching the valleBex.gkh prefix, and the number is
            // read from the fifth character on.
            if (defUp.ToUpper().StartsWith(valleBex.gkh))
            {
              double d;
              if (double.TryParse(defUp.Substring(4), out d))
                return new StructCircProperties("", d * 0.001);
            }
            if (defUp.ToUpper().StartsWith(valleBex.mMetric))
            {
              double d;
              if (double.TryParse(defUp.Substring(5).Trim(), out d))
                return new StructCircProperties("", d * 0.001);
            }
            // Unlike the two checks above, this prefix test is case-sensitive, and the number
            // starts after three characters.
            if (defUp.StartsWith(valleBex.ng))
            {
              double d;
              if (double.TryParse(defUp.Substring(3), out d))
                return new StructCircProperties("", d * 0.001);
            }
            // A length above two lets the rules below index defUp[1] and defUp[2] without going
            // past the end.
            if (defUp.Length > 2)
            {
              // c keeps the last character read by any digit scan and is shared by the rules that
              // follow; it stays '\0' while no scan has run. Each scan stops on the first non-digit,
              // and that character decides whether an 'x' separator was found.
              char c = '\0';
              // Three is the start index kept by the "Barier" prefix, which sets no index of its
              // own; the other prefixes overwrite it.
              int i = 3;
              // For "R200x100", the scan collects "200", stops on 'x', and then collects "100".
              // The result is StructRectProperties("", 0.1, 0.2), with the second number as the
              // first argument.
              if (defUp[0] == 'R')
              {
                i = 1;
                if (Char.IsDigit(defUp[i]))
                {
                  string b = "";
                  string n = "";
                  for (; i < defUp.Length; i++)
                  {
                    c = defUp[i];
                    if (Char.IsDigit(c))
                      b += c;
                    else
                      break;
                  }
                  // If the digits run to the end, c holds the last digit rather than 'x', and the
                  // text falls through to the next rules.
                  if (c == 'x')
                  {
                    i++;
                    int wi, de;
                    if (int.TryParse(b, out wi))
                    {
                      for (; i < defUp.Length; i++)
                      {
                        c = defUp[i];
                        if (Char.IsDigit(c))
                          n += c;
                        else
                          break;
                      }
                      if (int.TryParse(n, out de))
                      {
                        return new StructRectProperties("", de * 0.001, wi * 0.001);
                      }
                    }
                  }
                }
              }
              // Each recognised prefix sets the index where the digits must begin. The branch
              // continues only if the character at that index is a digit.
              bool pResult = false;
              if (defUp.StartsWith("Field"))
              {
                pResult = true;
                i = 5;
              }
              else if (defUp.StartsWith("Cable"))
              {
                pResult = true;
                i = 4;
              }
              else if (defUp.StartsWith("Full") || defUp.StartsWith("Pass"))
              {
                pResult = true;
                i = 2;
              }
              else if (defUp.StartsWith("Barier"))
                pResult = true;
              else if (defUp.StartsWith("Game"))
              {
                pResult = true;
                i = 4;
              }
              if (pResult)
              {
                // This guards the index check below, because a prefix can be as long as the whole
                // text.
                if (i < defUp.Length)
                {
                  if (Char.IsDigit(defUp[i]))
                  {
                    string hh = "";
                    string hg = "";
                    for (; i < defUp.Length; i++)
                    {
                      c = defUp[i];
                      if (Char.IsDigit(c))
                        hh += c;
                      else
                        break;
                    }
                    if (c == 'x')
                    {
                      i++;
                      int wi;
                      if (int.TryParse(hh, out wi))
                      {
                        for (; i < defUp.Length; i++)
                        {
                          c = defUp[i];
                          if (Char.IsDigit(c))
                            hg += c;
                          else
                            break;
                        }
                        if (int.TryParse(hg, out int de))
                        {
                          // Unlike the "R" rule, the first number becomes the first argument.
                          // "Field300x200" scans from index 5 and gives StructRectProperties("",
                          // 0.3, 0.2).
                          return new StructRectProperties("", wi * 0.001, de * 0.001);
                        }
                      }
                    }
                  }
                }
              }
              if (defUp.StartsWith("HSS"))
              {
                // For "HSS200x10x12x100", the values are 200, 10, 12 and 100. They become
                // StructRHSProperties("", 0.2, 0.1, 0.01, 0.012). double.Parse throws on text that
                // is not a number.
                splits = defUp.Substring(3).Split("xX".ToCharArray());
                if (splits.Length == 4 || (splits.Length > 4 && splits[4] == "x"))
                {
                  // Depth, web, flange, then width, as in the five-value rule further down.
                  return new StructRHSProperties("", double.Parse(splits[0], valleBex.CurrentNumberFormat) * 0.001, double.Parse(splits[3], valleBex.CurrentNumberFormat) * 0.001,
                    double.Parse(splits[1], valleBex.CurrentNumberFormat) * 0.001, double.Parse(splits[2], valleBex.CurrentNumberFormat) * 0.001);
                }
              }
              // "D50" gives a solid circle of diameter 0.05; the Length guard above makes defUp[1]
              // safe.
              if (defUp[0] == 'D' && Char.IsDigit(defUp[1]))
              {
                double d = 0;
                if (double.TryParse(defUp.Substring(1), out d))
                  return new StructCircProperties("", d * 0.001);
              }
              if (defUp.StartsWith("CHS") || defUp.StartsWith("Chs") || defUp.StartsWith("Hsc"))
              {
                // Only the first two values are read, as diameter then wall thickness. "CHS114x5"
                // gives StructCHSProperties("", 0.114, 0.005), and any further values are ignored.
                splits = defUp.Substring(3).Split("xX".ToCharArray());
                if (splits.Length > 1)
                {
                  double d = 0, e = 0;
                  if (double.TryParse(splits[0], out d))
                  {
                    if (double.TryParse(splits[1], out e))
                    {
                      return new StructCHSProperties("", d * 0.001, e * 0.001);
                    }
                  }
                }
              }
              if (defUp[0] == 'U' && Char.IsDigit(defUp[1]))
              {
                // Exactly three values are needed. The third value is passed as both the third and
                // fourth constructor arguments.
                string[] max = defUp.Substring(1).Split("xX".ToCharArray());
                if (max.Length == 3)
                {
                  double depth = 0;
                  double w1 = 0;
                  double w2 = 0;
                  if (double.TryParse(max[0], out depth) && double.TryParse(max[1], out w1) && double.TryParse(max[2], out w2))
                  {
                    return new StructChannelProperties("", depth * 0.001, w1 * 0.001, w2 * 0.001, w2 * 0.001);
                  }
                }
              }
              if (defUp[0] == 'L' && Char.IsDigit(defUp[1]))
              {
                // With two values, the first fills both leg arguments and the second fills both
                // thickness arguments. With three values, they are depth, width and a single
                // thickness that is repeated.
                string[] max = defUp.Substring(1).Split("xX".ToCharArray());
                if (max.Length == 2)
                {
                  double depth = 0;
                  double width = 0;
                  if (double.TryParse(max[0], out depth) && double.TryParse(max[1], out width))
                  {
                    return new StructAngleProperties("", depth * 0.001, depth * 0.001, width * 0.001, width * 0.001);
                  }
                }
                else if (max.Length == 3)
                {
                  double depth = 0;
                  double w1 = 0;
                  double t = 0;
                  if (double.TryParse(max[0], out depth) && double.TryParse(max[1], out w1) && double.TryParse(max[2], out t))
                  {
                    return new StructAngleProperties("", depth * 0.001, w1 * 0.001, t * 0.001, t * 0.001);
                  }
                }
              }
              // The match ignores case. Text such as "UC..." reaches this rule because the 'U'
              // rule above needs a digit right after the 'U'.
              if (defUp.StartsWith("UC", true, System.Globalization.CultureInfo.CurrentCulture))
              {
                string[] max = defUp.Substring(2).Split("xX".ToCharArray());
                if (max.Length == 3)
                {
                  double depth = 0;
                  double w1 = 0;
                  double t = 0;
                  if (double.TryParse(max[0], out depth) && double.TryParse(max[1], out w1) && double.TryParse(max[2], out t))
                  {
                    return new StructAngleProperties("", depth * 0.001, w1 * 0.001, t * 0.001, t * 0.001);
                  }
                }
              }
              if (defUp.EndsWith("x5", true, System.Globalization.CultureInfo.CurrentCulture))
              {
                // The final "x5" is dropped before splitting. "50x6x5" leaves "50x6" and gives an
                // angle with both legs 0.05 and both thicknesses 0.006, named after the whole
                // text.
                string[] max = defUp.Substring(0, defUp.Length - 2).Split("xX".ToCharArray());
                if (max.Length == 2)
                {
                  double d = 0;
                  double t = 0;
                  if (double.TryParse(max[0], out d) && double.TryParse(max[1], out t))
                  {
                    return new StructAngleProperties(defUp, d * 0.001, d * 0.001, t * 0.001, t * 0.001);
                  }
                }
              }
              if (defUp.StartsWith(valleBex.mZ))
              {
                // After the three-character prefix, valleBex.mPlus and valleBex.mCross become
                // spaces before splitting. Because '.' is also a separator, a decimal value breaks
                // the count of four.
                splits = defUp.Substring(3).Replace(valleBex.mPlus, " ").Replace(valleBex.mCross, " ").Split(" -,.".ToCharArray());
                if (splits.Length == 4)
                {
                  double d = double.Parse(splits[0], valleBex.CurrentNumberFormat) * 0.001;
                  double tw = double.Parse(splits[1], valleBex.CurrentNumberFormat) * 0.001;
                  double wf = double.Parse(splits[2], valleBex.CurrentNumberFormat) * 0.001;
                  double ft = double.Parse(splits[3], valleBex.CurrentNumberFormat) * 0.001;
                  // The order is depth, web, width, flange, and the flanges are added to the
                  // depth. Values 200, 8, 100 and 10 give overall depth 0.22, width 0.1, web 0.008
                  // and flange 0.01.
                  return new StructIProperties("", d + 2 * ft, wf, tw, ft, 0);
                }
              }
              if (defUp.StartsWith("IPE"))
              {
                // The IPE order is depth, web, flange thickness, width, which differs from the
                // rule above in its last two values.
                splits = defUp.Substring(3).Replace(valleBex.mPlus, " ").Replace(valleBex.mCross, " ").Split(" -,.".ToCharArray());
                if (splits.Length == 4)
                {
                  double d = double.Parse(splits[0], valleBex.CurrentNumberFormat) * 0.001;
                  double tw = double.Parse(splits[1], valleBex.CurrentNumberFormat) * 0.001;
                  double wf = double.Parse(splits[3], valleBex.CurrentNumberFormat) * 0.001;
                  double ft = double.Parse(splits[2], valleBex.CurrentNumberFormat) * 0.001;
                  return new StructIProperties("", d, wf, tw, ft, 0);
                }
              }
              if (defUp.StartsWith("IPN"))
              {
                splits = defUp.Substring(3).Replace(valleBex.mPlus, " ").Replace(valleBex.mCross, " ").Split(" -,.".ToCharArray());
                if (splits.Length == 4)
                {
                  double d = double.Parse(splits[0], valleBex.CurrentNumberFormat) * 0.001;
                  double tw = double.Parse(splits[1], valleBex.CurrentNumberFormat) * 0.001;
                  double wf = double.Parse(splits[3], valleBex.CurrentNumberFormat) * 0.001;
                  double ft = double.Parse(splits[2], valleBex.CurrentNumberFormat) * 0.001;
                  return new StructIProperties("", d, wf, tw, ft, 0);
                }
              }
              if (Char.IsDigit(defUp[0]))
              {
                // Four values are read as depth, width, flange thickness, web. "300x150x10x7"
                // gives depth 0.3, width 0.15, web 0.007 and flange 0.01.
                splits = defUp.Split("xX".ToCharArray());
                if (splits.Length == 4)
                {
                  return new StructIProperties("", double.Parse(splits[0], valleBex.CurrentNumberFormat) * 0.001, double.Parse(splits[1], valleBex.CurrentNumberFormat) * 0.001,
                    double.Parse(splits[3], valleBex.CurrentNumberFormat) * 0.001, double.Parse(splits[2], valleBex.CurrentNumberFormat) * 0.001, 0);
                }
              }
              // This rule and the next two split the text after the prefix on 'x' into depth, width
              // and thickness, and use double.Parse without a count check. Malformed or short text
              // throws instead of falling through to later rules.
              if (defUp.StartsWith("Joist"))
              {
                // "Joist300x100x8" gives StructRHSProperties("", 0.3, 0.1, 0.008, 0.008), with the
                // third value used for both remaining arguments.
                splits = defUp.Substring(5).Split("xX".ToCharArray());
                double d = double.Parse(splits[0], valleBex.CurrentNumberFormat) * 0.001;
                double w1 = double.Parse(splits[1], valleBex.CurrentNumberFormat) * 0.001;
                double w2 = double.Parse(splits[2], valleBex.CurrentNumberFormat) * 0.001;
                return new StructRHSProperties("", d, w1, w2, w2);
              }
              if (defUp.StartsWith("HLQ"))
              {
                splits = defUp.Substring(3).Split("xX".ToCharArray());
                double d = double.Parse(splits[0], valleBex.CurrentNumberFormat) * 0.001;
                double w1 = double.Parse(splits[1], valleBex.CurrentNumberFormat) * 0.001;
                double w2 = double.Parse(splits[2], valleBex.CurrentNumberFormat) * 0.001;
                return new StructRHSProperties("", d, w1, w2, w2);
              }
              if (defUp.StartsWith("HQQ"))
              {
                splits = defUp.Substring(3).Split("xX".ToCharArray());
                double d = double.Parse(splits[0], valleBex.CurrentNumberFormat) * 0.001;
                double w1 = double.Parse(splits[1], valleBex.CurrentNumberFormat) * 0.001;
                double w2 = double.Parse(splits[2], valleBex.CurrentNumberFormat) * 0.001;
                return new StructRHSProperties("", d, w1, w2, w2);
              }
              if (defUp.StartsWith("HFM"))
              {
                splits = defUp.Substring(3).Split("xX".ToCharArray());
                // TryParse with NumberStyles.Any makes malformed text fall through to later rules
                // instead of throwing. The first value is the diameter and the second is the wall
                // thickness.
                if (splits.Length > 1 &&
                    double.TryParse(splits[0], System.Globalization.NumberStyles.Any, valleBex.CurrentNumberFormat, out double d)
                    && double.TryParse(splits[1], System.Globalization.NumberStyles.Any, valleBex.CurrentNumberFormat, out double t))
                  return new StructCHSProperties("", d * 0.001, t * 0.001);
              }
              // The match ignores case, and defUp[2] must be a digit, which the Length guard above
              // makes safe to read.
              if (defUp.StartsWith("CF", true, System.Globalization.CultureInfo.CurrentCulture) && Char.IsDigit(defUp[2]))
              {
                splits = defUp.Substring(2).Split("xX".ToCharArray());
                if (splits.Length > 1 &&
                    double.TryParse(splits[0], System.Globalization.NumberStyles.Any, valleBex.CurrentNumberFormat, out double d)
                    && double.TryParse(splits[1], System.Globalization.NumberStyles.Any, valleBex.CurrentNumberFormat, out double t))
                  return new StructCHSProperties("", d * 0.001, t * 0.001);
              }
              if (defUp.StartsWith("JD"))
              {
                // The values become depth, then the third value, then the second. "JD300x100x150"
                // builds StructTaperProperties("", 0.3, 0.15, 0.1). Missing values throw, like the
                // rules above.
                splits = defUp.Substring(2).Split("xX".ToCharArray());
                double d = double.Parse(splits[0], valleBex.CurrentNumberFormat) * 0.001;
                double t = double.Parse(splits[1], valleBex.CurrentNumberFormat) * 0.001;
                double ft = double.Parse(splits[2], valleBex.CurrentNumberFormat) * 0.001;
                return new StructTaperProperties("", d, ft, t);
              }
              if (defUp.StartsWith("RHS") || defUp.StartsWith("HSS") || defUp.StartsWith("SHS") || defUp.StartsWith("SC")
                || defUp.StartsWith("UB")
                )
              {
                // Any letters after the two-character prefix are skipped up to the first digit.
                int pos = 2;
                while (pos < defUp.Length && !Char.IsDigit(defUp[pos]))
                  pos++;
                splits = defUp.Substring(pos).Split("xX".ToCharArray());
                // Five values are read as depth, web, third value, width, flange. c is still '\0'
                // when no digit scan ran earlier, and then an RHS is built. "RHS200x10x12x100x8"
                // gives StructRHSProperties("", 0.2, 0.1, 0.01, 0.012).
                if (splits.Length == 5)
                {
                  double tf = double.Parse(splits[4], valleBex.CurrentNumberFormat) * 0.001;
                  double bw = double.Parse(splits[1], valleBex.CurrentNumberFormat) * 0.001;
                  double w = double.Parse(splits[3], valleBex.CurrentNumberFormat) * 0.001;
                  if (c == '\0')
                  {
                    return new StructRHSProperties("", double.Parse(splits[0], valleBex.CurrentNumberFormat) * 0.001, w, bw,
                      double.Parse(splits[2], valleBex.CurrentNumberFormat) * 0.001);
                  }
                  // The third welded-box value is the width less twice the web and flange. With
                  // width 0.1, flange 0.008 and web 0.01, it is 0.1 - 2 * 0.018 = 0.064.
                  return new StructWeldedBox("", double.Parse(splits[0], valleBex.CurrentNumberFormat) * 0.001, w, w - 2 * (tf + bw), bw,
                    double.Parse(splits[2], valleBex.CurrentNumberFormat) * 0.001);
                }
              }
              if (defUp.EndsWith("prism"))
              {
                // "prism" is cut from the end. A parse failure is caught, so malformed values fall
                // through to the degree retry instead of throwing.
                splits = defUp.Substring(0, defUp.Length - 5).Split("xX".ToCharArray());
                if (splits.Length > 1)
                {
                  try
                  {
                    double t = double.Parse(splits[0], valleBex.CurrentNumberFormat);
                    double d = double.Parse(splits[1], valleBex.CurrentNumberFormat);
                    return new StructCHSProperties("", t * 0.001, d * 0.001);
                  }
                  catch (Exception)
                  { }
                }
              }
            }
            // When no single-token rule matched, valleBex.mDegree is replaced by separators, and
            // the text is parsed again if that changed it. The new text then usually splits into
            // several tokens. With no change, the result is null.
            string defUpAlt = defUp.Replace(valleBex.mDegree, " -,.");
            if (string.Compare(defUpAlt, defUp, true) != 0)
              return Parse(defUpAlt);
            return null;
          }
          // The second token sets the unit factor. The checks run in order, so a later match
          // overrides an earlier one: "ft" or valleBex.gl beat valleBex.mMetric, which beats
          // "inch".
          if (!splits[1].IndexOf("inch", System.StringComparison.CurrentCultureIgnoreCase).Equals(-1))
            uf = 0.0254;
          if (!splits[1].IndexOf(valleBex.mMetric, System.StringComparison.CurrentCultureIgnoreCase).Equals(-1))
            uf = 0.001;
          if (!splits[1].IndexOf("ft", System.StringComparison.CurrentCultureIgnoreCase).Equals(-1))
            uf = 0.3048;
          if (!splits[1].IndexOf(valleBex.gl, System.StringComparison.CurrentCultureIgnoreCase).Equals(-1))
            uf = 0.3048;
          // The section type is the part of the second token before its first digit.
          string[] splits2 = splits[1].Split("0123456789".ToCharArray());
          string secType = splits2[0];
          // The first token is compared to a StringTable marker, ignoring case. With exactly one
          // ':' in the text, the part after it becomes a second description with the same marker
          // and type. The two ends are then wrapped in StructNonPrismaticProperties.
          if (string.Compare(StringTable.nqc(12708), splits[0], true) == 0)
          {
            string[] s = defUp.Split(new char[] { ':' });
            if (s.Length == 2)
            {
              string[] s2 = s[1].Trim(new char[] { ' ' }).Split(" -,.".ToCharArray());
              // Two slots are kept in front so the end values start at index 2, where
              // CreateFromType reads them.
              string[] s3 = new string[s2.Length + 2];
              int cnt = 0;
              s3[cnt++] = StringTable.nqc(12708);
              s3[cnt++] = secType;
              foreach (string st in s2)
                s3[cnt++] = st;
              return new StructNonPrismaticProperties(CreateFromType(secType, splits, uf), CreateFromType(secType, s3, uf));
            }
            else
              return CreateFromType(secType, splits, uf);
          }
          else if (string.Compare(StructCatalogueCollection.id, splits[0], true) == 0)
          {
            // The whole rewritten text and the unit factor are passed to
            // StructGeomProperties.Parse.
            return StructGeomProperties.Parse(defUp, uf);
          }
          else if(string.Compare(StructCatalogueCollection.ie, splits[0], true) == 0)
          {
            // The second and third tokens are looked up together. If the catalogue has no match,
            // the third token alone is parsed again.
            StructBaseProperties psect = StructureModel.mCatalogue.LookupProperties(splits[1], splits[2]);
            return psect == null ? Parse(splits[2]) : psect;
          }
          // Multi-token text with no recognised first token is tried as a catalogue name. Then
          // come the degree retry and finally a retry with valleBex.he removed; null is returned
          // once neither changes the text.
          StructBaseProperties bp2 = StructureModel.mCatalogue.FindSectionProperties(defUp);
          if (bp2 != null)
            return bp2;

          string def2 = defUp.Replace(valleBex.mDegree, " -,.");
          if (string.Compare(def2, defUp, true) != 0)
            return Parse(def2);

          string def3 = defUp.Replace(valleBex.he, "");
          return string.Compare(def3, defUp, true) != 0 ? Parse(def3) : null;
        }

        /// <summary>
        /// Matches secType against the StructPropsType names, ignoring case, and reads values from
        /// splits[2] on, each scaled by uf. double.Parse throws on a missing or malformed value.
        /// mT, mL and any unknown type return null.
        /// </summary>
        private static StructBaseProperties CreateFromType(string secType, string[] splits, double uf)
        {
          if (string.Compare(secType, StructPropsType.mRect, true) == 0)
          {
            return new StructRectProperties("", double.Parse(splits[2], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[3], valleBex.CurrentNumberFormat) * uf);
          }
          else if (string.Compare(secType, StructPropsType.mRHS, true) == 0)
          {
            return new StructRHSProperties("", double.Parse(splits[2], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[3], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[4], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[5], valleBex.CurrentNumberFormat) * uf);
          }
          else if (string.Compare(secType, StructPropsType.mBox, true) == 0)
          {
            return new StructWeldedBox("", double.Parse(splits[2], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[3], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[4], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[5], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[6], valleBex.CurrentNumberFormat) * uf);
          }
          else if (string.Compare(secType, StructPropsType.mCircle, true) == 0)
          {
            return new StructCircProperties("", double.Parse(splits[2], valleBex.CurrentNumberFormat) * uf);
          }
          else if (string.Compare(secType, StructPropsType.mCHS, true) == 0)
          {
            return new StructCHSProperties("", double.Parse(splits[2], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[3], valleBex.CurrentNumberFormat) * uf);
          }
          else if (string.Compare(secType, StructPropsType.mI, true) == 0)
          {
            return new StructIProperties("", double.Parse(splits[2], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[3], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[4], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[5], valleBex.CurrentNumberFormat) * uf, 0);
          }
          else if (string.Compare(secType, StructPropsType.mT, true) == 0)
          {
            return null;
          }
          else if (string.Compare(secType, StructPropsType.mTapT, true) == 0)
          {
            // splits[4] is passed twice, filling the two adjacent thickness arguments with the
            // same value.
            return new StructTapTeeProperties("", double.Parse(splits[2], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[3], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[4], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[4], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[5], valleBex.CurrentNumberFormat) * uf);
          }
          else if (string.Compare(secType, StructPropsType.mChannel, true) == 0)
          {
            return new StructChannelProperties("", double.Parse(splits[2], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[3], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[4], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[5], valleBex.CurrentNumberFormat) * uf);
          }
          else if (string.Compare(secType, StructPropsType.mChannelBoxed, true) == 0)
          {
            return new StructIProperties("", double.Parse(splits[2], valleBex.CurrentNumberFormat) * uf * 2, double.Parse(splits[3], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[4], valleBex.CurrentNumberFormat) * uf * 2, double.Parse(splits[5], valleBex.CurrentNumberFormat) * uf, 0);
          }
          else if (string.Compare(secType, StructPropsType.mAngle, true) == 0)
          {
            return new StructAngleProperties("", double.Parse(splits[2], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[3], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[4], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[5], valleBex.CurrentNumberFormat) * uf);
          }
          else if (string.Compare(secType, StructPropsType.mL, true) == 0)
          {
            return null;
          }
          else if (string.Compare(secType, StructPropsType.mAngleFlipped, true) == 0)
          {
            return new StructAngleProperties("", double.Parse(splits[2], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[3], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[4], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[5], valleBex.CurrentNumberFormat) * uf);
          }
          else if (string.Compare(secType, StructPropsType.mAngleTapered, true) == 0)
          {
            return new StructTaperProperties("", double.Parse(splits[2], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[3], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[4], valleBex.CurrentNumberFormat) * uf);
          }
          else if (string.Compare(secType, StructPropsType.mCustomGeom, true) == 0)
          {
            // The fifth token is an integer flag read with int.Parse; 1 selects a diamond, and any
            // other value selects an ellipse.
            if (int.Parse(splits[4]) == 1)
              return new StructDiamProperties("", double.Parse(splits[2], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[3], valleBex.CurrentNumberFormat) * uf);
            else
              return new StructEllipseProperties("", double.Parse(splits[2], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[3], valleBex.CurrentNumberFormat) * uf);
          }
          else if (string.Compare(secType, StructPropsType.mTapI, true) == 0)
          {
            // splits[5] fills two arguments, so the seven constructor arguments need only six
            // values, splits[2] through splits[7].
            return new StructTapIProperties("", double.Parse(splits[2], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[3], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[4], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[5], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[5], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[6], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[7], valleBex.CurrentNumberFormat) * uf);
          }
          else if (string.Compare(secType, StructPropsType.mBI, true) == 0)
          {
            return new StructTapTeeProperties("",
              double.Parse(splits[2], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[3], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[4], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[5], valleBex.CurrentNumberFormat) * uf,
              double.Parse(splits[6], valleBex.CurrentNumberFormat) * uf);
          }
          else if (string.Compare(secType, StructPropsType.mTZ, true) == 0)
          {
            return new StructTapAngProperties("",
                double.Parse(splits[2], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[3], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[4], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[5], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[6], valleBex.CurrentNumberFormat) * uf);
          }
          else if (string.Compare(secType, StructPropsType.mFieldBox, true) == 0)
          {
            // Unlike mTapI, all seven values come from distinct tokens, splits[2] through
            // splits[8].
            return new StructTapIProperties("", double.Parse(splits[2], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[3], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[4], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[5], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[6], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[7], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[8], valleBex.CurrentNumberFormat) * uf);
          }
          else if (string.Compare(secType, StructPropsType.mRectCircular, true) == 0)
          {
            return new StructRectCircProperties("", double.Parse(splits[2], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[3], valleBex.CurrentNumberFormat) * uf);
          }
          else if (string.Compare(secType, StructPropsType.mElongatedCirc, true) == 0)
          {
            return new StructEllipseProperties("", double.Parse(splits[2], valleBex.CurrentNumberFormat) * uf, double.Parse(splits[3], valleBex.CurrentNumberFormat) * uf);
          }
          return null;
        }
        #endregion
        /// <summary>
        /// Looks for a catalogue name that fits a planar curve. The curve is moved into world XY
        /// and simplified with tolerance t and angle a unless it is already a PolyCurve. A result
        /// that simplifies to an arc returns an empty name and a null prop.
        /// </summary>
        internal static string MatchCurveSection(Curve c, double t, double a, StructCatalogueCollection.Region region, out StructBaseProperties prop)
        {
          Plane p;
          if (c.TryGetPlane(out p, t))
          {
            Curve c2 = c.DuplicateCurve();
            c2.Transform(Rhino.Geometry.Transform.ChangeBasis(Plane.WorldXY, p));
            AreaMassProperties amp = AreaMassProperties.Compute(c2);
            PolyCurve pc = c2 as PolyCurve;
            if (pc == null)
            {
              Curve c3 = PolylineGeometry.SimplifyCurveWithLimit(c2, t, t, a, false, double.NaN);
              if (c3 is ArcCurve)
              {
                prop = null;
                return "";
              }
              pc = c3 as PolyCurve;
            }
            // Holds the directions of straight segments already tried. IsParallelTo reports both
            // parallel and opposite vectors, so opposite edges of a rectangle count as one
            // orientation.
            List<Vector3d> vs = new List<Vector3d>();
            for (int i = 0; i < pc.SegmentCount; i++)
            {
              Curve ci = pc.SegmentCurve(i);
              if (ci.IsLinear(t))
              {
                Vector3d v = ci.PointAtEnd - ci.PointAtStart;
                v.Unitize();
                bool add = true;
                for (int j = 0; j < vs.Count; j++)
                  if (v.IsParallelTo(vs[j], a) != 0)
                  {
                    add = false;
                    break;
                  }
                if (add)
                {
                  Vector3d y = Vector3d.CrossProduct(Vector3d.ZAxis, v);
                  // The frame sits at the area centroid with its X axis along the segment. After
                  // the change of basis, the bounding box gives the extents measured in that
                  // orientation.
                  p = new Plane(amp.Centroid, v, y);
                  PolyCurve pc2 = pc.DuplicatePolyCurve();
                  pc2.Transform(Rhino.Geometry.Transform.ChangeBasis(Plane.WorldXY, p));
                  BoundingBox b = pc2.GetBoundingBox(true);
                  StructIProperties sp = new StructIProperties("", b.Max.Y - b.Min.Y, b.Max.X - b.Min.X, 0.005, 0.005, 0);
                  string s = StructureModel.mCatalogue.FindMatchingName(sp, t, region);
                  if (!string.IsNullOrEmpty(s))
                  {
                    prop = sp;
                    // The first orientation with a catalogue match wins, and that placeholder
                    // section is returned through prop. If none matches, the result is "" and
                    // null.
                    return s;
                  }
                  vs.Add(v);
                }
              }
            }

          }
          prop = null;
          return "";
        }

        public override string ToString()
        {
          return mName;
        }

        /// <summary>
        /// Calls the copy constructor of the runtime type. The checks run in the listed order and
        /// the first 'is' match wins, so any listed type deriving from another must come before it.
        /// An unlisted type, including a plain StructBaseProperties, yields null.
        /// </summary>
        internal StructBaseProperties CloneTyped()
        {
          StructBaseProperties sectionProperties = null;
          if (this is StructAngleProperties)
            sectionProperties = new StructAngleProperties((this as StructAngleProperties));
          else if (this is StructChannelProperties)
            sectionProperties = new StructChannelProperties((this as StructChannelProperties));
          else if (this is StructCHSProperties)
            sectionProperties = new StructCHSProperties((this as StructCHSProperties));
          else if (this is StructCircProperties)
            sectionProperties = new StructCircProperties((this as StructCircProperties));
          else if (this is StructCProperties)
            sectionProperties = new StructCProperties((this as StructCProperties));
          else if (this is StructDiamProperties)
            sectionProperties = new StructDiamProperties((this as StructDiamProperties));
          else if (this is StructEllipseProperties)
            sectionProperties = new StructEllipseProperties((this as StructEllipseProperties));
          else if (this is StructINUFlange)
            sectionProperties = new StructINUFlange((this as StructINUFlange));
          else if (this is StructIProperties)
            sectionProperties = new StructIProperties((this as StructIProperties));
          else if (this is StructRectCircProperties)
            sectionProperties = new StructRectCircProperties((this as StructRectCircProperties));
          else if (this is StructRectProperties)
            sectionProperties = new StructRectProperties((this as StructRectProperties));
          else if (this is StructRHSProperties)
            sectionProperties = new StructRHSProperties((this as StructRHSProperties));
          else if (this is StructTapAngProperties)
            sectionProperties = new StructTapAngProperties((this as StructTapAngProperties));
          else if (this is StructTaperProperties)
            sectionProperties = new StructTaperProperties((this as StructTaperProperties));
          else if (this is StructTapIProperties)
            sectionProperties = new StructTapIProperties((this as StructTapIProperties));
          else if (this is StructTapTeeProperties)
            sectionProperties = new StructTapTeeProperties((this as StructTapTeeProperties));
          else if (this is StructUserCurveProperties)
            sectionProperties = new StructUserCurveProperties((this as StructUserCurveProperties));
          else if (this is StructGeoPerim)
            sectionProperties = new StructGeoPerim((this as StructGeoPerim));
          else if (this is StructGeoAngle)
            sectionProperties = new StructGeoAngle((this as StructGeoAngle));
          else if (this is StructZProperties)
            sectionProperties = new StructZProperties((this as StructZProperties));
          return sectionProperties;
        }

        /// <summary>
        /// Copies only the six values that AddStepProperties exports. The name, geometry, moduli,
        /// radii of gyration and warping data are left unchanged.
        /// </summary>
        internal void CopyPropertiesFrom(StructBaseProperties sp)
        {
          CrossSectionArea = sp.CrossSectionArea;
          MomentOfInertiaY = sp.MomentOfInertiaY;
          MomentOfInertiaZ = sp.MomentOfInertiaZ;
          TorsionalConstantX = sp.TorsionalConstantX;
          ShearDeformationAreaY = sp.ShearDeformationAreaY;
          ShearDeformationAreaZ = sp.ShearDeformationAreaZ;

        }
        /// <summary>
        /// Return a new StructBaseProperties sized relative to bounds of passed parameter
        /// </summary>
        /// <param name="sect2">Shape whose bounds will determine suitable shape size. Also used to determine general shape type (ie Taper, I, elongated, etc)</param>
        /// <param name="scale">scale applied</param>
        /// <returns> <see cref="StructBaseProperties"/> based on bounds of passed parameter</returns>
        public virtual StructBaseProperties extrapSect2d(StructBaseProperties sect2, double scale)
        { return null; }
        /// <summary>
        /// Return a new StructBaseProperties determined by <paramref name="scale"/> in both width and depth
        /// </summary>
        public virtual StructBaseProperties extrapSect2d(double scale) { return null; }
        /// <summary>
        /// Return a new StructBaseProperties of scaled this
        /// </summary>
        /// <param name="scale">scale applied</param>
        public virtual StructBaseProperties scale(double scale) { return null; }
        /// <summary>
        /// Base hooks that do nothing; each section shape supplies its own native section,
        /// attributes and geometry.
        /// </summary>
        internal virtual SectionCache CreateNativeSection() { return null; }
        public virtual void computeAttributes() { }
        /// <summary>
        /// Rotate outline and central axis of section <paramref name="radAng"/> about (0,0)
        /// </summary>
        public bool Rotate(double radAng, bool setVectors, bool forceSecCentroid, double tol)
        {
          if (mGeom != null)
          {
            mGeom.RotateSection(radAng, setVectors, forceSecCentroid, tol);
            return true;
          }
          return false;
        }
        /// <summary>
        /// Transfrom outline and central axis of section by <paramref name="xform"/>
        /// </summary>
        public bool Transform(Transform xform)
        {
          // Returns false without building geometry when mGeom is null; otherwise the transform is
          // applied to mGeom.
          if (mGeom != null)
          {
            mGeom.ApplyTransform(xform);
            return true;
          }
          return false;
        }
        /// <summary>
        /// Returns Brep representation including IFC Cardinal point and chamfers
        /// </summary>
        public Rhino.Geometry.Brep GetBrepSect(IfcCardinalPointReference ip, bool fillets)
        {
          // Returns null rather than building geometry, and the Brep is not scaled to CAD units.
          return mGeom == null ? null : mGeom.GetBrepSect(ip, fillets);
        }
        /// <summary>
        /// Returns geometric representation of IFC Cardinal point and chamfers including caps to both ends for discountinuous profiles
        /// </summary>
        public Rhino.Geometry.Brep GetBrep(IfcCardinalPointReference ip, bool cap, bool fillets)
        {
          return mGeom == null ? null : mGeom.GetBrep(ip, cap, fillets);
        }
        public Mesh getMesh(IfcCardinalPointReference ip, bool cap, bool fillets)
        {
          // Builds no geometry and applies no CAD scaling, so the mesh comes back just as
          // GeomXsect.GetMesh produces it.
          return mGeom == null ? null : mGeom.GetMesh(ip, cap, fillets);
        }

        /// <summary>
        /// Returns all curves of section's outline.
        /// </summary>
        public List<Curve> getProfileCurvesSI(IfcCardinalPointReference ip, bool fillets)
        {
          // Returns null instead of building geometry when mGeom has not been produced yet.
          if (mGeom != null)
            return mGeom.getProfileCurves(ip, fillets);

          return null;
        }

  

        /// <summary>
        /// Returns outer curve of section's outline
        /// </summary>
        public Curve getOuterProfileCurveSI(IfcCardinalPointReference ip, bool fillets)
        {
          // Builds geometry with tolerance 0.001, which genGeomXSect lowers to 0.0001; the curve
          // is not scaled to CAD units.
          if (mGeom == null)
            genGeomXSect(false, 0.001);
          if (mGeom != null)
            return mGeom.GetOuterProfileCurve( ip, fillets);
          return null;
        }
        /// <summary>
        /// Base defaults: no alternative native section, no transform support, and no section
        /// treated as matching.
        /// </summary>
        internal virtual SectionCache CreateNativeSectionAlt() { return null; }
        internal virtual bool TransformSection(Transform xform, double tol) { return false; }
        internal virtual bool MatchesSection(StructBaseProperties sp, double tol) { return false; }
        public void genGeomXSect(bool forceSecCentroid, double tol)
        {
          // The tolerance is never coarser than 0.0001: 0.01 becomes 0.0001, while 1e-6 stays
          // 1e-6.
          double tolOverride = Math.Min(0.0001, tol);
          genGeomXSectWorker(forceSecCentroid, tolOverride);
        }
        protected virtual void genGeomXSectWorker(bool forceSecCentroid, double tol) { }
        /// <summary>
        /// Neither method checks mGeom for null, so geometry must already exist; Face or
        /// genGeomXSect builds it.
        /// </summary>
        public virtual double getWidth() { return mGeom.GetYExtent(); }
        public virtual double getDepth() { return mGeom.GetZExtent(); }
        /// <summary>
        /// The base produces no meshes and returns false, leaving all four references null.
        /// </summary>
        internal virtual bool GenerateSectionMeshes(double t, ref Mesh mTop, ref Mesh mBottom, ref Mesh mLeft, ref Mesh mRight) { return false; }
        protected internal GeomXsect calcXSectFromCurve(List<Curve> curves, List<Curve> noFillets, bool forceSecCentroid, double tol)
        {
          Mesh mTop = null;
          Mesh mBottom = null;
          Mesh mLeft = null;
          Mesh mRight = null;
          // Meshes are requested with t = 1 before the outline is built. In the base class they
          // stay null and are passed to GeomXsect as null.
          GenerateSectionMeshes(1, ref mTop, ref mBottom, ref mLeft, ref mRight);
          GeomXsect xSectionGeom = new GeomXsect(mName, mTop, mBottom, mLeft, mRight);
          xSectionGeom.BuildSection(curves, noFillets, forceSecCentroid, tol);
        
          // The result is only returned; the caller must assign it to mGeom or use it directly.
          return xSectionGeom;
        }

        internal static StructBaseProperties FromIfcProfile(IfcProfileDef profileDef)
        {
          // Database values are multiplied by ScaleSI; a profile with no database uses factor 1.
          double value = profileDef.Database == null ? 1 : profileDef.Database.ScaleSI;
          double tol = profileDef.Database == null ? 1e-5 : profileDef.Database.Tolerance;
          string name = profileDef.Name;
          // Derived IFC types are tested before the types they extend, such as hollow circle
          // before circle and rounded or hollow rectangle before rectangle, so the more specific
          // mapping wins.
          if (profileDef is IfcCircleHollowProfileDef)
          {
            IfcCircleHollowProfileDef p = (profileDef as IfcCircleHollowProfileDef);
            // IFC gives a radius, and it is doubled here into the diameter the constructor takes.
            return new StructCHSProperties(name, p.mRadius * 2 * value, p.mWallThickness * value);
          }
          else if (profileDef is IfcCircleProfileDef)
          {
            IfcCircleProfileDef p = (profileDef as IfcCircleProfileDef);
            return new StructCircProperties(name, p.mRadius * 2 * value);
          }
          else if (profileDef is IfcCShapeProfileDef)
          {
            IfcCShapeProfileDef p = (profileDef as IfcCShapeProfileDef);
            return new StructCProperties(name, p.Depth * value, p.Width * value, p.Girth * value, p.WallThickness * value, p.InternalFilletRadius * value);
          }
          else if (profileDef is IfcEllipseProfileDef)
          {
            IfcEllipseProfileDef p = (profileDef as IfcEllipseProfileDef);
            return new StructEllipseProperties(name, p.mSemiAxis1 * value, p.mSemiAxis2 * value);
          }
          else if (profileDef is IfcAsymmetricIShapeProfileDef)
          {
            IfcAsymmetricIShapeProfileDef p = (profileDef as IfcAsymmetricIShapeProfileDef);
            // A NaN top flange width or thickness falls back to the bottom flange value, so a
            // section defined only by its bottom flange becomes symmetric.
            StructAsymmetricIProperties sp = new StructAsymmetricIProperties(name, p.mOverallDepth * value, (double.IsNaN(p.mTopFlangeWidth) ? p.mBottomFlangeWidth : p.mTopFlangeWidth) * value, p.mBottomFlangeWidth * value, p.mWebThickness * value, (double.IsNaN(p.mTopFlangeThickness) ? p.mBottomFlangeThickness : p.mTopFlangeThickness) * value, p.mBottomFlangeThickness * value);
            if (!double.IsNaN(p.BottomFlangeEdgeRadius))
              sp.SpareValue = p.BottomFlangeEdgeRadius;
            return sp;
          }
          else if (profileDef is IfcIShapeProfileDef)
          {
            IfcIShapeProfileDef p = (profileDef as IfcIShapeProfileDef);
            return new StructIProperties(name, p.mOverallDepth * value, p.mOverallWidth * value, p.mWebThickness * value, p.mFlangeThickness * value, p.mFilletRadius * value);
          }
          else if (profileDef is IfcLShapeProfileDef)
          {
            IfcLShapeProfileDef p = (profileDef as IfcLShapeProfileDef);
            // The single IFC thickness fills both thickness arguments; the root and edge radii are
            // set after construction.
            StructAngleProperties angleProperties = new StructAngleProperties(name, p.mDepth * value, p.mWidth * value, p.mThickness * value, p.mThickness * value);
            angleProperties.RootRadiusValue = p.mFilletRadius * value;
            angleProperties.EdgeRadiusValue = p.mEdgeRadius * value;
            return angleProperties;
          }
          else if (profileDef is IfcRectangleHollowProfileDef)
          {
            // The rectangle is passed as YDim then XDim, with the wall thickness and the outer and
            // inner fillet radii scaled by the same factor.
            IfcRectangleHollowProfileDef p = (profileDef as IfcRectangleHollowProfileDef);
            // Values found in the attached property sets override the wall and inner fillet values
            // taken from the profile. A value that cannot be cast to double is ignored, so the
            // earlier value is kept.
            double t1 = p.mWallThickness;
            double t2 = t1;
            double innerRadius = p.mInnerFilletRadius;
            foreach (IfcProfileProperties profProps in p.HasProperties)
            {
              IfcProperty prop;
              if (profProps.Properties.TryGetValue("InnerFilletRadius", out prop))
              {
                IfcPropertySingleValue ip = prop as IfcPropertySingleValue;
                if (ip != null)
                {
                  try
                  {
                    innerRadius = (double)ip.NominalValue.Value;
                  }
                  catch
                  {
                  }
                }
              }
              if (profProps.Properties.TryGetValue("WallThickness", out prop))
              {
                IfcPropertySingleValue ip = prop as IfcPropertySingleValue;
                if (ip != null)
                {
                  try
                  {
                    t1 = (double)ip.NominalValue.Value;
                  }
                  catch
                  {
                  }
                }
              }
            }
            return new StructRHSProperties(name, p.mYDim * value, p.mXDim * value, t2 * value, t1 * value, p.mOuterFilletRadius * value, innerRadius * value);
          }
          else if (profileDef is IfcRoundedRectangleProfileDef)
          {
            IfcRoundedRectangleProfileDef p = (profileDef as IfcRoundedRectangleProfileDef);
            return new StructRectCircProperties(name, p.mYDim * value, p.mXDim * value, p.mRoundingRadius * value);
          }
          else if (profileDef is IfcRectangleProfileDef)
          {
            IfcRectangleProfileDef p = (profileDef as IfcRectangleProfileDef);
            return new StructRectProperties(name, p.mYDim * value, p.mXDim * value);
          }
          else if (profileDef is IfcTrapeziumProfileDef)
          {
            IfcTrapeziumProfileDef p = (profileDef as IfcTrapeziumProfileDef);
            return new StructTaperProperties(name, p.mYDim * value, p.mTopXDim * value, p.mBottomXDim * value);
          }
          else if (profileDef is IfcTShapeProfileDef)
          {
            IfcTShapeProfileDef p = (profileDef as IfcTShapeProfileDef);
            // The T profile's single web thickness fills both web arguments of the tapered tee.
            return new StructTapTeeProperties(name, p.mDepth * value, p.mFlangeWidth * value, p.mWebThickness * value, p.mWebThickness * value, p.mFlangeThickness * value);
          }
          else if (profileDef is IfcUShapeProfileDef)
          {
            IfcUShapeProfileDef p = (profileDef as IfcUShapeProfileDef);
            return new StructChannelProperties(name, p.mDepth * value, p.mFlangeWidth * value, p.mWebThickness * value, p.mFlangeThickness * value, p.mFilletRadius * value, p.mEdgeRadius * value);
          }
          else if (profileDef is IfcZShapeProfileDef)
          {
            IfcZShapeProfileDef p = (profileDef as IfcZShapeProfileDef);
            // The second argument is twice the flange width less half the web. Flange width 60 and
            // web 6 give 2 * (60 - 3) = 114 before scaling.
            return new StructZProperties(name, p.mDepth * value, 2 * (p.mFlangeWidth - p.mWebThickness / 2) * value, p.mWebThickness * value, p.mFlangeThickness * value, p.mFilletRadius * value, p.mEdgeRadius * value);
          }
          else if (profileDef is IfcDerivedProfileDef)
          {
            // The parent profile is converted recursively, and the operator transform is stored on
            // that result, which is then returned.
            IfcDerivedProfileDef p = (profileDef as IfcDerivedProfileDef);
            StructBaseProperties p1 = FromIfcProfile(p.ParentProfile);
            p1.ProfileTransform = p.Operator.Transform();
            return p1;
          }
          // A profile with no mapped shape falls back to the raw values from
          // Pset_ProfileMechanical; entries whose value has an unexpected measure type are
          // skipped.
          double A = 0;
          double Iyy = 0;
          double Izz = 0;
          double It = 0;
          double massPerLength = 0;
          {
            bool b = false;
            foreach (IfcProfileProperties ipp in profileDef.mHasProperties)
            {
              if (string.Compare(ipp.Name, "Pset_ProfileMechanical") == 0)
              {
                b = true;
                foreach (IfcProperty p in ipp.Properties.Values)
                {
                  IfcPropertySingleValue value2 = p as IfcPropertySingleValue;
                  if (value2 == null)
                  { }
                  else if (string.Compare(value2.Name, "CrossSectionArea") == 0)
                  {
                    IfcAreaMeasure s = value2.NominalValue as IfcAreaMeasure;
                    if (s != null)
                      A = s.Measure;
                  }
                  else if (string.Compare(value2.Name, "MomentOfInertiaY") == 0)
                  {
                    IfcMomentOfInertiaMeasure s = value2.NominalValue as IfcMomentOfInertiaMeasure;
                    if (s != null)
                      Iyy = s.Measure;
                  }
                  else if (string.Compare(value2.Name, "MomentOfInertiaZ") == 0)
                  {
                    IfcMomentOfInertiaMeasure s = value2.NominalValue as IfcMomentOfInertiaMeasure;
                    if (s != null)
                      Izz = s.Measure;
                  }
                  else if (string.Compare(value2.Name, "TorsionalConstantX") == 0)
                  {
                    IfcMomentOfInertiaMeasure s = value2.NominalValue as IfcMomentOfInertiaMeasure;
                    if (s != null)
                      It = s.Measure;
                  }
                  else if (string.Compare(value2.Name, "MomentOfInertiaY") == 0)
                  {
                    IfcMassPerLengthMeasure s = value2.NominalValue as IfcMassPerLengthMeasure;
                    if (s != null)
                      massPerLength = s.Measure * 9.806;
                  }
                }
              }
            }
            // With no Pset_ProfileMechanical set at all, the area becomes 1; the shear areas are
            // always zero on this path.
            if (!b)
              A = 1;
            return new StructBaseProperties(name, A, Iyy, Izz, It, 0, 0);
          }
        }

        #region Serialize
        public IfcProfileDef GetIFC(DatabaseIfc db, double scale)
        {
          // A fresh list collects the property ids and is not returned to the caller.
          return BuildIfcProfile(db, "", scale, new List<int>());
        }
        /// <summary>
        /// Overriden in subclasses with specific <see cref="StructBaseProperties"/> corresponding to IFC desription <paramref name="db"/>.
        /// </summary>
        internal virtual IfcProfileDef BuildIfcProfile(DatabaseIfc db, string v, double scale, List<int> props)
        {
          // The base class gives no profile for IFC2x3. Otherwise it creates a plain IfcProfileDef
          // named v and adds its mechanical properties.
          if (db != null && db.Release == ReleaseVersion.IFC2x3)
            return null;
          IfcProfileDef profileDef = new IfcProfileDef(db, v);
          return AddStepProperties(profileDef, scale, props);
        }
        internal IfcProfileDef AddStepProperties(IfcProfileDef profileDef, double scale, List<int> props)
        {
          // Values are exported only when the area is positive. Without a database, or for
          // releases before IFC4, IfcStructuralProfileProperties is used; otherwise
          // Pset_ProfileMechanical is used, and the new StepId is appended to props.
          if (CrossSectionArea > 0)
          {
            if (profileDef.Database == null || profileDef.Database.Release < ReleaseVersion.IFC4)
              props.Add(new IfcStructuralProfileProperties(profileDef) { CrossSectionArea = this.CrossSectionArea, MomentOfInertiaY = this.MomentOfInertiaY, MomentOfInertiaZ = this.MomentOfInertiaZ, TorsionalConstantX = this.TorsionalConstantX, ShearDeformationAreaY = this.ShearDeformationAreaY, ShearDeformationAreaZ = this.ShearDeformationAreaZ }.StepId);
            else
              props.Add(new Pset_ProfileMechanical(profileDef) { CrossSectionArea = this.CrossSectionArea, MomentOfInertiaY = this.MomentOfInertiaY, MomentOfInertiaZ = this.MomentOfInertiaZ, TorsionalConstantX = this.TorsionalConstantX, ShearAreaY = this.ShearDeformationAreaY, ShearAreaZ = this.ShearDeformationAreaZ }.StepId);
          }
          return profileDef;
        }
        #endregion


        /// <summary>
        /// Keeps the supplied point and connectivity lists as given rather than copying them, so
        /// changes made through Transform are seen by every holder of the point list.
        /// </summary>
        public class StructSectMesh
        {
          public List<Point3d> mFacePoints;
          public List<int> mFaceConns;
          public List<int> mSideConns;
          public StructSectMesh(List<Point3d> facePoints, List<int> faceConn, List<int> sideConn)
          {
            mFacePoints = facePoints;
            mFaceConns = faceConn;
            mSideConns = sideConn;
          }
          public void Transform(Transform xform)
          {
            int cnt = mFacePoints.Count;
            for (int i = 0; i < cnt; i++)
            {
              // Point3d is a value type, so each point is read, transformed and written back;
              // transforming the loop copy alone would leave the list unchanged.
              Point3d p = mFacePoints[i];
              p.Transform(xform);
              mFacePoints[i] = p;
            }
          }
        }
      }

    }
  }
}
