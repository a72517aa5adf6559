// The start: the CAD program's own commands the jobs need for input (points, curves, surfaces, meshes, units, open).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.StandIn;

public static class DrawingCommands
{
    public static void Register()
    {
        Command.Register(new PointCommand());
        Command.Register(new LineCommand());
        Command.Register(new PolylineCommand());
        Command.Register(new InterpCrvCommand());
        Command.Register(new CircleCommand());
        Command.Register(new PlaneSrfCommand());
        Command.Register(new BoxCommand());
        Command.Register(new MeshCommand());
        Command.Register(new MeshPlaneCommand());
        Command.Register(new BlockCommand());
        Command.Register(new UnitsCommand());
        Command.Register(new OpenCommand());
    }

    internal static GetResult GetPoint(string prompt, Point3d basePoint, out Point3d point)
    {
        GetPoint gp = new GetPoint();
        gp.SetCommandPrompt(prompt);
        if (basePoint.IsValid)
            gp.SetBasePoint(basePoint, true);
        GetResult result = gp.Get();
        point = gp.Point();
        return result;
    }

    // Two opposite corners in the plane parallel to world XY through the first one.
    internal static bool GetRectangle(out Plane plane, out Interval x, out Interval y)
    {
        plane = Plane.WorldXY;
        x = Interval.Unset;
        y = Interval.Unset;
        return GetPoint("First corner of plane", Point3d.Unset, out Point3d a) == GetResult.Point
            && GetRectangle(a, out plane, out x, out y) == Result.Success;
    }

    // The other corner from the first one a: Cancel when it is not typed, Failure when the corners share an x or a y.
    internal static Result GetRectangle(Point3d a, out Plane plane, out Interval x, out Interval y)
    {
        plane = Plane.WorldXY;
        x = Interval.Unset;
        y = Interval.Unset;
        if (GetPoint("Other corner", a, out Point3d b) != GetResult.Point)
            return Result.Cancel;
        if (Math.Abs(a.X - b.X) <= 0 || Math.Abs(a.Y - b.Y) <= 0)
        {
            Console.WriteLine("The corners must differ in x and in y");
            return Result.Failure;
        }
        plane.Origin = new Point3d(0, 0, a.Z);
        x = new Interval(Math.Min(a.X, b.X), Math.Max(a.X, b.X));
        y = new Interval(Math.Min(a.Y, b.Y), Math.Max(a.Y, b.Y));
        return Result.Success;
    }
}

public class PointCommand : Command
{
    public override string EnglishName => "Point";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
        Result rc = RhinoGet.GetPoint("Location of point object", false, out Point3d point);
        if (rc == Result.Success)
            doc.Objects.AddPoint(point);
        return rc;
    }
}

public class LineCommand : Command
{
    public override string EnglishName => "Line";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
        if (DrawingCommands.GetPoint("Start of line", Point3d.Unset, out Point3d a) != GetResult.Point)
            return Result.Cancel;
        if (DrawingCommands.GetPoint("End of line", a, out Point3d b) != GetResult.Point)
            return Result.Cancel;
        if (a.DistanceTo(b) <= doc.ModelAbsoluteTolerance)
        {
            Console.WriteLine("The line has no length");
            return Result.Failure;
        }
        doc.Objects.AddLine(a, b);
        return Result.Success;
    }
}

// Points until Enter; the Close option ends a closed polyline.
public class PolylineCommand : Command
{
    public override string EnglishName => "Polyline";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
        if (DrawingCommands.GetPoint("Start of polyline", Point3d.Unset, out Point3d start) != GetResult.Point)
            return Result.Cancel;
        Polyline polyline = new Polyline();
        polyline.Add(start);
        bool close = false;
        while (true)
        {
            GetPoint gp = new GetPoint();
            gp.SetCommandPrompt("Next point of polyline. Press Enter when done");
            gp.SetBasePoint(polyline[polyline.Count - 1], true);
            gp.AcceptNothing(true);
            int closeIndex = polyline.Count >= 3 ? gp.AddOption("Close") : -1;
            GetResult result = gp.Get();
            if (result == GetResult.Point)
            {
                polyline.Add(gp.Point());
                continue;
            }
            if (result == GetResult.Option && gp.OptionIndex() == closeIndex)
            {
                close = true;
                break;
            }
            if (result == GetResult.Nothing)
                break;
            return Result.Cancel;
        }
        if (close)
            polyline.Add(polyline[0]);
        if (polyline.Count < 2)
            return Result.Nothing;
        doc.Objects.AddCurve(new PolylineCurve(polyline));
        return Result.Success;
    }
}

