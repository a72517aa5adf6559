/*
 * Builds a plane interactively in Rhino in three picks (origin, axis direction, rotation about
 * that axis). Each pick is a GetPoint subclass that recomputes a candidate plane on every mouse
 * move and previews it with the shared grid drawing in PlanePicker.DrawPlaneAxes. The result of
 * each stage seeds the next, and a cancel or unmatched option at any stage ends with Plane.Unset.
 * The rest supplies a GetObject that accepts only listed object ids, a name-sorted layer list, and
 * display conduits that draw arrows, a mesh, 2D text labels and numbered dots with depth testing
 * turned off so they stay visible over scene geometry.
 */
using System;
using System.Collections.Generic;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Display;
using System.Drawing;
namespace ZenviNia.SolviFen
{
  public class GetFilteredObjects : GetObject
  {
    /// <summary>
    /// Used as a set keyed by object id; duplicate ids in the input collapse to one entry.
    /// </summary>
    private Dictionary<System.Guid, System.Guid> accepted = new Dictionary<System.Guid, System.Guid>();
    public GetFilteredObjects(IEnumerable<System.Guid> acceptedeObjects)
    {
      foreach(Guid g in acceptedeObjects)
        accepted[g] = g;
    }
    /// <summary>
    /// Rhino offers each candidate object here, and only objects whose id was passed to the
    /// constructor can be selected.
    /// </summary>
    public override bool CustomGeometryFilter(RhinoObject rhObject, GeometryBase geometry, ComponentIndex componentIndex)
    {
      return accepted.ContainsKey(rhObject.Id);
    }
  }
}
internal class PlanePicker
{
  /// <summary>
  /// Returns Plane.Unset when the user cancels or picks an option that matches none of the compared
  /// names. The while loop body returns on every path, so it runs at most once.
  /// </summary>
  public static Plane PickPlane()
  {
    Plane origin = Plane.Unset;
    OriginPicker originPicker = new OriginPicker();
    GetResult result = originPicker.Get();
    while(result == GetResult.Option)
    {
      string option = originPicker.Option().EnglishName;
      // Each origin-stage option name is compared case-sensitively against a string-table entry
      // and maps straight to a world plane, skipping the later stages.
      if(string.Compare(option, StringTable.nqc(4920), false) == 0)
        return Plane.WorldXY;
      if(string.Compare(option, StringTable.nqc(4914), false) == 0)
        return Plane.WorldZX;
      if(string.Compare(option, StringTable.nqc(4810), false) == 0)
        return Plane.WorldYZ;
      return Plane.Unset;
    }
    if(result == GetResult.Point)
    {
      origin = originPicker.OriginPlane;
      // OriginPlane is only filled by a mouse move, so a point entered without moving the mouse
      // falls back to the view's construction plane, or WorldXY when there is no view.
      if(!origin.IsValid)
      {
        RhinoView view = originPicker.View();
        origin = view != null ? view.ActiveViewport.ConstructionPlane() : Plane.WorldXY;
      }
      origin.Origin = originPicker.Point();
    }
    else
      return Plane.Unset;
    Plane aligned = origin;
    AxisPicker axisPicker = new AxisPicker(origin);
    result = axisPicker.Get();
    if(result == GetResult.Option)
    {
      string axisOption = axisPicker.Option().EnglishName;
      // One axis option keeps the origin plane as is; the other three return planes at the picked
      // origin spanned by world X/Y, Y/Z and Z/X.
      if(string.Compare(axisOption, StringTable.nqc(4802), false) == 0)
        return origin;
      if(string.Compare(axisOption, StringTable.nqc(4831), false) == 0)
        return new Plane(origin.Origin, Vector3d.XAxis, Vector3d.YAxis);
      else if(string.Compare(axisOption, StringTable.nqc(4842), false) == 0)
        return new Plane(origin.Origin, Vector3d.YAxis, Vector3d.ZAxis);
      else if(string.Compare(axisOption, StringTable.nqc(4837), false) == 0)
        return new Plane(origin.Origin, Vector3d.ZAxis, Vector3d.XAxis);
      return Plane.Unset;
    }
    else if(result == GetResult.Point)
      aligned = AlignToPoint(origin, axisPicker.Point());
    else
      return Plane.Unset;
    Plane rotated = aligned;
    RotationPicker rotationPicker = new RotationPicker(aligned);
    result = rotationPicker.Get();
    if(result == GetResult.Point)
      rotated = AlignXAxisToPoint(aligned, rotationPicker.Point());
    else
      return Plane.Unset;
    bool valid = rotated.IsValid;
    if(valid)
      return rotated;
    return Plane.Unset;
  }
  /// <summary>
  /// Rotates the plane about its origin so its X axis points at spt. For WorldXY and spt (0,3,0)
  /// this is a 90 degree turn about Z, leaving X along (0,1,0). A point at the origin leaves the
  /// plane unchanged, since no direction exists.
  /// </summary>
  internal static Plane AlignToPoint(Plane location, Point3d spt)
  {
    Vector3d direction = spt - location.Origin;
    if(!direction.IsZero)
    {
      Transform xf = Transform.Rotation(location.XAxis, direction, location.Origin);
      location.Transform(xf);
    }
    return location;
  }
  internal static Plane AlignXAxisToPoint(Plane location, Point3d spt)
  {
    Vector3d direction = spt - location.Origin;
    // A zero direction would make the cross products in AlignToNormal zero, so the plane is
    // returned unchanged instead.
    if(!direction.IsZero)
      return AlignToNormal(location, direction);
    else
      return location;
  }
  /// <summary>
  /// Rebuilds the axes so Y points along normal. For WorldXY and normal (0,5,0): v = (5,0,0),
  /// vector = (25 in Z), giving X (1,0,0), Y (0,1,0), Z (0,0,1).
  /// </summary>
  private static Plane AlignToNormal(Plane location, Vector3d normal)
  {
    Vector3d v = Vector3d.CrossProduct(normal, location.ZAxis);
    Vector3d vector = Vector3d.CrossProduct(v, normal);
    v.Unitize();
    normal.Unitize();
    vector.Unitize();
    // IsParallelTo returns -1 when the current X axis points opposite v within a one-degree
    // tolerance (pi/180 radians). X and Z are then negated so X keeps its old sense while the
    // frame stays right-handed.
    if(location.XAxis.IsParallelTo(v, 0.017453292519943295) < 0)
    {
      location.XAxis = -v;
      location.YAxis = normal;
      location.ZAxis = -vector;
    }
    else
    {
      location.XAxis = v;
      location.YAxis = normal;
      location.ZAxis = vector;
    }
    return location;
  }
  /// <summary>
  /// Draws an 11 by 11 line grid on the plane, with the X axis in dark red and the Y axis in dark
  /// green, each with an arrowhead. Nothing is drawn if the viewport cannot give a world-to-screen
  /// scale at the origin.
  /// </summary>
  internal static void DrawPlaneAxes(DisplayPipeline display, RhinoViewport vp, Plane pl)
  {
    double dScale;
    if(vp.GetWorldToScreenScale(pl.Origin, out dScale))
    {
      double spacing = 10.0;
      // Keeps the whole grid at least 20 pixels across. At 1 pixel per unit, spacing becomes 20
      // and then 4 after the 0.2 factor, so the grid spans plus or minus 20 units. At 5 pixels per
      // unit, spacing stays 10 and becomes 2.
      if(spacing * dScale < 20)
      {
        spacing = 20 / dScale;
      }
      spacing *= 0.2;
      for(Int32 i = -5; i <= 5; i++)
      {
        Point3d startPt = pl.PointAt(-5 * spacing, i * spacing);
        Point3d endPt = pl.PointAt(5 * spacing, i * spacing);

        // The centre row is the X axis: its negative half is drawn grey and its positive half
        // thick red, ending in a filled triangle whose tip lies half a cell past the grid edge.
        if(i == 0)
        {
          Point3d origin = pl.Origin;
          Point3d tip = pl.PointAt(5.5 * spacing, i * spacing);
          Point3d arrowLeft = pl.PointAt(5 * spacing, (i - 0.25) * spacing);
          Point3d arrowRight = pl.PointAt(5 * spacing, (i + 0.25) * spacing);
          display.DrawLine(startPt, origin, Color.Gray);
          display.DrawLine(origin, endPt, Color.DarkRed, 3);
          display.DrawPolygon(new Point3d[] { arrowLeft, tip, arrowRight }, Color.DarkRed, true);
        }
        else
        {
          display.DrawLine(startPt, endPt, Color.Gray);
        }

      }

      for(Int32 i = -5; i <= 5; i++)
      {
        Point3d startPt = pl.PointAt(i * spacing, -5 * spacing);
        Point3d endPt = pl.PointAt(i * spacing, 5 * spacing);

        if(i == 0)
        {
          Point3d origin = pl.Origin;
          Point3d tip = pl.PointAt(i * spacing, 5.5 * spacing);
          Point3d arrowLeft = pl.PointAt((i - 0.25) * spacing, 5 * spacing);
          Point3d arrowRight = pl.PointAt((i + 0.25) * spacing, 5 * spacing);
          display.DrawLine(startPt, origin, Color.Gray);
          display.DrawLine(origin, endPt, Color.DarkGreen, 3);
          display.DrawPolygon(new Point3d[] { arrowLeft, tip, arrowRight }, Color.DarkGreen, true);
        }
        else
          display.DrawLine(startPt, endPt, Color.Gray);
      }
    }
  }
  internal class OriginPicker : GetPoint
  {
    private Plane plane;
    public Plane OriginPlane { get { return plane; } }
    public OriginPicker()
    {
      plane = Plane.Unset;
      SetCommandPrompt(StringTable.nqc(4738));
      MouseMove += new EventHandler<GetPointMouseEventArgs>(UpdatePlane);
      DynamicDraw += new EventHandler<GetPointDrawEventArgs>(DrawPreview);
      AddOption(StringTable.nqc(4673));
      AddOption(StringTable.nqc(5304));
      AddOption(StringTable.nqc(5245));
    }
    /// <summary>
    /// Tracks the cursor on the active viewport's construction plane, so the preview and
    /// OriginPlane follow the viewport under the mouse.
    /// </summary>
    private void UpdatePlane(object sender, GetPointMouseEventArgs e)
    {
      Plane construction = e.Viewport.ConstructionPlane();
      construction.Origin = e.Point;
      this.plane = construction;
    }
    private void DrawPreview(object sender, GetPointDrawEventArgs e)
    {
      if(!this.plane.IsValid)
        return;
      PlanePicker.DrawPlaneAxes(e.Display, e.Viewport, this.plane);
    }
  }
  private class AxisPicker : GetPoint
  {
    private Plane location;
    private Plane axisPlane;
    public Plane AxisPlane { get { return axisPlane; } }
    public AxisPicker(Plane locationPlane)
    {
      location = locationPlane;
      axisPlane = locationPlane;
      SetCommandPrompt(StringTable.nqc(7140));
      MouseMove += new EventHandler<GetPointMouseEventArgs>(UpdatePlane);
      DynamicDraw += new EventHandler<GetPointDrawEventArgs>(DrawPreview);
      // The base point gives Rhino a rubber-band line from the chosen origin to the cursor.
      SetBasePoint(locationPlane.Origin, false);
      AddOption(StringTable.nqc(7051));
      AddOption(StringTable.nqc(7064));
      AddOption(StringTable.nqc(7059));
      AddOption(StringTable.nqc(7086));
    }
    private void UpdatePlane(object sender, GetPointMouseEventArgs e)
    {
      // Always aligns from the stored origin plane rather than the last preview, so successive
      // mouse moves do not accumulate rotations.
      axisPlane = PlanePicker.AlignToPoint(location, e.Point);
    }
    private void DrawPreview(object sender, GetPointDrawEventArgs e)
    {
      if(!axisPlane.IsValid)
        return;
      PlanePicker.DrawPlaneAxes(e.Display, e.Viewport, axisPlane);
    }
  }
  private class RotationPicker : GetPoint
  {
    private Plane location;
    private Plane rotatedPlane;
    public Plane RotatedPlane { get { return rotatedPlane; } }
    public RotationPicker(Plane locationPlane)
    {
      location = locationPlane;
      rotatedPlane = locationPlane;
      SetCommandPrompt(StringTable.nqc(7101));
      MouseMove += new EventHandler<GetPointMouseEventArgs>(UpdatePlane);
      DynamicDraw += new EventHandler<GetPointDrawEventArgs>(DrawPreview);
      SetBasePoint(locationPlane.Origin, false);
      // Restricts picks to the plane through the origin normal to the current X axis. The picked
      // direction is then perpendicular to X, so AlignToNormal turns the plane about X with Y
      // toward the cursor.
      Plane plane = new Plane(locationPlane.Origin, locationPlane.XAxis);
      Constrain(plane, false);
    }
    private void UpdatePlane(object sender, GetPointMouseEventArgs e)
    {
      rotatedPlane = PlanePicker.AlignXAxisToPoint(location, e.Point);
    }
    private void DrawPreview(object sender, GetPointDrawEventArgs e)
    {
      if(!rotatedPlane.IsValid)
        return;
      PlanePicker.DrawPlaneAxes(e.Display, e.Viewport, rotatedPlane);
    }
  }
}
/// <summary>
/// A capacity of 64 is reserved up front; the array constructor copies layers in the given order.
/// </summary>
internal class LayerList : List<Layer>
{
  internal LayerList() : base() { Capacity = 64; }
  internal LayerList(Layer[] laySorted)
  {
    Capacity = 64;
    for(int nq = 0; nq < laySorted.Length; nq++)
      Add(laySorted[nq]);
  }
  internal void SortByName()
  {
    Sort(CompareNamesDescending);
  }
  /// <summary>
  /// Arguments are swapped so names sort from Z to A, for example B, A, C becomes C, B, A.
  /// </summary>
  private static int CompareNamesDescending(Layer first, Layer second)
  {
    return string.Compare(second.Name, first.Name);
  }
}
internal class ColoredSegment
{
  internal Point3d StartPoint;
  internal Point3d EndPoint;
  internal Color Colour;
  internal ColoredSegment(Point3d p1, Point3d p2, Color c)
  {
    StartPoint = p1;
    EndPoint = p2;
    Colour = c;
  }
}
internal class TextLabel
{
  internal Point3d Location;
  internal string Text;
  internal TextLabel(string s, Point3d p)
  {
    Location = p;
    Text = s;
  }
}
/// <summary>
/// Field initializers run before the constructor body, so the passed list and flag replace the
/// defaults.
/// </summary>
internal class ArrowConduit : DisplayConduit
{
  internal ArrowConduit(List<ColoredSegment> l, bool d)
    : base()
  {
    Arrows = l;
    DottedLines = d;
  }
  internal List<ColoredSegment> Arrows = new List<ColoredSegment>();
  internal bool DottedLines = true;
  protected override void PostDrawObjects(DrawEventArgs e)
  {
    DisplayPipeline dp = e.Display;
    // Depth testing and writing are turned off so the arrows draw over existing objects, then
    // turned back on for later drawing.
    dp.EnableDepthTesting(false);
    {
      DisplayPipeline dp1 = e.Display;
      dp1.EnableDepthWriting(false);
      if(DottedLines)
      {
        for(int nq = 0; nq < Arrows.Count; nq++)
        {
          ColoredSegment d = Arrows[nq];
          if(d != null)
          {
            e.Display.DrawDottedLine(d.StartPoint, d.EndPoint, d.Colour);
            // This Line overload starts at StartPoint and runs 0.75 units along the segment's
            // direction, so the arrow length does not depend on the segment length. Null entries
            // are skipped.
            e.Display.DrawArrow(new Line(d.StartPoint, d.EndPoint - d.StartPoint, 0.75), d.Colour);
          }
        }
      }
      else
      {
        for(int nq = 0; nq < Arrows.Count; nq++)
        {
          ColoredSegment d = Arrows[nq];
          if(d != null)
            e.Display.DrawArrow(new Line(d.StartPoint, d.EndPoint - d.StartPoint, 0.75), d.Colour);
        }
      }
      e.Display.EnableDepthTesting(true);
    }
    e.Display.EnableDepthWriting(true);
  }
}
internal class MeshConduit : DisplayConduit
{
  internal MeshConduit(Mesh m)
  {
    Mesh = m;
  }
  internal Mesh Mesh = null;
  /// <summary>
  /// Adding the mesh box to the scene bounds keeps the mesh from being clipped by the view's near
  /// and far planes.
  /// </summary>
  protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
  {
    e.IncludeBoundingBox(Mesh.GetBoundingBox(false));
  }
  protected override void PostDrawObjects(DrawEventArgs e)
  {
    DisplayPipeline dp = e.Display;
    dp.EnableDepthTesting(false);
    {
      DisplayPipeline dp1 = e.Display;
      dp1.EnableDepthWriting(false);
      // Shaded display modes get the mesh in the shared yellow material; other modes show only its
      // vertices in yellow.
      if(e.Display.ShadingRequired)
        e.Display.DrawMeshShaded(Mesh, YellowMaterial);
      else
        e.Display.DrawMeshVertices(Mesh, System.Drawing.Color.Yellow);
      e.Display.EnableDepthTesting(true);
    }
    e.Display.EnableDepthWriting(true);
  }
  internal static DisplayMaterial YellowMaterial = new DisplayMaterial(System.Drawing.Color.Yellow);
}
namespace ZenviNia.SolviFen
{
  public class ggTextConduit : DisplayConduit
  {
    internal List<TextLabel> Labels;
    internal void Disable() { base.Enabled = false; }
    internal void Enable() { base.Enabled = true; }
    internal Color Colour = Color.Yellow;
    internal Rhino.Geometry.Vector2d Offset = new Rhino.Geometry.Vector2d();
    public ggTextConduit() : base() { }
    /// <summary>
    /// This constructor leaves the conduit disabled, so Enable must be called before anything
    /// shows. Labels must be assigned before drawing because the loop reads its Count.
    /// </summary>
    internal ggTextConduit(List<TextLabel> l, Color c, int x, int y)
    {
      base.Enabled = false;
      Labels = l;
      Colour = c;
      Offset = new Rhino.Geometry.Vector2d(x, y);
    }
    protected override void PostDrawObjects(DrawEventArgs e)
    {
      DisplayPipeline dp = e.Display;
      dp.EnableDepthTesting(false);
      {
        DisplayPipeline dp1 = e.Display;
        dp1.EnableDepthWriting(false);
        for(int nq = 0; nq < Labels.Count; nq++)
        {
          TextLabel d = Labels[nq];
          if(d != null)
          {
            // Labels are placed in screen pixels: the world location is projected to client
            // coordinates and Offset is added in pixels, so the text keeps a fixed screen offset
            // at any zoom.
            Rhino.Geometry.Point2d p = e.Viewport.WorldToClient(d.Location);
            e.Display.Draw2dText(d.Text, Colour, p + Offset, false);
          }
        }
        e.Display.EnableDepthTesting(true);
      }
      e.Display.EnableDepthWriting(true);
    }
  }
}
internal class ContourPoint
{
  internal Rhino.Geometry.Point3d Location;
  internal int Value;
  internal ContourPoint(int _number, Rhino.Geometry.Point3d pt)
  {
    Location = pt;
    Value = _number;
  }
}
namespace ZenviNia.SolviFen
{
  public class ggContourSphereConduit : DisplayConduit
  {
    internal List<ContourPoint> Contours;
    internal double Scale = 1;
    public ggContourSphereConduit() : base() { }
    /// <summary>
    /// Starts disabled like the text conduit; levels sets the divisor used for colouring.
    /// </summary>
    internal ggContourSphereConduit(List<ContourPoint> l, int levels)
    {
      base.Enabled = false;
      Contours = l;
      SetScale(levels);
    }
    internal void SetScale(int levels)
    {
      // Clamps the divisor to at least 1, so zero or negative levels cannot divide by zero or flip
      // signs.
      Scale = Math.Max(levels, 1);
    }
    protected override void PostDrawObjects(DrawEventArgs e)
    {
      DisplayPipeline dp = e.Display;
      dp.EnableDepthTesting(false);
      {
        DisplayPipeline dp1 = e.Display;
        dp1.EnableDepthWriting(false);
        // A value of -1 marks a point to draw white; every other value is coloured from Value /
        // Scale, for example value 3 with 6 levels passes 0.5 to contourColour.
        int macroNumber = -1;
        for(int nq = 0; nq < Contours.Count; nq++)
        {
          ContourPoint d = Contours[nq];
          if(d != null)
          {
            Color drawColor = Color.White;
            if(d.Value != macroNumber)
            {
              double dd = d.Value / Scale;
              drawColor = valleBex.contourColour(dd);
            }
            Rhino.Geometry.Point3d p = d.Location;
            // The dot shows the integer value as text and uses the same colour for fill and text.
            e.Display.DrawDot(p, d.Value.ToString(), drawColor, drawColor);
          }
        }
        e.Display.EnableDepthTesting(true);
      }
      e.Display.EnableDepthWriting(true);
    }
  }
}
