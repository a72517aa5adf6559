// Stand-in for the add-on's parameters: data holders with sources, volatile data, persistent (default) data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using GH_IO.Serialization;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    public interface IGH_Param : IGH_ActiveObject
    {
        Type Type { get; }
        string TypeName { get; }
        GH_ParamAccess Access { get; set; }
        bool Optional { get; set; }
        GH_ParamKind Kind { get; }
        GH_ParamData DataType { get; }
        IGH_Structure VolatileData { get; }
        int VolatileDataCount { get; }
        IList<IGH_Param> Sources { get; }
        IList<IGH_Param> Recipients { get; }
        int SourceCount { get; }
        IGH_DocumentObject Owner { get; }
        void AddSource(IGH_Param source);
        void RemoveSource(IGH_Param source);
        void RemoveAllSources();
        void AddVolatileData(GH_Path path, int index, object data);
        void AddVolatileDataList(GH_Path path, IEnumerable list);
        void AddVolatileDataTree(IGH_Structure tree);
    }

    /// What the component's solution needs from any parameter, whatever its goo type.
    internal interface IGH_ParamData
    {
        void SetOwner(GH_Component owner, bool input);
        IList EnsureBranch(GH_Path path);
        bool AppendData(GH_Path path, object data, GH_ActiveObject reporter);
    }

    public abstract class GH_Param<T> : GH_ActiveObject, IGH_Param, IGH_ParamData where T : class, IGH_Goo
    {
        protected GH_Structure<T> m_data = new GH_Structure<T>();
        private readonly List<IGH_Param> m_sources = new List<IGH_Param>();
        private readonly List<IGH_Param> m_recipients = new List<IGH_Param>();
        private bool m_userData;

        protected GH_Param(IGH_InstanceDescription tag) : base(tag)
        {
        }

        public Type Type => typeof(T);
        public virtual string TypeName => typeof(T).Name;
        public GH_ParamAccess Access { get; set; }
        public bool Optional { get; set; }
        public virtual GH_ParamKind Kind => m_owner == null ? GH_ParamKind.floating : m_input ? GH_ParamKind.input : GH_ParamKind.output;
        public virtual GH_ParamData DataType => m_sources.Count > 0 ? GH_ParamData.remote : m_data.IsEmpty ? GH_ParamData.@void : GH_ParamData.local;
        public GH_Structure<T> VolatileData => m_data;
        IGH_Structure IGH_Param.VolatileData => m_data;
        public int VolatileDataCount => m_data.DataCount;
        public IList<IGH_Param> Sources => m_sources;
        public IList<IGH_Param> Recipients => m_recipients;
        public int SourceCount => m_sources.Count;

        private GH_Component m_owner;
        private bool m_input;

        public IGH_DocumentObject Owner => (IGH_DocumentObject)m_owner ?? this;

        void IGH_ParamData.SetOwner(GH_Component owner, bool input)
        {
            m_owner = owner;
            m_input = input;
        }

        protected void ExpireOwner()
        {
            if (Owner is GH_ActiveObject active)
                active.ExpireSolution(false);
        }

        public void AddSource(IGH_Param source)
        {
            if (m_sources.Contains(source))
                return;
            m_sources.Add(source);
            source.Recipients.Add(this);
            ExpireOwner();
        }

        public void RemoveSource(IGH_Param source)
        {
            if (m_sources.Remove(source))
                source.Recipients.Remove(this);
            ExpireOwner();
        }

        public void RemoveAllSources()
        {
            foreach (IGH_Param source in m_sources)
                source.Recipients.Remove(this);
            m_sources.Clear();
            ExpireOwner();
        }

        /// Converts any value or goo into this parameter's goo type; null when no conversion exists.
        protected virtual T PreferredCast(object data)
        {
            if (data == null)
                return null;
            if (data is T same)
                return same;
            var goo = data as IGH_Goo;
            if (goo != null && goo.CastTo(out T cast) && cast != null)
                return cast;
            Type t = typeof(T);
            if (!t.IsAbstract && !t.IsInterface && t.GetConstructor(Type.EmptyTypes) != null)
            {
                var fresh = (T)Activator.CreateInstance(t);
                if (fresh.CastFrom(data) || (goo != null && fresh.CastFrom(goo.ScriptVariable())))
                    return fresh;
                return null;
            }
            IGH_Goo wrapped = t == typeof(IGH_GeometricGoo) ? GH_Convert.ToGeometricGoo(goo != null ? goo.ScriptVariable() : data) : GH_Convert.ToGoo(data);
            return wrapped as T;
        }

        internal bool TryConvert(object data, out T result)
        {
            result = PreferredCast(data);
            return data == null || result != null;
        }

        // As above; a failure is reported on the reporter as a conversion error.
        internal bool TryConvert(object data, out T result, GH_ActiveObject reporter)
        {
            if (TryConvert(data, out result))
                return true;
            reporter.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Data conversion failed from " + DescribeType(data) + " to " + TypeName);
            return false;
        }

        IList IGH_ParamData.EnsureBranch(GH_Path path) => m_data.EnsurePath(path);

        bool IGH_ParamData.AppendData(GH_Path path, object data, GH_ActiveObject reporter)
        {
            if (!TryConvert(data, out T goo, reporter))
                return false;
            m_data.Append(goo, path);
            return true;
        }

        internal static string DescribeType(object data) => data is IGH_Goo g ? g.TypeName : data?.GetType().Name ?? "Null";

        public void AddVolatileData(GH_Path path, int index, object data)
        {
            List<T> branch = m_data.EnsurePath(path);
            while (branch.Count < index)
                branch.Add(null);
            TryConvert(data, out T goo, this);
            if (index < branch.Count)
                branch[index] = goo;
            else
                branch.Add(goo);
            m_userData = true;
            ExpireOwner();
        }

        public void AddVolatileDataList(GH_Path path, IEnumerable list)
        {
            int index = m_data.EnsurePath(path).Count;
            foreach (object item in list)
                AddVolatileData(path, index++, item);
        }

        public void AddVolatileDataTree(IGH_Structure tree)
        {
            foreach (GH_Path path in tree.Paths)
                AddVolatileDataList(path, tree.get_Branch(path));
        }

        internal bool HasUserData => m_userData;

        public override void ClearData()
        {
            m_data.Clear();
            m_userData = false;
            ClearRuntimeMessages();
        }

        /// Sources first; without sources the parameter's own data (see CollectVolatileData_Custom).
        public override void CollectData()
        {
            if (!m_userData)
                ClearRuntimeMessages();
            if (m_sources.Count > 0)
                CollectVolatileData_FromSources();
            else
                CollectVolatileData_Custom();
        }

        protected virtual void CollectVolatileData_FromSources()
        {
            m_data.Clear();
            foreach (IGH_Param source in m_sources)
            {
                IGH_Structure tree = source.VolatileData;
                foreach (GH_Path path in tree.Paths)
                {
                    List<T> branch = m_data.EnsurePath(path);
                    foreach (object item in tree.get_Branch(path))
                    {
                        if (TryConvert(item, out T goo, this))
                            branch.Add(goo);
                    }
                }
            }
        }

        /// Without sources a parameter keeps the data it was given directly.
        protected virtual void CollectVolatileData_Custom()
        {
        }

        /// <summary>
        /// This stub only clears the expired flag. The real parameter also applies its data mapping
        /// (flatten, graft), reverse and simplify settings to the collected data, and this stub has
        /// none of these.
        /// </summary>
        public override void ComputeData()
        {
            IsExpired = false;
        }

        public override bool Write(GH_IWriter writer)
        {
            writer.SetInt32("Access", (int)Access);
            writer.SetBoolean("Optional", Optional);
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            if (reader.ItemExists("Access"))
                Access = (GH_ParamAccess)reader.GetInt32("Access");
            if (reader.ItemExists("Optional"))
                Optional = reader.GetBoolean("Optional");
            return base.Read(reader);
        }

        public override string ToString() => Name + " [" + TypeName + ", " + Access + "]";
    }

    public abstract class GH_PersistentParam<T> : GH_Param<T> where T : class, IGH_Goo
    {
        private readonly GH_Structure<T> m_persistent = new GH_Structure<T>();

        protected GH_PersistentParam(IGH_InstanceDescription tag) : base(tag)
        {
        }

        public GH_Structure<T> PersistentData => m_persistent;

        public void SetPersistentData(params object[] values)
        {
            m_persistent.Clear();
            List<T> branch = m_persistent.EnsurePath(new GH_Path(0));
            foreach (object value in values)
            {
                if (TryConvert(value, out T goo, this))
                    branch.Add(goo);
            }
            ExpireOwner();
        }

        /// Data given directly (AddVolatileData) wins; otherwise the persistent data is used.
        protected override void CollectVolatileData_Custom()
        {
            if (HasUserData)
                return;
            m_data.Clear();
            foreach (GH_Path path in m_persistent.Paths)
            {
                List<T> branch = m_data.EnsurePath(path);
                foreach (T item in m_persistent.get_Branch(path))
                    branch.Add(item == null ? null : (T)item.Duplicate());
            }
        }

        public override bool Write(GH_IWriter writer)
        {
            GH_IWriter chunk = writer.CreateChunk("PersistentData");
            IList<GH_Path> paths = m_persistent.Paths;
            chunk.SetInt32("Count", paths.Count);
            for (int p = 0; p < paths.Count; p++)
            {
                GH_IWriter branchChunk = chunk.CreateChunk("Branch", p);
                List<T> branch = m_persistent.get_Branch(paths[p]);
                branchChunk.SetString("Path", paths[p].ToString());
                branchChunk.SetInt32("Count", branch.Count);
                for (int i = 0; i < branch.Count; i++)
                {
                    if (branch[i] == null)
                        continue;
                    GH_IWriter itemChunk = branchChunk.CreateChunk("Item", i);
                    itemChunk.SetString("TypeName", branch[i].GetType().AssemblyQualifiedName);
                    branch[i].Write(itemChunk);
                }
            }
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            GH_IReader chunk = reader.FindChunk("PersistentData");
            if (chunk != null)
            {
                m_persistent.Clear();
                int count = chunk.GetInt32("Count");
                for (int p = 0; p < count; p++)
                {
                    GH_IReader branchChunk = chunk.FindChunk("Branch", p);
                    var path = new GH_Path();
                    path.FromString(branchChunk.GetString("Path"));
                    List<T> branch = m_persistent.EnsurePath(path);
                    int n = branchChunk.GetInt32("Count");
                    for (int i = 0; i < n; i++)
                    {
                        GH_IReader itemChunk = branchChunk.FindChunk("Item", i);
                        T item = null;
                        if (itemChunk != null)
                        {
                            Type type = Type.GetType(itemChunk.GetString("TypeName")) ?? typeof(T);
                            item = (T)Activator.CreateInstance(type);
                            if (!item.Read(itemChunk))
                                item = null;
                        }
                        branch.Add(item);
                    }
                }
            }
            return base.Read(reader);
        }
    }
}