// An interpolated curve through the typed points (Degree option, Close ends a closed one).
public class InterpCrvCommand : Command
{
    public override string EnglishName => "InterpCrv";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
        OptionInteger degree = new OptionInteger(3, 1, 11);
        List<Point3d> points = new List<Point3d>();
        bool close = false;
        while (true)
        {
            GetPoint gp = new GetPoint();
            gp.SetCommandPrompt(points.Count == 0 ? "Start of curve" : "Next point. Press Enter when done");
            gp.AddOptionInteger("Degree", ref degree);
            int closeIndex = points.Count >= 3 ? gp.AddOption("Close") : -1;
            if (points.Count > 0)
            {
                gp.SetBasePoint(points[points.Count - 1], true);
                gp.AcceptNothing(true);
            }
            GetResult result = gp.Get();
            if (result == GetResult.Point)
            {
                points.Add(gp.Point());
                continue;
            }
            if (result == GetResult.Option)
            {
                if (gp.OptionIndex() == closeIndex)
                {
                    close = true;
                    break;
                }
                continue;
            }
            if (result == GetResult.Nothing)
                break;
            return Result.Cancel;
        }
        if (points.Count < 2)
            return Result.Nothing;
        if (close)
            points.Add(points[0]);
        Curve curve = Curve.CreateInterpolatedCurve(points, degree.CurrentValue);
        if (curve == null)
            return Result.Failure;
        doc.Objects.AddCurve(curve);
        return Result.Success;
    }
}

// Center, then the radius as a number or as a point on the circle.
public class CircleCommand : Command
{
    private double m_radius = 1.0;

    public override string EnglishName => "Circle";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
        if (DrawingCommands.GetPoint("Center of circle", Point3d.Unset, out Point3d center) != GetResult.Point)
            return Result.Cancel;
        GetPoint gp = new GetPoint();
        gp.SetCommandPrompt("Radius");
        gp.SetBasePoint(center, true);
        gp.AcceptNumber(true, false);
        gp.SetDefaultNumber(m_radius);
        GetResult result = gp.Get();
        double radius;
        if (result == GetResult.Number)
            radius = gp.Number();
        else if (result == GetResult.Point)
            radius = center.DistanceTo(gp.Point());
        else
            return gp.CommandResult();
        if (radius <= doc.ModelAbsoluteTolerance)
        {
            Console.WriteLine("The radius must be positive");
            return Result.Failure;
        }
        m_radius = radius;
        Plane plane = Plane.WorldXY;
        plane.Origin = center;
        doc.Objects.AddCircle(new Circle(plane, radius));
        return Result.Success;
    }
}

public class PlaneSrfCommand : Command
{
    public override string EnglishName => "PlaneSrf";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
        if (!DrawingCommands.GetRectangle(out Plane plane, out Interval x, out Interval y))
            return Result.Cancel;
        Brep brep = new PlaneSurface(plane, x, y).ToBrep();
        if (brep == null)
            return Result.Failure;
        doc.Objects.AddBrep(brep);
        return Result.Success;
    }
}

public class BoxCommand : Command
{
    public override string EnglishName => "Box";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
        Result rc = RhinoGet.GetBox(out Box box);
        if (rc != Result.Success)
            return rc;
        Brep brep = Brep.CreateFromBox(box);
        if (brep == null)
        {
            Console.WriteLine("The box has no volume");
            return Result.Failure;
        }
        doc.Objects.AddBrep(brep);
        return Result.Success;
    }
}

