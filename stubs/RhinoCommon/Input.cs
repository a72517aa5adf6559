// Stand-in for the CAD program's SDK: command-line getters that read typed answers (see Rhino.StandIn.CommandLine).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Rhino.StandIn;

namespace Rhino.Input
{
    public enum GetResult
    {
        NoResult = 0,
        Cancel = 1,
        Nothing = 2,
        Option = 3,
        Number = 4,
        Color = 5,
        Undo = 6,
        Miss = 7,
        Point = 8,
        Point2d = 9,
        Line2d = 10,
        Rectangle2d = 11,
        Object = 12,
        String = 13,
        CustomMessage = 14,
        Timeout = 15,
        Circle = 16,
        Plane = 17,
        Cylinder = 18,
        Sphere = 19,
        Angle = 20,
        Distance = 21,
        Direction = 22,
        Frame = 23,
        ExitRhino = 0x0FFFFFFF
    }

    public static class RhinoGet
    {
        public static Result GetPoint(string prompt, bool acceptNothing, out Point3d point)
        {
            GetPoint gp = new GetPoint();
            gp.SetCommandPrompt(prompt);
            gp.AcceptNothing(acceptNothing);
            GetResult result = gp.Get();
            point = result == GetResult.Point ? gp.Point() : Point3d.Unset;
            return gp.CommandResult();
        }

        public static Result GetOneObject(string prompt, bool acceptNothing, ObjectType filter, out ObjRef objref)
        {
            GetObject go = new GetObject();
            go.SetCommandPrompt(prompt);
            go.AcceptNothing(acceptNothing);
            go.GeometryFilter = filter;
            GetResult result = go.Get();
            objref = result == GetResult.Object ? go.Object(0) : null;
            return go.CommandResult();
        }

        // Enter keeps a non-empty default.
        public static Result GetString(string prompt, bool acceptNothing, ref string outputString)
        {
            GetString gs = new GetString();
            gs.SetCommandPrompt(prompt);
            gs.SetDefaultString(outputString);
            gs.AcceptNothing(acceptNothing);
            if (gs.Get() == GetResult.String)
                outputString = gs.StringResult();
            return gs.CommandResult();
        }

        // Two base corners, then the height (a number, or a point whose Z gives it).
        public static Result GetBox(out Box box)
        {
            box = Box.Unset;
            Result rc = GetPoint("First corner of base", false, out Point3d a);
            if (rc != Result.Success)
                return rc;
            GetPoint gp = new GetPoint();
            gp.SetCommandPrompt("Other corner of base");
            gp.SetBasePoint(a, true);
            if (gp.Get() != GetResult.Point)
                return gp.CommandResult();
            Point3d b = gp.Point();
            GetPoint gh = new GetPoint();
            gh.SetCommandPrompt("Height");
            gh.SetBasePoint(b, true);
            gh.AcceptNumber(true, false);
            GetResult hr = gh.Get();
            double height;
            if (hr == GetResult.Number)
                height = gh.Number();
            else if (hr == GetResult.Point)
                height = gh.Point().Z - a.Z;
            else
                return gh.CommandResult();
            Plane plane = Plane.WorldXY;
            plane.Origin = new Point3d(0, 0, a.Z);
            box = new Box(plane, new Interval(Math.Min(a.X, b.X), Math.Max(a.X, b.X)), new Interval(Math.Min(a.Y, b.Y), Math.Max(a.Y, b.Y)), new Interval(Math.Min(0, height), Math.Max(0, height)));
            return Result.Success;
        }
    }
}

namespace Rhino.Input.Custom
{
    public class CommandLineOption
    {
        internal CommandLineOption(int index, string englishName)
        {
            Index = index;
            EnglishName = englishName;
        }

        public int Index { get; }
        public string EnglishName { get; }
        public int CurrentListOptionIndex { get; internal set; } = -1;
        public string StringOptionValue { get; internal set; }
    }

    public class OptionToggle
    {
        public OptionToggle(bool currentValue, string offValue, string onValue)
        {
            CurrentValue = currentValue;
            OffValue = offValue;
            OnValue = onValue;
        }

        public bool CurrentValue { get; set; }
        internal string OffValue { get; }
        internal string OnValue { get; }
    }

    public class OptionDouble
    {
        private double m_value;

        public OptionDouble(double initialValue)
        {
            m_value = initialValue;
        }

        public OptionDouble(double initialValue, double lowerLimit, double upperLimit) : this(initialValue)
        {
            LowerLimit = lowerLimit;
            UpperLimit = upperLimit;
        }