namespace Grasshopper.Kernel.Parameters
{
    public class Param_Number : GH_PersistentParam<GH_Number>
    {
        public Param_Number() : base(new GH_InstanceDescription("Number", "Num", "Contains a collection of floating point numbers", "Params", "Primitive")) { }
        public override Guid ComponentGuid => new Guid("3e8ca6be-fda8-4aaf-b5c0-3c54c8bb7312");
        public override string TypeName => "Number";
    }

    public class Param_Integer : GH_PersistentParam<GH_Integer>
    {
        private readonly List<KeyValuePair<string, int>> m_named = new List<KeyValuePair<string, int>>();

        public Param_Integer() : base(new GH_InstanceDescription("Integer", "Int", "Contains a collection of integer numbers", "Params", "Primitive")) { }
        public override Guid ComponentGuid => new Guid("2e3ab970-8545-46bb-836c-1c11e5610bce");
        public override string TypeName => "Integer";

        public IList<KeyValuePair<string, int>> NamedValues => m_named;
        public bool HasNamedValues => m_named.Count > 0;

        public void AddNamedValue(string name, int value) => m_named.Add(new KeyValuePair<string, int>(name, value));

        /// A named value may be given by its name.
        protected override GH_Integer PreferredCast(object data)
        {
            object raw = data is GH_String s ? s.Value : data;
            if (raw is string text)
            {
                foreach (KeyValuePair<string, int> pair in m_named)
                {
                    if (string.Equals(pair.Key, text.Trim(), StringComparison.OrdinalIgnoreCase))
                        return new GH_Integer(pair.Value);
                }
            }
            return base.PreferredCast(data);
        }
    }

