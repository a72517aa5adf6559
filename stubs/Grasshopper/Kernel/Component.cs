// Stand-in for the add-on's component: registered parameters, and a solution that calls SolveInstance per iteration.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public interface IGH_Component : IGH_ActiveObject
    {
        GH_ComponentParamServer Params { get; }
        string Message { get; set; }
    }

    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo;
        bool SetData(int index, object data);
        bool SetDataList(int index, IEnumerable data);
        bool SetDataTree(int index, IGH_Structure tree);
        GH_Path ParameterTargetPath(int index);
    }

    public class GH_ComponentParamServer
    {
        internal GH_ComponentParamServer(GH_Component owner)
        {
            Owner = owner;
        }

        public GH_Component Owner { get; }
        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();

        public bool RegisterInputParam(IGH_Param param)
        {
            Attach(param, true);
            Input.Add(param);
            return true;
        }

        public bool RegisterOutputParam(IGH_Param param)
        {
            Attach(param, false);
            Output.Add(param);
            return true;
        }

        private void Attach(IGH_Param param, bool input) => ((IGH_ParamData)param).SetOwner(Owner, input);
    }

    public abstract class GH_Component : GH_ActiveObject, IGH_Component
    {
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
            Params = new GH_ComponentParamServer(this);
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
        }

        public GH_ComponentParamServer Params { get; }
        public string Message { get; set; }
        /// <summary>
        /// In the stub this count is never reset, so it keeps rising across solutions: after two
        /// solutions of three iterations each, it reads 6. The add-on's count starts again at each
        /// solution, so it would read 3.
        /// </summary>
        public int RunCount { get; private set; }

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);

        protected virtual void BeforeSolveInstance()
        {
        }

        protected virtual void AfterSolveInstance()
        {
        }

        public override void ClearData()
        {
            foreach (IGH_Param p in Params.Output)
                p.ClearData();
            ClearRuntimeMessages();
        }

        public override void CollectData()
        {
            foreach (IGH_Param p in Params.Input)
            {
                p.CollectData();
                if (p is GH_ActiveObject active)
                {
                    foreach (GH_RuntimeMessage m in active.Messages)
                        AddRuntimeMessage(m.Level, m.Text);
                }
            }
        }

        public override void ComputeData()
        {
            IsExpired = false;
            bool missing = false;
            foreach (IGH_Param p in Params.Input)
            {
                if (!p.Optional && p.VolatileDataCount == 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input parameter " + p.NickName + " failed to collect data");
                    missing = true;
                }
            }
            if (missing)
                return;
            BeforeSolveInstance();
            var access = new GH_DataAccess(this);
            access.Solve(SolveStep);
            AfterSolveInstance();
        }

        private void SolveStep(GH_DataAccess access)
        {
            try
            {
                RunCount++;
                SolveInstance(access);
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solution exception:" + ex.Message);
            }
        }

        public override bool Write(GH_IWriter writer)
        {
            for (int i = 0; i < Params.Input.Count; i++)
                Params.Input[i].Write(writer.CreateChunk("param_input", i));
            for (int i = 0; i < Params.Output.Count; i++)
                Params.Output[i].Write(writer.CreateChunk("param_output", i));
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            bool ok = true;
            for (int i = 0; i < Params.Input.Count; i++)
            {
                GH_IReader chunk = reader.FindChunk("param_input", i);
                if (chunk != null)
                    ok &= Params.Input[i].Read(chunk);
            }
            for (int i = 0; i < Params.Output.Count; i++)
            {
                GH_IReader chunk = reader.FindChunk("param_output", i);
                if (chunk != null)
                    ok &= Params.Output[i].Read(chunk);
            }
            return base.Read(reader) && ok;
        }

        public abstract class GH_ParamManager
        {
            protected GH_ParamManager(GH_Component owner)
            {
                Owner = owner;
            }

            protected GH_Component Owner { get; }
            protected abstract List<IGH_Param> List { get; }
            protected abstract void Register(IGH_Param param);

            public int ParamCount => List.Count;
            public IGH_Param this[int index] => List[index];

            public int AddParameter(IGH_Param param)
            {
                Register(param);
                return List.Count - 1;
            }

            public int AddParameter(IGH_Param param, string name, string nickname, string description, GH_ParamAccess access)
            {
                param.Name = name;
                param.NickName = nickname;
                param.Description = description;
                param.Access = access;
                return AddParameter(param);
            }

            protected int Add(IGH_Param param, string name, string nickname, string description, GH_ParamAccess access) => AddParameter(param, name, nickname, description, access);

            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Number(), name, nickname, description, access);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Integer(), name, nickname, description, access);
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Boolean(), name, nickname, description, access);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_String(), name, nickname, description, access);
            public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Colour(), name, nickname, description, access);
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Point(), name, nickname, description, access);
            public int AddVectorParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Vector(), name, nickname, description, access);
            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Plane(), name, nickname, description, access);
            public int AddLineParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Line(), name, nickname, description, access);
            public int AddBoxParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Box(), name, nickname, description, access);
            public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Curve(), name, nickname, description, access);
            public int AddSurfaceParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Surface(), name, nickname, description, access);
            public int AddBrepParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Brep(), name, nickname, description, access);
            public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Mesh(), name, nickname, description, access);
            public int AddGeometryParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Geometry(), name, nickname, description, access);
            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_GenericObject(), name, nickname, description, access);
        }

        public class GH_InputParamManager : GH_ParamManager
        {
            internal GH_InputParamManager(GH_Component owner) : base(owner)
            {
            }

            protected override List<IGH_Param> List => Owner.Params.Input;
            protected override void Register(IGH_Param param) => Owner.Params.RegisterInputParam(param);

            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double @default) => AddWithDefault(new Param_Number(), @default, name, nickname, description, access);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int @default) => AddWithDefault(new Param_Integer(), @default, name, nickname, description, access);
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool @default) => AddWithDefault(new Param_Boolean(), @default, name, nickname, description, access);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string @default) => AddWithDefault(new Param_String(), @default, name, nickname, description, access);
            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access, Plane @default) => AddWithDefault(new Param_Plane(), @default, name, nickname, description, access);
            public int AddIntervalParameter(string name, string nickname, string description, GH_ParamAccess access, Interval @default) => AddWithDefault(new Param_Interval(), @default, name, nickname, description, access);

            // The parameter with the one value it keeps when nothing is connected.
            private int AddWithDefault<T>(GH_PersistentParam<T> p, object @default, string name, string nickname, string description, GH_ParamAccess access) where T : class, IGH_Goo
            {
                p.SetPersistentData(@default);
                return Add(p, name, nickname, description, access);
            }
        }

        public class GH_OutputParamManager : GH_ParamManager
        {
            internal GH_OutputParamManager(GH_Component owner) : base(owner)
            {
            }

            protected override List<IGH_Param> List => Owner.Params.Output;
            protected override void Register(IGH_Param param) => Owner.Params.RegisterOutputParam(param);

            public void Register_LineParam(string name, string nickname, string description) => AddLineParameter(name, nickname, description, GH_ParamAccess.item);
            public void Register_LineParam(string name, string nickname, string description, GH_ParamAccess access) => AddLineParameter(name, nickname, description, access);
            public void Register_BoxParam(string name, string nickname, string description, GH_ParamAccess access) => AddBoxParameter(name, nickname, description, access);
            public void Register_SurfaceParam(string name, string nickname, string description) => AddSurfaceParameter(name, nickname, description, GH_ParamAccess.item);
        }
    }

    /// Walks the inputs as the add-on does: per branch (the longest branch list leads, shorter ones repeat their
    /// last branch), then per item for item-access inputs (longest list, shorter lists repeat their last item).
    internal class GH_DataAccess : IGH_DataAccess
    {
        private readonly GH_Component m_component;
        private readonly IList[] m_branches;
        private readonly object[] m_items;
        private readonly GH_Path[] m_targets;
        private readonly int[] m_setIndex;

        internal GH_DataAccess(GH_Component component)
        {
            m_component = component;
            int ni = component.Params.Input.Count;
            int no = component.Params.Output.Count;
            m_branches = new IList[ni];
            m_items = new object[ni];
            m_targets = new GH_Path[no];
            m_setIndex = new int[no];
        }

        public int Iteration { get; private set; }

        private List<IGH_Param> Inputs => m_component.Params.Input;
        private List<IGH_Param> Outputs => m_component.Params.Output;

        internal void Solve(Action<GH_DataAccess> step)
        {
            var looping = Inputs.Where(p => p.Access != GH_ParamAccess.tree).ToList();
            int branchCount = Math.Max(1, looping.Count == 0 ? 1 : looping.Max(p => p.VolatileData.PathCount));
            IGH_Param leader = looping.FirstOrDefault(p => p.VolatileData.PathCount == branchCount);
            for (int b = 0; b < branchCount; b++)
            {
                int items = 1;
                for (int i = 0; i < Inputs.Count; i++)
                {
                    IGH_Param p = Inputs[i];
                    IGH_Structure data = p.VolatileData;
                    m_branches[i] = null;
                    if (p.Access == GH_ParamAccess.tree || data.PathCount == 0)
                        continue;
                    m_branches[i] = data.get_Branch(data.Paths[Math.Min(b, data.PathCount - 1)]);
                    if (p.Access == GH_ParamAccess.item)
                        items = Math.Max(items, m_branches[i].Count);
                }
                GH_Path basePath = leader == null ? new GH_Path(0) : leader.VolatileData.Paths[b];
                for (int k = 0; k < items; k++)
                {
                    for (int i = 0; i < Inputs.Count; i++)
                    {
                        IList branch = m_branches[i];
                        m_items[i] = branch == null || branch.Count == 0 ? null : branch[Math.Min(k, branch.Count - 1)];
                    }
                    for (int o = 0; o < Outputs.Count; o++)
                    {
                        m_targets[o] = Outputs[o].Access == GH_ParamAccess.item || items == 1 ? basePath : basePath.AppendElement(k);
                        m_setIndex[o] = -1;
                    }
                    step(this);
                    Iteration++;
                }
            }
        }

        private void Fail(string text) => m_component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, text);

        /// Casts goo to the requested type: the goo itself, its CastTo, or a new goo of that type cast from it.
        /// Geometry handed out is a copy, so components can change it freely.
        internal static bool Cast<T>(object data, out T result)
        {
            result = default(T);
            if (data == null)
                return false;
            if (data is T same)
            {
                result = same;
                return true;
            }
            var goo = data as IGH_Goo;
            if (goo != null && goo.CastTo(out T cast) && cast != null)
            {
                result = cast is GeometryBase geometry && geometry.Duplicate() is T copy ? copy : cast;
                return true;
            }
            Type t = typeof(T);
            if (typeof(IGH_Goo).IsAssignableFrom(t))
            {
                object raw = goo != null ? goo.ScriptVariable() : data;
                if (!t.IsAbstract && !t.IsInterface && t.GetConstructor(Type.EmptyTypes) != null)
                {
                    var fresh = (IGH_Goo)Activator.CreateInstance(t);
                    if (fresh.CastFrom(data) || fresh.CastFrom(raw))
                    {
                        result = (T)fresh;
                        return true;
                    }
                    return false;
                }
                object wrapped = t == typeof(IGH_GeometricGoo) ? GH_Convert.ToGeometricGoo(raw) : GH_Convert.ToGoo(raw);
                if (wrapped is T w)
                {
                    result = w;
                    return true;
                }
            }
            return false;
        }

        private bool CastOrReport<T>(int index, object data, out T result)
        {
            if (Cast(data, out result))
                return true;
            if (data != null)
                Fail("Data conversion failed from " + GH_Param<IGH_Goo>.DescribeType(data) + " to " + typeof(T).Name + " (input " + Inputs[index].NickName + ")");
            return false;
        }

        public bool GetData<T>(int index, ref T destination)
        {
            if (index < 0 || index >= Inputs.Count)
                return false;
            object item = Inputs[index].Access == GH_ParamAccess.item ? m_items[index] : FirstOf(index);
            if (!CastOrReport(index, item, out T value))
                return false;
            destination = value;
            return true;
        }

        private object FirstOf(int index)
        {
            IList branch = m_branches[index];
            if (branch == null)
            {
                IGH_Structure data = Inputs[index].VolatileData;
                branch = data.PathCount == 0 ? null : data.get_Branch(data.Paths[0]);
            }
            return branch == null || branch.Count == 0 ? null : branch[0];
        }

        public bool GetDataList<T>(int index, List<T> list)
        {
            if (index < 0 || index >= Inputs.Count || list == null)
                return false;
            IList branch = Inputs[index].Access == GH_ParamAccess.item
                ? (m_items[index] == null ? null : new List<object> { m_items[index] })
                : m_branches[index];
            if (branch == null || branch.Count == 0)
                return false;
            foreach (object item in branch)
            {
                if (CastOrReport(index, item, out T value))
                    list.Add(value);
            }
            return true;
        }

        public bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo
        {
            tree = null;
            if (index < 0 || index >= Inputs.Count)
                return false;
            IGH_Structure data = Inputs[index].VolatileData;
            if (data is GH_Structure<T> same)
            {
                tree = same;
                return true;
            }
            tree = new GH_Structure<T>();
            foreach (GH_Path path in data.Paths)
            {
                List<T> branch = tree.EnsurePath(path);
                foreach (object item in data.get_Branch(path))
                {
                    if (item == null)
                        branch.Add(default(T));
                    else if (CastOrReport(index, item, out T value))
                        branch.Add(value);
                }
            }
            return true;
        }

        private bool Output(int index, out IGH_Param param)
        {
            param = index >= 0 && index < Outputs.Count ? Outputs[index] : null;
            return param != null;
        }

        private bool Append(IGH_Param param, GH_Path path, object data, int replaceAt)
        {
            var target = (IGH_ParamData)param;
            IList branch = target.EnsureBranch(path);
            int before = branch.Count;
            bool ok = target.AppendData(path, data, m_component);
            if (replaceAt >= 0 && branch.Count > before)
            {
                branch[replaceAt] = branch[branch.Count - 1];
                branch.RemoveAt(branch.Count - 1);
            }
            return ok;
        }

        public bool SetData(int index, object data)
        {
            if (!Output(index, out IGH_Param param))
                return false;
            GH_Path path = m_targets[index];
            if (param.Access == GH_ParamAccess.item && m_setIndex[index] >= 0)
                return Append(param, path, data, m_setIndex[index]);
            bool ok = Append(param, path, data, -1);
            m_setIndex[index] = param.VolatileData.get_Branch(path).Count - 1;
            return ok;
        }

        public bool SetDataList(int index, IEnumerable data)
        {
            if (!Output(index, out IGH_Param param) || data == null)
                return false;
            GH_Path path = m_targets[index];
            bool ok = true;
            ((IGH_ParamData)param).EnsureBranch(path);
            foreach (object item in data)
                ok &= Append(param, path, item, -1);
            return ok;
        }

        public bool SetDataTree(int index, IGH_Structure tree)
        {
            if (!Output(index, out IGH_Param param) || tree == null)
                return false;
            bool ok = true;
            foreach (GH_Path path in tree.Paths)
            {
                ((IGH_ParamData)param).EnsureBranch(path);
                foreach (object item in tree.get_Branch(path))
                    ok &= Append(param, path, item, -1);
            }
            return ok;
        }

        public GH_Path ParameterTargetPath(int index) => index >= 0 && index < m_targets.Length ? m_targets[index] : null;
    }
}
