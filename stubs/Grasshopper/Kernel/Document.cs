// Stand-in for the add-on's document: holds objects and solves the expired ones in wire order.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Grasshopper.Kernel
{
    public class GH_Document
    {
        private static long s_nextRuntimeId;
        private readonly List<IGH_DocumentObject> m_objects = new List<IGH_DocumentObject>();
        private bool m_solving;

        public GH_Document()
        {
            RuntimeID = (ulong)Interlocked.Increment(ref s_nextRuntimeId);
        }

        public ulong RuntimeID { get; }
        public string FilePath { get; set; } = "";
        public bool Enabled { get; set; } = true;

        public event EventHandler<GH_SolutionEventArgs> SolutionStart;
        public event EventHandler<GH_SolutionEventArgs> SolutionEnd;

        public bool AddObject(IGH_DocumentObject obj, bool update) => AddObject(obj, update, m_objects.Count);

        public bool AddObject(IGH_DocumentObject obj, bool update, int index)
        {
            if (obj == null || m_objects.Contains(obj))
                return false;
            m_objects.Insert(Math.Max(0, Math.Min(index, m_objects.Count)), obj);
            if (obj is GH_DocumentObject docObject)
                docObject.SetDocument(this);
            if (obj is GH_ActiveObject active)
                active.ExpireSolution(false);
            if (update)
                NewSolution(false);
            return true;
        }

        private static IEnumerable<IGH_Param> ParamsOf(IGH_DocumentObject obj)
        {
            if (obj is IGH_Component component)
                return component.Params.Input.Concat(component.Params.Output);
            if (obj is IGH_Param param)
                return new[] { param };
            return Enumerable.Empty<IGH_Param>();
        }

        private static IEnumerable<IGH_Param> InputsOf(IGH_DocumentObject obj)
        {
            if (obj is IGH_Component component)
                return component.Params.Input;
            if (obj is IGH_Param param)
                return new[] { param };
            return Enumerable.Empty<IGH_Param>();
        }

        /// Marks every object fed (directly or not) by this one as expired.
        internal void ExpireDownstream(IGH_DocumentObject obj)
        {
            var todo = new Stack<IGH_DocumentObject>();
            var seen = new HashSet<IGH_DocumentObject> { obj };
            todo.Push(obj);
            while (todo.Count > 0)
            {
                foreach (IGH_Param p in ParamsOf(todo.Pop()))
                {
                    foreach (IGH_Param r in p.Recipients)
                    {
                        IGH_DocumentObject owner = r.Owner;
                        if (!seen.Add(owner))
                            continue;
                        if (owner is GH_ActiveObject active)
                            active.ExpireSolution(false);
                        todo.Push(owner);
                    }
                }
            }
        }

        /// Objects ordered so that each comes after every object feeding its inputs.
        private List<IGH_ActiveObject> SolutionOrder()
        {
            var order = new List<IGH_ActiveObject>();
            var state = new Dictionary<IGH_DocumentObject, int>();
            void Visit(IGH_DocumentObject obj)
            {
                if (state.TryGetValue(obj, out int s))
                {
                    if (s == 1)
                        throw new InvalidOperationException("The document contains a wire loop through " + obj.Name);
                    return;
                }
                state[obj] = 1;
                foreach (IGH_Param input in InputsOf(obj))
                {
                    foreach (IGH_Param source in input.Sources)
                    {
                        if (m_objects.Contains(source.Owner))
                            Visit(source.Owner);
                    }
                }
                state[obj] = 2;
                if (obj is IGH_ActiveObject active)
                    order.Add(active);
            }
            foreach (IGH_DocumentObject obj in m_objects)
                Visit(obj);
            return order;
        }

        public void NewSolution(bool expireAllObjects)
        {
            if (m_solving || !Enabled)
                return;
            m_solving = true;
            try
            {
                SolutionStart?.Invoke(this, new GH_SolutionEventArgs(this));
                List<IGH_ActiveObject> order = SolutionOrder();
                foreach (IGH_ActiveObject obj in order)
                {
                    if (!expireAllObjects && !obj.IsExpired)
                        continue;
                    if (obj is IGH_Component)
                        obj.ClearData();
                    obj.CollectData();
                    obj.ComputeData();
                }
                SolutionEnd?.Invoke(this, new GH_SolutionEventArgs(this));
            }
            finally
            {
                m_solving = false;
            }
        }
    }
}
