using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace ZenviNia.Tests
{
    /// <summary>
    /// Places a component in a document as the add-on does, sets its inputs (a list sets several items on
    /// one branch, null leaves the default), solves it and reads its outputs.
    /// </summary>
    internal static class Solve
    {
        internal static T Run<T>(T component, params object[] inputs) where T : GH_Component
        {
            Typed.Run();
            GH_Document doc = new GH_Document();
            doc.AddObject(component, false);
            for (int i = 0; i < inputs.Length; i++)
            {
                if (inputs[i] is IList list && !(inputs[i] is string))
                    component.Params.Input[i].AddVolatileDataList(new GH_Path(0), list);
                else if (inputs[i] != null)
                    component.Params.Input[i].AddVolatileData(new GH_Path(0), 0, inputs[i]);
            }
            doc.NewSolution(false);
            return component;
        }

        /// <summary>All items of an output, unwrapped from their goo.</summary>
        internal static List<object> Out(GH_Component component, int output)
        {
            return component.Params.Output[output].VolatileData.AllData(true).Select(g => g.ScriptVariable()).ToList();
        }
    }
}