    public class Param_Boolean : GH_PersistentParam<GH_Boolean>
    {
        public Param_Boolean() : base(new GH_InstanceDescription("Boolean", "Bool", "Contains a collection of boolean values", "Params", "Primitive")) { }
        public override Guid ComponentGuid => new Guid("cb95db89-6165-43b6-9c41-5702bc5bf137");
        public override string TypeName => "Boolean";
    }

    public class Param_String : GH_PersistentParam<GH_String>
    {
        public Param_String() : base(new GH_InstanceDescription("Text", "Txt", "Contains a collection of text fragments", "Params", "Primitive")) { }
        public override Guid ComponentGuid => new Guid("3ede854e-c753-40eb-84cb-b48008f14fd4");
        public override string TypeName => "Text";
    }

    public class Param_Colour : GH_PersistentParam<GH_Colour>
    {
        public Param_Colour() : base(new GH_InstanceDescription("Colour", "Col", "Contains a collection of RGB colours", "Params", "Primitive")) { }
        public override Guid ComponentGuid => new Guid("203a91c3-287a-43b6-a9c5-ebb96240a650");
        public override string TypeName => "Colour";
    }

    public class Param_Interval : GH_PersistentParam<GH_Interval>
    {
        public Param_Interval() : base(new GH_InstanceDescription("Domain", "Dom", "Contains a collection of numeric domains", "Params", "Primitive")) { }
        public override Guid ComponentGuid => new Guid("15b7afe5-d0d0-43e1-b894-34fcfe3be384");
        public override string TypeName => "Domain";
    }

