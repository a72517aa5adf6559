/*
 * Registers three Rhino commands. Each one hands all of its work to a static BullAntUtil method
 * and passes that method's outcome back to Rhino. The doc and mode arguments are not passed on.
 */
using System;
using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;
namespace ZenviNia.DALRONEXRhino.Plugin
{
    /// <summary>
    /// Hidden style keeps ggStreamLines out of Rhino's listed commands, but typing its name still
    /// runs it.
    /// </summary>
    [Rhino.Commands.CommandStyle(Rhino.Commands.Style.Hidden)]
    public class cmdStreamLines : Rhino.Commands.Command
    {
        /// <summary>
        /// Rhino identifies the command by this fixed Guid, so changing it registers a different
        /// command.
        /// </summary>
        public override Guid Id { get { return new Guid("{D95DAEF5-ED3F-4ffd-90A2-8A35B5742E54}"); } }
        public override string EnglishName { get { return "ggStreamLines"; } }
        protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            // The utility's return value is cast into a Result code, so it must convert to one.
            return (Result)BullAnt.BullAntUtil.vectorsToStreamLines();
        }
    }
    public class cmdC : Rhino.Commands.Command
    {
        public override Guid Id { get { return new Guid("{B13091FC-B462-43c2-8BDB-35938EACBD7D}"); } }
        public override string EnglishName { get { return "ggCurveNetworkFillet"; } }

        protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            // The Result comes back unchanged, so the utility alone decides success or cancel.
            return BullAnt.BullAntUtil.curveNetworkFillet();
        }
    }

    public class cmdCf : Rhino.Commands.Command
    {
        public override Guid Id { get { return new Guid("{7D33940A-25E7-4ea7-BE34-867D6E998B3C}"); } }
        public override string EnglishName { get { return "ggCurvePolyFillet"; } }

        protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            return BullAnt.BullAntUtil.curvePolygonFillet();
        }
    }
}