        public OptionDouble(double initialValue, bool setLowerLimit, double limit) : this(initialValue)
        {
            if (setLowerLimit)
                LowerLimit = limit;
            else
                UpperLimit = limit;
        }

        internal double LowerLimit { get; } = double.NegativeInfinity;
        internal double UpperLimit { get; } = double.PositiveInfinity;

        public double CurrentValue
        {
            get { return m_value; }
            set { m_value = Math.Max(LowerLimit, Math.Min(UpperLimit, value)); }
        }
    }

    public class OptionInteger
    {
        private int m_value;

        public OptionInteger(int initialValue)
        {
            m_value = initialValue;
        }

        public OptionInteger(int initialValue, int lowerLimit, int upperLimit) : this(initialValue)
        {
            LowerLimit = lowerLimit;
            UpperLimit = upperLimit;
        }

        internal int LowerLimit { get; } = int.MinValue;
        internal int UpperLimit { get; } = int.MaxValue;

        public int CurrentValue
        {
            get { return m_value; }
            set { m_value = Math.Max(LowerLimit, Math.Min(UpperLimit, value)); }
        }
    }

    // One getter: prompt, options and the typed answer. Each Get reads one line (and one more when an
    // option without "=value" needs its value).
    public abstract class GetBaseClass : IDisposable
    {
        private sealed class OptionEntry
        {
            public CommandLineOption Option;
            public OptionToggle Toggle;
            public OptionDouble Double;
            public OptionInteger Integer;
            public string[] List;
            public int ListIndex;
            public string Value;
            public string Prompt;
        }

        private readonly List<OptionEntry> m_options = new List<OptionEntry>();
        private string m_prompt = "";
        private bool m_acceptNothing;
        private GetResult m_result = GetResult.NoResult;
        private CommandLineOption m_option;
        private double m_number = RhinoMath.UnsetValue;
        private string m_string;
        protected bool m_acceptNumber;
        protected bool m_hasDefaultNumber;
        protected double m_defaultNumber;

        public void SetCommandPrompt(string prompt)
        {
            m_prompt = prompt ?? "";
        }

        protected string DefaultText { get; set; }

        public void AcceptNothing(bool enable)
        {
            m_acceptNothing = enable;
        }

        /// <summary>
        /// The second argument is ignored here.
        /// </summary>
        public void AcceptNumber(bool acceptNumber, bool acceptUndoRedo)
        {
            m_acceptNumber = acceptNumber;
        }

        public void SetDefaultNumber(double defaultNumber)
        {
            m_hasDefaultNumber = true;
            m_defaultNumber = defaultNumber;
        }

        // Input is typed, not clicked, so the view it came from is the document's active view.
        public RhinoView View()
        {
            return RhinoDoc.ActiveDoc?.Views.ActiveView;
        }

        private int Add(OptionEntry entry, string englishName)
        {
            entry.Option = new CommandLineOption(m_options.Count + 1, englishName);
            m_options.Add(entry);
            return entry.Option.Index;
        }

        public int AddOption(string englishOption) => Add(new OptionEntry(), englishOption);
        public int AddOptionDouble(string englishName, ref OptionDouble numberValue) => Add(new OptionEntry { Double = numberValue }, englishName);
        public int AddOptionDouble(string englishName, ref OptionDouble numberValue, string prompt) => Add(new OptionEntry { Double = numberValue, Prompt = prompt }, englishName);
        public int AddOptionInteger(string englishName, ref OptionInteger intValue) => Add(new OptionEntry { Integer = intValue }, englishName);
        public int AddOptionInteger(string englishName, ref OptionInteger intValue, string prompt) => Add(new OptionEntry { Integer = intValue, Prompt = prompt }, englishName);
        public int AddOptionToggle(string englishName, ref OptionToggle toggleValue) => Add(new OptionEntry { Toggle = toggleValue }, englishName);

        public int AddOptionList(string englishOptionName, IEnumerable<string> listValues, int listCurrentIndex)
        {
            return Add(new OptionEntry { List = listValues.ToArray(), ListIndex = listCurrentIndex }, englishOptionName);
        }

        public CommandLineOption Option() => m_result == GetResult.Option ? m_option : null;
        public int OptionIndex() => m_result == GetResult.Option && m_option != null ? m_option.Index : -1;
        public double Number() => m_number;
        public string StringResult() => m_string;