    public class Param_Point : GH_PersistentParam<GH_Point>
    {
        public Param_Point() : base(new GH_InstanceDescription("Point", "Pt", "Contains a collection of three-dimensional points", "Params", "Geometry")) { }
        public override Guid ComponentGuid => new Guid("fbac3e32-f100-4292-8692-77240a42fd1a");
        public override string TypeName => "Point";
    }

    public class Param_Vector : GH_PersistentParam<GH_Vector>
    {
        public Param_Vector() : base(new GH_InstanceDescription("Vector", "Vec", "Contains a collection of three-dimensional vectors", "Params", "Geometry")) { }
        public override Guid ComponentGuid => new Guid("16ef3e75-e315-4899-b531-d3166b42dac9");
        public override string TypeName => "Vector";
    }

    public class Param_Plane : GH_PersistentParam<GH_Plane>
    {
        public Param_Plane() : base(new GH_InstanceDescription("Plane", "Pln", "Contains a collection of three-dimensional axis-systems", "Params", "Geometry")) { }
        public override Guid ComponentGuid => new Guid("4f8984c4-7c7a-4d69-b0a2-183cbb330d20");
        public override string TypeName => "Plane";
    }

    public class Param_Line : GH_PersistentParam<GH_Line>
    {
        public Param_Line() : base(new GH_InstanceDescription("Line", "Ln", "Contains a collection of line segments", "Params", "Geometry")) { }
        public override Guid ComponentGuid => new Guid("8529dbdf-9b6f-42e9-8e1f-c7a2bde56a70");
        public override string TypeName => "Line";
    }

    public class Param_Box : GH_PersistentParam<GH_Box>
    {
        public Param_Box() : base(new GH_InstanceDescription("Box", "Box", "Contains a collection of boxes", "Params", "Geometry")) { }
        public override Guid ComponentGuid => new Guid("c9482db6-bea9-448d-98ff-fed6d69a8efc");
        public override string TypeName => "Box";
    }

    public class Param_Curve : GH_PersistentParam<GH_Curve>
    {
        public Param_Curve() : base(new GH_InstanceDescription("Curve", "Crv", "Contains a collection of generic curves", "Params", "Geometry")) { }
        public override Guid ComponentGuid => new Guid("d5967b9f-e8ee-436b-a8ad-29fdcecf32d5");
        public override string TypeName => "Curve";
    }

    public class Param_Surface : GH_PersistentParam<GH_Surface>
    {
        public Param_Surface() : base(new GH_InstanceDescription("Surface", "Srf", "Contains a collection of generic surfaces", "Params", "Geometry")) { }
        public override Guid ComponentGuid => new Guid("deaf8653-5528-4286-807c-3de8b8dad781");
        public override string TypeName => "Surface";
    }

    public class Param_Brep : GH_PersistentParam<GH_Brep>
    {
        public Param_Brep() : base(new GH_InstanceDescription("Brep", "Brep", "Contains a collection of Breps (Boundary REPresentations)", "Params", "Geometry")) { }
        public override Guid ComponentGuid => new Guid("919e146f-30ae-4aae-be34-4d72f555e7da");
        public override string TypeName => "Brep";
    }

    public class Param_Mesh : GH_PersistentParam<GH_Mesh>
    {
        public Param_Mesh() : base(new GH_InstanceDescription("Mesh", "Mesh", "Contains a collection of polygon meshes", "Params", "Geometry")) { }
        public override Guid ComponentGuid => new Guid("1e936df3-0eea-4246-8549-514cb8862b7a");
        public override string TypeName => "Mesh";
    }

    public class Param_Geometry : GH_PersistentParam<IGH_GeometricGoo>
    {
        public Param_Geometry() : base(new GH_InstanceDescription("Geometry", "Geo", "Contains a collection of generic geometry", "Params", "Geometry")) { }
        public override Guid ComponentGuid => new Guid("ac2bc2cb-70fb-4dd5-9c78-7e1ea97fe278");
        public override string TypeName => "Geometry";
    }

    public class Param_GenericObject : GH_PersistentParam<IGH_Goo>
    {
        public Param_GenericObject() : base(new GH_InstanceDescription("Data", "D", "Contains a collection of generic data", "Params", "Primitive")) { }
        public override Guid ComponentGuid => new Guid("8ec86459-bf01-4409-baee-174d0d2b13d0");
        public override string TypeName => "Generic Data";
    }
}
