// Stand-in for the add-on's document-object base classes, enums, runtime messages, type library and converters.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GH_IO;
using GH_IO.Serialization;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess
    {
        item = 0,
        list = 1,
        tree = 2,
    }

    [Flags]
    public enum GH_Exposure
    {
        hidden = -1,
        none = 0,
        primary = 2,
        secondary = 4,
        tertiary = 8,
        quarternary = 16,
        quinary = 32,
        senary = 64,
        septenary = 128,
        obscure = 65536,
    }

    public enum GH_RuntimeMessageLevel
    {
        Blank = 0,
        Remark = 1,
        Warning = 10,
        Error = 20,
    }

    public enum GH_ParamData
    {
        unset = 0,
        @void = 1,
        local = 2,
        remote = 3,
    }

    public enum GH_ParamKind
    {
        unknown = 0,
        floating = 1,
        input = 2,
        output = 3,
    }

    public enum GH_LoadingInstruction
    {
        Proceed = 0,
        Abort = 1,
    }

    public interface IGH_InstanceDescription
    {
        string Name { get; set; }
        string NickName { get; set; }
        string Description { get; set; }
        string Category { get; set; }
        string SubCategory { get; set; }
        Guid InstanceGuid { get; }
    }

    public class GH_InstanceDescription : IGH_InstanceDescription
    {
        public GH_InstanceDescription()
        {
        }

        public GH_InstanceDescription(string name, string nickname, string description, string category, string subcategory)
        {
            Name = name;
            NickName = nickname;
            Description = description;
            Category = category;
            SubCategory = subcategory;
        }

        public GH_InstanceDescription(IGH_InstanceDescription other)
            : this(other.Name, other.NickName, other.Description, other.Category, other.SubCategory)
        {
        }

        public virtual string Name { get; set; } = "";
        public virtual string NickName { get; set; } = "";
        public virtual string Description { get; set; } = "";
        public virtual string Category { get; set; } = "";
        public virtual string SubCategory { get; set; } = "";
        public Guid InstanceGuid { get; private set; } = Guid.NewGuid();

        internal void NewInstanceGuid(Guid id) => InstanceGuid = id;
    }

    public interface IGH_DocumentObject : IGH_InstanceDescription, GH_ISerializable
    {
        Guid ComponentGuid { get; }
        GH_Exposure Exposure { get; }
        IGH_Attributes Attributes { get; set; }
        GH_Document OnPingDocument();
        void ExpireSolution(bool recompute);
        void ExpirePreview(bool redraw);
        void CreateAttributes();
    }

    public interface IGH_ActiveObject : IGH_DocumentObject
    {
        bool Locked { get; set; }
        GH_RuntimeMessageLevel RuntimeMessageLevel { get; }
        IList<string> RuntimeMessages(GH_RuntimeMessageLevel level);
        void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text);
        void ClearRuntimeMessages();
        void ClearData();
        void CollectData();
        void ComputeData();
        bool IsExpired { get; }
    }

    public interface IGH_StateAwareObject
    {
        string SaveState();
        void LoadState(string state);
    }

    public abstract class GH_DocumentObject : GH_InstanceDescription, IGH_DocumentObject
    {
        protected IGH_Attributes m_attributes;
        private GH_Document m_document;

        protected GH_DocumentObject(IGH_InstanceDescription tag)
            : base(tag.Name, tag.NickName, tag.Description, tag.Category, tag.SubCategory)
        {
        }

        protected GH_DocumentObject(string name, string nickname, string description, string category, string subcategory)
            : base(name, nickname, description, category, subcategory)
        {
        }

        public abstract Guid ComponentGuid { get; }
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        protected virtual Bitmap Icon => null;
        public virtual bool IconCapableUI => true;

        public IGH_Attributes Attributes
        {
            get
            {
                if (m_attributes == null)
                    CreateAttributes();
                return m_attributes;
            }
            set => m_attributes = value;
        }

        public virtual void CreateAttributes()
        {
            m_attributes = new global::Grasshopper.Kernel.Attributes.GH_ObjectAttributes(this);
        }

        /// <summary>
        /// Returns only the document passed to SetDocument, and null before that call, with no
        /// search, unlike the add-on, whose OnPingDocument looks through the open documents for the
        /// one that owns this object.
        /// </summary>
        public GH_Document OnPingDocument() => m_document;

        internal void SetDocument(GH_Document doc) => m_document = doc;

        public virtual void ExpireSolution(bool recompute)
        {
            GH_Document doc = OnPingDocument();
            if (recompute && doc != null)
                doc.NewSolution(false);
        }

        public virtual void ExpirePreview(bool redraw)
        {
            Attributes?.ExpireLayout();
        }

        public virtual void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
        }

        public static ToolStripSeparator Menu_AppendSeparator(ToolStripDropDown menu)
        {
            var separator = new ToolStripSeparator();
            menu.Items.Add(separator);
            return separator;
        }

        public virtual bool Write(GH_IWriter writer)
        {
            writer.SetGuid("InstanceGuid", InstanceGuid);
            writer.SetString("Name", Name);
            writer.SetString("NickName", NickName);
            writer.SetString("Description", Description);
            return true;
        }

        public virtual bool Read(GH_IReader reader)
        {
            if (reader.ItemExists("InstanceGuid"))
                NewInstanceGuid(reader.GetGuid("InstanceGuid"));
            if (reader.ItemExists("Name"))
                Name = reader.GetString("Name");
            if (reader.ItemExists("NickName"))
                NickName = reader.GetString("NickName");
            if (reader.ItemExists("Description"))
                Description = reader.GetString("Description");
            return true;
        }

        public override string ToString() => Name + " (" + NickName + ")";
    }

    public class GH_RuntimeMessage
    {
        public GH_RuntimeMessage(GH_RuntimeMessageLevel level, string text)
        {
            Level = level;
            Text = text;
        }

        public GH_RuntimeMessageLevel Level { get; }
        public string Text { get; }
        public override string ToString() => Level + ": " + Text;
    }

    public abstract class GH_ActiveObject : GH_DocumentObject, IGH_ActiveObject
    {
        private readonly List<GH_RuntimeMessage> m_messages = new List<GH_RuntimeMessage>();

        protected GH_ActiveObject(IGH_InstanceDescription tag) : base(tag)
        {
        }

        protected GH_ActiveObject(string name, string nickname, string description, string category, string subcategory)
            : base(name, nickname, description, category, subcategory)
        {
        }

        public bool Locked { get; set; }
        public bool Hidden { get; set; }
        public bool IsExpired { get; protected set; } = true;

        public IReadOnlyList<GH_RuntimeMessage> Messages => m_messages;

        public GH_RuntimeMessageLevel RuntimeMessageLevel
        {
            get
            {
                GH_RuntimeMessageLevel level = GH_RuntimeMessageLevel.Blank;
                foreach (GH_RuntimeMessage m in m_messages)
                {
                    if (m.Level > level)
                        level = m.Level;
                }
                return level;
            }
        }

        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) => m_messages.FindAll(m => m.Level == level).ConvertAll(m => m.Text);

        public virtual void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text)
        {
            if (!m_messages.Exists(m => m.Level == level && m.Text == text))
                m_messages.Add(new GH_RuntimeMessage(level, text));
        }

        public virtual void ClearRuntimeMessages() => m_messages.Clear();

        public override void ExpireSolution(bool recompute)
        {
            IsExpired = true;
            GH_Document doc = OnPingDocument();
            if (doc != null)
                doc.ExpireDownstream(this);
            base.ExpireSolution(recompute);
        }

        public abstract void ClearData();
        public abstract void CollectData();
        public abstract void ComputeData();

        public override bool Write(GH_IWriter writer)
        {
            writer.SetBoolean("Locked", Locked);
            writer.SetBoolean("Hidden", Hidden);
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            if (reader.ItemExists("Locked"))
                Locked = reader.GetBoolean("Locked");
            if (reader.ItemExists("Hidden"))
                Hidden = reader.GetBoolean("Hidden");
            return base.Read(reader);
        }
    }

    public static class GH_TypeLib
    {
        public static Type t_int16 => typeof(short);
        public static Type t_int32 => typeof(int);
        public static Type t_int64 => typeof(long);
        public static Type t_gh_int => typeof(GH_Integer);
        public static Type t_gh_curve => typeof(GH_Curve);
        public static Type t_gh_brep => typeof(GH_Brep);
        public static Type t_rc_curve => typeof(Curve);
        public static Type t_rc_brep => typeof(Brep);
    }

    public static class GH_Convert
    {
        /// Wraps a geometric value in its goo type; null when the value is not geometry.
        public static IGH_GeometricGoo ToGeometricGoo(object data)
        {
            switch (data)
            {
                case null: return null;
                case IGH_GeometricGoo goo: return goo;
                case GH_ObjectWrapper w: return ToGeometricGoo(w.Value);
                case Point3d p: return new GH_Point(p);
                case Point3f pf: return new GH_Point(new Point3d(pf));
                case Rhino.Geometry.Point pg: return new GH_Point(pg.Location);
                case Line l: return new GH_Line(l);
                case Plane pl: return new GH_Plane(pl);
                case Box b: return new GH_Box(b);
                case BoundingBox bb: return new GH_Box(bb);
                case BrepEdge e: return new GH_Curve(e.DuplicateCurve());
                case Curve c: return new GH_Curve(c);
                case Polyline poly: return new GH_Curve(new PolylineCurve(poly));
                case Circle ci: return new GH_Curve(new ArcCurve(ci));
                case Arc a: return new GH_Curve(new ArcCurve(a));
                case Surface s: return new GH_Surface(s);
                case Brep br: return new GH_Brep(br);
                case Mesh m: return new GH_Mesh(m);
            }
            return null;
        }

        /// Wraps any value in the goo type the add-on would use for it (geometry, numbers, text ...).
        public static IGH_Goo ToGoo(object data)
        {
            switch (data)
            {
                case null: return null;
                case IGH_Goo goo: return goo;
                case double d: return new GH_Number(d);
                case float f: return new GH_Number(f);
                case int i: return new GH_Integer(i);
                case short s: return new GH_Integer(s);
                case long l when l >= int.MinValue && l <= int.MaxValue: return new GH_Integer((int)l);
                case bool b: return new GH_Boolean(b);
                case string t: return new GH_String(t);
                case Guid g: return new GH_Guid(g);
                case Color c: return new GH_Colour(c);
                case Interval iv: return new GH_Interval(iv);
                case Vector3d v: return new GH_Vector(v);
            }
            return (IGH_Goo)ToGeometricGoo(data) ?? new GH_ObjectWrapper(data);
        }
    }

    public class GH_SolutionEventArgs : EventArgs
    {
        public GH_SolutionEventArgs(GH_Document document)
        {
            Document = document;
        }

        public GH_Document Document { get; }
    }

    /// <summary>
    /// Empty in this stub, unlike the add-on's document server, which keeps the collection of open
    /// documents.
    /// </summary>
    public class GH_DocumentServer
    {
    }
}