        /// <summary>
        /// A GetResult.Nothing answer gives Success here, unlike RhinoCommon, whose CommandResult
        /// gives Result.Nothing for it.
        /// </summary>
        public Result CommandResult()
        {
            switch (m_result)
            {
                // Enter on a getter that accepts nothing is a successful answer (the plug-in's option
                // loops end on it and go on only when CommandResult() is Success).
                case GetResult.Cancel:
                    return Commands.Result.Cancel;
                case GetResult.NoResult:
                    return Commands.Result.Failure;
                case GetResult.ExitRhino:
                    return Commands.Result.ExitRhino;
                default:
                    return Commands.Result.Success;
            }
        }

        /// <summary>
        /// Dispose does nothing in this stub, unlike RhinoCommon, where it releases the native
        /// getter behind the object.
        /// </summary>
        public void Dispose()
        {
        }

        private string OptionText(OptionEntry entry)
        {
            string name = entry.Option.EnglishName;
            if (entry.Toggle != null)
                return name + "=" + (entry.Toggle.CurrentValue ? entry.Toggle.OnValue : entry.Toggle.OffValue);
            if (entry.Double != null)
                return name + "=" + CommandLine.Format(entry.Double.CurrentValue);
            if (entry.Integer != null)
                return name + "=" + entry.Integer.CurrentValue.ToString(CultureInfo.InvariantCulture);
            if (entry.List != null)
                return name + "=" + (entry.ListIndex >= 0 && entry.ListIndex < entry.List.Length ? entry.List[entry.ListIndex] : "");
            if (entry.Value != null)
                return name + "=" + entry.Value;
            return name;
        }

        // "Prompt <default> ( Opt=Value  Opt2 )"
        protected string FullPrompt()
        {
            string text = m_prompt.TrimEnd(' ', ':');
            if (!string.IsNullOrEmpty(DefaultText))
                text += " <" + DefaultText + ">";
            else if (m_hasDefaultNumber)
                text += " <" + CommandLine.Format(m_defaultNumber) + ">";
            if (m_options.Count > 0)
                text += " ( " + string.Join("  ", m_options.Select(OptionText)) + " )";
            return text;
        }

        protected GetResult Finish(GetResult result)
        {
            m_result = result;
            return result;
        }

        protected void SetStringResult(string text)
        {
            m_string = text;
        }

        // Reads lines until one is understood. The getter's own parser (TryAnswer) sees every line that is
        // not Escape, Enter or an option.
        protected GetResult ReadAnswer(Func<string, GetResult> tryAnswer)
        {
            while (true)
            {
                string line = CommandLine.Ask(FullPrompt());
                if (CommandLine.IsCancel(line))
                    return Finish(GetResult.Cancel);
                if (line.Length == 0)
                {
                    if (m_hasDefaultNumber && m_acceptNumber)
                    {
                        m_number = m_defaultNumber;
                        return Finish(GetResult.Number);
                    }
                    GetResult empty = tryAnswer(line);
                    if (empty != GetResult.NoResult)
                        return Finish(empty);
                    return Finish(m_acceptNothing ? GetResult.Nothing : GetResult.Cancel);
                }
                if (TryOption(line, out bool cancelled))
                    return Finish(cancelled ? GetResult.Cancel : GetResult.Option);
                GetResult result = tryAnswer(line);
                if (result == GetResult.Miss)
                    continue;
                if (result != GetResult.NoResult)
                    return Finish(result);
                if (m_acceptNumber && CommandLine.TryParseNumber(line, out double number))
                {
                    m_number = number;
                    return Finish(GetResult.Number);
                }
                Console.WriteLine("Unknown answer: " + line);
            }
        }

