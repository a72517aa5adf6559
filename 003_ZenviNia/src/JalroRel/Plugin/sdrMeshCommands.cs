/*
 * Registers eight Rhino commands, each a thin wrapper that forwards to one static BullAntUtil
 * method and returns that call's outcome as the command result. Each class pairs a fixed Guid,
 * which Rhino uses to identify the command, with the English name typed at the command line. Only
 * ggMeshProjectVerts passes anything through, and what it passes is the document's absolute model
 * tolerance. None of the commands reads the mode argument.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using ZenviNia.BullAnt;

namespace ZenviNia.JalroRel.Plugin
{
	public class sdrMeshResizeEdges : Rhino.Commands.Command
	{
		/// <summary>
		/// The Guid must stay constant and distinct from every other command's Guid, because Rhino
		/// identifies the command by it. The command name ggMeshResize differs from the class name.
		/// </summary>
		public override Guid Id { get {return new Guid("{8C69DBC9-D5DC-4f8d-8A6A-DC4662607FFB}");} }
		public override string EnglishName{get {return "ggMeshResize"; }}
        protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            // The BullAntUtil return value is cast explicitly to Result, so whatever it returns
            // has to correspond to Result's members.
            return (Rhino.Commands.Result)BullAntUtil.meshResize();
        }
    }
    public class sdrMeshRelax : Rhino.Commands.Command
	{
		public override Guid Id { get {return new Guid("{8698B972-EC97-4ecf-8AB9-0A5A47AA240A}");} }
		public override string EnglishName{get {return "ggMeshForceDensityRelax"; }}
        protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            // Unlike the other wrappers, this one returns the call's value without a cast.
            return BullAntUtil.meshForceDensityRelax();
        }
    }
    public class sdrMeshRepelVerts : Rhino.Commands.Command
	{
		public override Guid Id { get {return new Guid("{563ECCF9-0321-4e2f-BEF0-D867955D623B}");}}
		public override string EnglishName{get {return "ggMeshRepelVerts";}}
        protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            return (Rhino.Commands.Result)BullAntUtil.meshRepelVerts();
		}
	}
	public class sdrMeshDupEdges : Rhino.Commands.Command
	{
		public override Guid Id { get {return new Guid("{192D50D1-0337-4739-8103-803E5358791B}");} }
		public override string EnglishName{get {return "ggMeshDupEdges"; }}
        protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            // The typed command name is ggMeshDupEdges, and it forwards to meshDupEdge.
            return (Rhino.Commands.Result)BullAntUtil.meshDupEdge();
        }
	}
    public class sdrMeshProjectVerts : Rhino.Commands.Command
    {
        public override Guid Id { get { return new Guid("{6721DF06-80E6-4db8-8DA5-BE528DE6A343}"); } }
        public override string EnglishName { get { return "ggMeshProjectVerts"; } }
        protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            // The tolerance is read at run time, so the call follows the model's current absolute
            // tolerance setting.
            return (Rhino.Commands.Result)BullAntUtil.meshProjectVertices(doc.ModelAbsoluteTolerance);
        }
    }
    public class sdrMeshShowNaked : Rhino.Commands.Command
    {
        public override Guid Id { get { return new Guid("{550AC8C3-547D-4c45-A208-47AE8753017A}"); } }
        /// <summary>
        /// Users type ggMeshDupNaked, although the class is named sdrMeshShowNaked.
        /// </summary>
        public override string EnglishName { get { return "ggMeshDupNaked"; } }
        protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            return (Rhino.Commands.Result)BullAntUtil.meshShowNaked();
        }
    }
    public class sdrMeshInflate : Rhino.Commands.Command
    {
        public override Guid Id { get { return new Guid("{CB71A77A-893E-447f-B227-586F0CB09B78}"); } }
        public override string EnglishName { get { return "ggMeshInflate"; } }
        protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            // The command forwards to meshInflate with no arguments.
            return (Rhino.Commands.Result)BullAntUtil.meshInflate();
        }
    }
    public class ggMeshToBrep : Rhino.Commands.Command
    {
        public override Guid Id { get { return new Guid("{38A98F58-2303-4FA8-826E-C46489232743}"); } }
        public override string EnglishName { get { return "ggMeshToBrep"; } }
        protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            // This class carries the gg prefix of its command name, while the others use sdr.
            return (Rhino.Commands.Result)BullAntUtil.meshToBrep();
        }
    }
}