// A block definition from the selected objects, which are replaced by one instance of it at the base point.
public class BlockCommand : Command
{
    public override string EnglishName => "Block";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
        GetObject go = new GetObject();
        go.SetCommandPrompt("Select objects to define block");
        if (go.GetMultiple(1, 0) != GetResult.Object)
            return go.CommandResult();
        Result rc = RhinoGet.GetPoint("Block base point", false, out Point3d basePoint);
        if (rc != Result.Success)
            return rc;
        string name = "";
        rc = RhinoGet.GetString("Block definition name", false, ref name);
        if (rc != Result.Success)
            return rc;
        RhinoObject[] objects = go.Objects().Select(o => o.Object()).ToArray();
        int index = doc.InstanceDefinitions.Add(name, "", basePoint, objects.Select(o => o.Geometry), objects.Select(o => o.Attributes));
        if (index < 0)
        {
            Console.WriteLine("Block " + name + " could not be defined");
            return Result.Failure;
        }
        foreach (RhinoObject obj in objects)
            doc.Objects.Delete(obj.Id, true);
        doc.Objects.AddInstanceObject(index, Transform.Translation(basePoint - Point3d.Origin));
        return Result.Success;
    }
}

// A mesh from each selected surface or polysurface; the Density option sets the grid count per face.
public class MeshCommand : Command
{
    public override string EnglishName => "Mesh";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
        GetObject go = new GetObject();
        go.SetCommandPrompt("Select surfaces, polysurfaces, or extrusions to mesh");
        go.GeometryFilter = ObjectType.Surface | ObjectType.Brep | ObjectType.Extrusion;
        OptionInteger density = new OptionInteger(MeshingParameters.Default.GridMinCount, 1, 1000);
        go.AddOptionInteger("Density", ref density);
        GetResult result = go.GetMultiple(1, 0);
        while (result == GetResult.Option)
            result = go.GetMultiple(1, 0);
        if (result != GetResult.Object)
            return go.CommandResult();
        MeshingParameters parameters = MeshingParameters.Default;
        parameters.GridMinCount = density.CurrentValue;
        foreach (ObjRef objref in go.Objects())
        {
            Brep brep = objref.Brep();
            Mesh[] pieces = brep == null ? null : Mesh.CreateFromBrep(brep, parameters);
            if (pieces == null || pieces.Length == 0)
            {
                Console.WriteLine("#" + objref.Object().RuntimeSerialNumber + " could not be meshed");
                continue;
            }
            Mesh mesh = new Mesh();
            mesh.Append(pieces);
            doc.Objects.AddMesh(mesh);
        }
        return Result.Success;
    }
}

// A flat grid mesh over a rectangle, XFaces by YFaces quads.
public class MeshPlaneCommand : Command
{
    public override string EnglishName => "MeshPlane";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
        OptionInteger xFaces = new OptionInteger(10, 1, 10000);
        OptionInteger yFaces = new OptionInteger(10, 1, 10000);
        GetPoint gp = new GetPoint();
        gp.SetCommandPrompt("First corner of plane");
        gp.AddOptionInteger("XFaces", ref xFaces);
        gp.AddOptionInteger("YFaces", ref yFaces);
        GetResult result = gp.Get();
        while (result == GetResult.Option)
            result = gp.Get();
        if (result != GetResult.Point)
            return gp.CommandResult();
        Result rc = DrawingCommands.GetRectangle(gp.Point(), out Plane plane, out Interval x, out Interval y);
        if (rc != Result.Success)
            return rc;
        Mesh mesh = Mesh.CreateFromPlane(plane, x, y, xFaces.CurrentValue, yFaces.CurrentValue);
        if (mesh == null)
            return Result.Failure;
        doc.Objects.AddMesh(mesh);
        return Result.Success;
    }
}