        // "Name" or "Name=Value" for a listed option (case-insensitive). A toggle without a value flips,
        // a number or list option without a value asks for it on the next line.
        private bool TryOption(string line, out bool cancelled)
        {
            cancelled = false;
            int eq = line.IndexOf('=');
            string name = (eq < 0 ? line : line.Substring(0, eq)).Trim();
            string value = eq < 0 ? null : line.Substring(eq + 1).Trim();
            OptionEntry entry = m_options.FirstOrDefault(o => string.Equals(o.Option.EnglishName, name, StringComparison.OrdinalIgnoreCase));
            if (entry == null)
                return false;
            if (value == null && (entry.Double != null || entry.Integer != null || entry.List != null))
            {
                string ask = entry.Prompt ?? name;
                if (entry.List != null)
                    ask += " ( " + string.Join("  ", entry.List) + " )";
                value = CommandLine.Ask(ask + " <" + OptionText(entry).Substring(name.Length + 1) + ">");
                if (CommandLine.IsCancel(value))
                {
                    cancelled = true;
                    return true;
                }
            }
            if (entry.Toggle != null)
            {
                if (string.IsNullOrEmpty(value))
                    entry.Toggle.CurrentValue = !entry.Toggle.CurrentValue;
                else if (string.Equals(value, entry.Toggle.OnValue, StringComparison.OrdinalIgnoreCase) || IsTrue(value))
                    entry.Toggle.CurrentValue = true;
                else if (string.Equals(value, entry.Toggle.OffValue, StringComparison.OrdinalIgnoreCase) || IsFalse(value))
                    entry.Toggle.CurrentValue = false;
                else
                    return Reject(line);
            }
            else if (entry.Double != null && value.Length > 0)
            {
                if (!CommandLine.TryParseNumber(value, out double d))
                    return Reject(line);
                entry.Double.CurrentValue = d;
            }
            else if (entry.Integer != null && value.Length > 0)
            {
                if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i))
                    return Reject(line);
                entry.Integer.CurrentValue = i;
            }
            else if (entry.List != null && value.Length > 0)
            {
                int index = Array.FindIndex(entry.List, v => string.Equals(v, value, StringComparison.OrdinalIgnoreCase));
                if (index < 0 && (!int.TryParse(value, out index) || index < 0 || index >= entry.List.Length))
                    return Reject(line);
                entry.ListIndex = index;
            }
            m_option = entry.Option;
            m_option.CurrentListOptionIndex = entry.List != null ? entry.ListIndex : -1;
            m_option.StringOptionValue = value;
            return true;
        }

        private static bool IsTrue(string v) => v == "1" || string.Equals(v, "true", StringComparison.OrdinalIgnoreCase) || string.Equals(v, "yes", StringComparison.OrdinalIgnoreCase) || string.Equals(v, "on", StringComparison.OrdinalIgnoreCase);
        private static bool IsFalse(string v) => v == "0" || string.Equals(v, "false", StringComparison.OrdinalIgnoreCase) || string.Equals(v, "no", StringComparison.OrdinalIgnoreCase) || string.Equals(v, "off", StringComparison.OrdinalIgnoreCase);

        private static bool Reject(string line)
        {
            Console.WriteLine("Invalid option value: " + line);
            return false;
        }
    }

    public class GetOption : GetBaseClass
    {
        public GetResult Get()
        {
            return ReadAnswer(line => GetResult.NoResult);
        }
    }

    public class GetString : GetBaseClass
    {
        public void SetDefaultString(string defaultValue)
        {
            DefaultText = defaultValue;
        }

        public GetResult Get()
        {
            return ReadAnswer(line =>
            {
                if (line.Length == 0)
                {
                    if (string.IsNullOrEmpty(DefaultText))
                        return GetResult.NoResult;
                    SetStringResult(DefaultText);
                    return GetResult.String;
                }
                SetStringResult(line);
                return GetResult.String;
            });
        }
    }

    public class GetPointMouseEventArgs : EventArgs
    {
        internal GetPointMouseEventArgs(GetPoint source, RhinoViewport viewport, Point3d point)
        {
            Source = source;
            Viewport = viewport;
            Point = point;
        }

        public GetPoint Source { get; }
        public RhinoViewport Viewport { get; }
        public Point3d Point { get; }
    }

    public class GetPointDrawEventArgs : DrawEventArgs
    {
        internal GetPointDrawEventArgs(GetPoint source, RhinoViewport viewport, Point3d point) : base(viewport)
        {
            Source = source;
            CurrentPoint = point;
        }

        public GetPoint Source { get; }
        public Point3d CurrentPoint { get; }
    }

    // A typed point "x,y,z" (or "x,y"); "r dx,dy,dz" or "@dx,dy,dz" is relative to the base point.
    // The point goes through the constraint, then MouseMove and DynamicDraw see it as the cursor would.
    public class GetPoint : GetBaseClass
    {
        private Point3d m_point = Point3d.Unset;
        private Point3d m_basePoint = Point3d.Unset;
        private Plane m_constraintPlane = Plane.Unset;
        private Circle m_constraintCircle;
        private bool m_hasCircle;

        public event EventHandler<GetPointMouseEventArgs> MouseMove;
        public event EventHandler<GetPointDrawEventArgs> DynamicDraw;

        public Point3d Point() => m_point;

        /// <summary>
        /// The status-bar flag is ignored; only the base point is kept, and it is used for "@" and
        /// "r" relative input.
        /// </summary>
        public void SetBasePoint(Point3d basePoint, bool showDistanceInStatusBar)
        {
            m_basePoint = basePoint;
        }

        /// <summary>
        /// This only stores the start point as the base point; RhinoCommon instead draws a dynamic
        /// line from that point to the point being picked.
        /// </summary>
        public void DrawLineFromPoint(Point3d startPoint, bool showDistanceInStatusBar)
        {
            m_basePoint = startPoint;
        }

        /// <summary>
        /// This does nothing in this stub, unlike RhinoCommon, where it turns ortho snapping on or
        /// off for the getter.
        /// </summary>
        public void PermitOrthoSnap(bool boolVal)
        {
        }

        /// <summary>
        /// The allowElevator argument is ignored here, unlike RhinoCommon, which uses it to allow
        /// elevator mode off the plane.
        /// </summary>
        public bool Constrain(Plane plane, bool allowElevator)
        {
            if (!plane.IsValid)
                return false;
            m_constraintPlane = plane;
            m_hasCircle = false;
            return true;
        }

        public bool Constrain(Circle circle)
        {
            if (!circle.IsValid)
                return false;
            m_constraintCircle = circle;
            m_hasCircle = true;
            m_constraintPlane = Plane.Unset;
            return true;
        }

        protected virtual void OnMouseMove(GetPointMouseEventArgs e)
        {
            MouseMove?.Invoke(this, e);
        }

        protected virtual void OnDynamicDraw(GetPointDrawEventArgs e)
        {
            DynamicDraw?.Invoke(this, e);
        }

        private bool TryReadPoint(string line, out Point3d point)
        {
            point = Point3d.Unset;
            bool relative = false;
            string text = line;
            if (text.StartsWith("@", StringComparison.Ordinal) || text.StartsWith("r", StringComparison.OrdinalIgnoreCase))
            {
                relative = true;
                text = text.Substring(1).Trim();
            }
            if (!CommandLine.TryParsePoint(text, out point))
                return false;
            if (relative)
            {
                if (!m_basePoint.IsValid)
                    return false;
                point = m_basePoint + new Vector3d(point.X, point.Y, point.Z);
            }
            if (m_hasCircle)
                point = m_constraintCircle.ClosestPoint(point);
            else if (m_constraintPlane.IsValid)
                point = m_constraintPlane.ClosestPoint(point);
            return true;
        }

        public GetResult Get()
        {
            return ReadAnswer(line =>
            {
                if (line.Length == 0 || !TryReadPoint(line, out Point3d point))
                    return GetResult.NoResult;
                m_point = point;
                RhinoViewport viewport = RhinoViewport.Active();
                OnMouseMove(new GetPointMouseEventArgs(this, viewport, point));
                OnDynamicDraw(new GetPointDrawEventArgs(this, viewport, point));
                return GetResult.Point;
            });
        }
    }

    // Typed object ids as the document printed them ("3 4 7" or "#3 #4"); "3:e2" is edge 2 and "3:f0"
    // face 0 of brep object 3. Objects already selected are taken without a prompt when pre-selection is on.
    public class GetObject : GetBaseClass
    {
        private readonly List<ObjRef> m_objects = new List<ObjRef>();
        private bool m_preSelect = true;
        private bool m_ignoreUnacceptablePreselected = true;
        private bool m_clearOnEntry = true;

        public ObjectType GeometryFilter { get; set; } = ObjectType.AnyObject;
        public bool SubObjectSelect { get; set; } = true;
        public int ObjectCount => m_objects.Count;

        public void EnablePreSelect(bool enable, bool ignoreUnacceptablePreselectedObjects)
        {
            m_preSelect = enable;
            m_ignoreUnacceptablePreselected = ignoreUnacceptablePreselectedObjects;
        }

        public void DisablePreSelect()
        {
            m_preSelect = false;
        }

        public void EnableClearObjectsOnEntry(bool enable)
        {
            m_clearOnEntry = enable;
        }

        public virtual bool CustomGeometryFilter(RhinoObject rhObject, GeometryBase geometry, ComponentIndex componentIndex)
        {
            return true;
        }

        public ObjRef Object(int index) => m_objects[index];
        public ObjRef[] Objects() => m_objects.ToArray();

        public GetResult Get()
        {
            return GetMultiple(1, 1);
        }

        private bool Accepts(RhinoObject obj, ComponentIndex component, GeometryBase geometry)
        {
            if (obj == null || !obj.IsSelectable())
                return false;
            ObjectType filter = GeometryFilter;
            bool edgeWanted = (filter & ObjectType.EdgeFilter) != 0;
            if (component.ComponentIndexType == ComponentIndexType.BrepEdge)
            {
                if (!edgeWanted && (filter & ObjectType.Curve) == 0)
                    return false;
            }
            else if (component.ComponentIndexType == ComponentIndexType.BrepFace)
            {
                if (!SubObjectSelect || (filter & (ObjectType.Surface | ObjectType.Brep)) == 0)
                    return false;
            }
            else if (filter != ObjectType.AnyObject && filter != ObjectType.None && (obj.FilterTypes & filter) == 0)
            {
                return false;
            }
            return CustomGeometryFilter(obj, geometry, component);
        }

        private ObjRef Parse(RhinoDoc doc, string token)
        {
            string idText = token.TrimStart('#');
            string sub = null;
            int colon = idText.IndexOf(':');
            if (colon >= 0)
            {
                sub = idText.Substring(colon + 1);
                idText = idText.Substring(0, colon);
            }
            if (!uint.TryParse(idText, NumberStyles.Integer, CultureInfo.InvariantCulture, out uint serial))
                return null;
            RhinoObject obj = doc.Objects.Find(serial);
            if (obj == null)
                return null;
            if (sub == null)
            {
                if (!Accepts(obj, ComponentIndex.Unset, obj.Geometry))
                    return null;
                return new ObjRef(obj);
            }
            if (sub.Length < 2 || !int.TryParse(sub.Substring(1), out int index))
                return null;
            Brep brep = obj.Geometry is Extrusion extrusion ? extrusion.ToBrep() : obj.Geometry as Brep;
            if (brep == null)
                return null;
            char kind = char.ToLowerInvariant(sub[0]);
            if (kind == 'e' && index >= 0 && index < brep.Edges.Count)
            {
                ComponentIndex ci = new ComponentIndex(ComponentIndexType.BrepEdge, index);
                return Accepts(obj, ci, brep.Edges[index]) ? new ObjRef(obj, ci) : null;
            }
            if (kind == 'f' && index >= 0 && index < brep.Faces.Count)
            {
                ComponentIndex ci = new ComponentIndex(ComponentIndexType.BrepFace, index);
                return Accepts(obj, ci, brep.Faces[index]) ? new ObjRef(obj, ci) : null;
            }
            return null;
        }

        public GetResult GetMultiple(int minimumNumber, int maximumNumber)
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            if (m_clearOnEntry)
                m_objects.Clear();
            if (m_preSelect && doc != null)
            {
                m_preSelect = false;
                List<RhinoObject> selected = doc.Objects.GetSelectedObjects(false, false).ToList();
                List<RhinoObject> usable = selected.Where(o => Accepts(o, ComponentIndex.Unset, o.Geometry)).ToList();
                bool allUsable = usable.Count == selected.Count || m_ignoreUnacceptablePreselected;
                if (usable.Count > 0 && allUsable && usable.Count >= minimumNumber && (maximumNumber <= 0 || usable.Count <= maximumNumber))
                {
                    m_objects.AddRange(usable.Select(o => new ObjRef(o)));
                    Console.WriteLine(FullPrompt() + ": " + string.Join(" ", usable.Select(o => o.RuntimeSerialNumber)) + " (preselected)");
                    return Finish(GetResult.Object);
                }
            }
            return ReadAnswer(line =>
            {
                if (line.Length == 0 || doc == null)
                    return GetResult.NoResult;
                string[] tokens = line.Split(new[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                List<ObjRef> picked = new List<ObjRef>();
                foreach (string token in tokens)
                {
                    ObjRef objref = Parse(doc, token);
                    if (objref == null)
                    {
                        if (m_acceptNumber && tokens.Length == 1 && !token.StartsWith("#", StringComparison.Ordinal))
                            return GetResult.NoResult;
                        Console.WriteLine("Not selectable here: " + token);
                        return GetResult.Miss;
                    }
                    picked.Add(objref);
                }
                if (picked.Count < minimumNumber || (maximumNumber > 0 && picked.Count > maximumNumber))
                {
                    Console.WriteLine(maximumNumber == minimumNumber ? "Select " + minimumNumber + " object(s)" : "Select at least " + minimumNumber + (maximumNumber > 0 ? " and at most " + maximumNumber : "") + " object(s)");
                    return GetResult.Miss;
                }
                m_objects.Clear();
                m_objects.AddRange(picked);
                return GetResult.Object;
            });
        }
    }
}