// Sets the model units (which raises the document-properties event) and, optionally, the tolerance.
public class UnitsCommand : Command
{
    public override string EnglishName => "Units";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
        string[] names = Enum.GetNames(typeof(UnitSystem)).Where(n => n != "Unset" && n != "None").ToArray();
        GetOption go = new GetOption();
        go.SetCommandPrompt("Model units <" + doc.ModelUnitSystem + ">");
        int unitIndex = go.AddOptionList("ModelUnits", names, Array.IndexOf(names, doc.ModelUnitSystem.ToString()));
        OptionDouble tolerance = new OptionDouble(doc.ModelAbsoluteTolerance, true, 1e-12);
        go.AddOptionDouble("AbsoluteTolerance", ref tolerance);
        go.AcceptNothing(true);
        UnitSystem units = doc.ModelUnitSystem;
        while (true)
        {
            GetResult result = go.Get();
            if (result == GetResult.Nothing)
                break;
            if (result != GetResult.Option)
                return go.CommandResult();
            if (go.OptionIndex() == unitIndex)
                units = (UnitSystem)Enum.Parse(typeof(UnitSystem), names[go.Option().CurrentListOptionIndex]);
        }
        doc.ModelAbsoluteTolerance = tolerance.CurrentValue;
        doc.ModelUnitSystem = units;
        Console.WriteLine("Model units: " + doc.ModelUnitSystem + ", absolute tolerance " + CommandLine.Format(doc.ModelAbsoluteTolerance));
        return Result.Success;
    }
}

// Opens a model file (the stand-in's text model format, see Rhino.FileIO.File3dm) into a new document,
// raising the begin- and end-open events around the read.
public class OpenCommand : Command
{
    public override string EnglishName => "Open";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
        string path = CommandLine.Ask("File name to open");
        if (CommandLine.IsCancel(path) || path.Length == 0)
            return Result.Cancel;
        path = path.Trim('"');
        if (!File.Exists(path))
        {
            Console.WriteLine("File not found: " + path);
            return Result.Failure;
        }
        File3dm model = File3dm.Read(path);
        if (model == null)
        {
            Console.WriteLine("Not a readable model file: " + path);
            return Result.Failure;
        }
        RhinoDoc opened = RhinoDoc.Create(null);
        opened.Path = Path.GetFullPath(path);
        opened.Name = Path.GetFileName(path);
        RhinoDoc.RaiseBeginOpenDocument(opened, opened.Path, false, false);
        opened.ModelUnitSystem = model.Settings.ModelUnitSystem;
        opened.ModelAbsoluteTolerance = model.Settings.ModelAbsoluteTolerance;
        // Parents come before their sub-layers in the model; each layer joins (or reuses) its namesake under the same parent.
        List<int> layerIndices = new List<int>();
        foreach (Layer l in model.Layers)
        {
            int parent = model.Layers.ToList().FindIndex(p => p.Id == l.ParentLayerId);
            Layer layer = new Layer();
            layer.Name = l.Name;
            layer.Color = l.Color;
            layer.ParentLayerId = parent < 0 ? Guid.Empty : opened.Layers[layerIndices[parent]].Id;
            Layer existing = opened.Layers.FirstOrDefault(e => e.ParentLayerId == layer.ParentLayerId && string.Equals(e.Name, l.Name, StringComparison.OrdinalIgnoreCase));
            layerIndices.Add(existing != null ? existing.LayerIndex : opened.Layers.Add(layer));
        }
        if (model.CurrentLayerIndex >= 0)
            opened.Layers.SetCurrentLayerIndex(layerIndices[model.CurrentLayerIndex], true);
        foreach (File3dmObject o in model.Objects)
        {
            ObjectAttributes attributes = o.Attributes.Duplicate();
            attributes.LayerIndex = layerIndices[o.Attributes.LayerIndex];
            opened.Objects.Add(o.Geometry, attributes);
        }
        RhinoDoc.RaiseEndOpenDocument(opened, opened.Path, false, false);
        Console.WriteLine("Opened " + opened.Name + " (" + opened.Objects.Count + " objects, " + opened.ModelUnitSystem + ")");
        return Result.Success;
    }
}
