// The solver base under its second set of names, used by ShellSolver and MixedElementSolver.
using System.Collections.Generic;
using ZenviNia.Structure;

/// <summary>
/// Minimiser settings under their short names: dgl line-search tolerance, dgm gradient factor,
/// dgn force reference, dgo displacement tolerance, dgp iterations per solve, dgq line-search
/// trials, dgr history length, dgs outer passes.
/// </summary>
internal class MaterialSet : ModelContext
{
    internal MaterialSet(double lineSearchTolerance, double gradientFactor, double forceTolerance, int historySize, int maxIterations, double displacementTolerance)
        : base(lineSearchTolerance, gradientFactor, forceTolerance, historySize, maxIterations, displacementTolerance) { }

    internal double dgl { get { return mLstol; } set { mLstol = value; } }
    internal double dgm { get { return mMntol; } set { mMntol = value; } }
    internal double dgn { get { return mMnref; } set { mMnref = value; } }
    internal double dgo { get { return mDistTol; } set { mDistTol = value; } }
    internal int dgp { get { return mMaxminor; } set { mMaxminor = value; } }
    internal int dgq { get { return mMaxls; } set { mMaxls = value; } }
    internal int dgr { get { return mMaxlist; } set { mMaxlist = value; } }
    internal int dgs { get { return mMaxmajor; } set { mMaxmajor = value; } }
}

/// <summary>
/// Progress callback of a solve (SolverSettings under its second name).
/// </summary>
internal class LoadSet : SolverSettings
{
    internal LoadSet(DrawResult draw) : base(draw) { }
}

internal static class VectorUtil
{
    internal static double dgt(int n, double[] v)
    {
        return VectorMath.Norm(n, v);
    }
}

/// <summary>
/// SolverBase under short names; the derived solver supplies ComputeEnergyAndGradient.
/// </summary>
internal abstract class ElementSet : SolverBase
{
    internal class Constraint : SolverConstraint
    {
        internal Constraint(int nodeId, int axis, double displacement) : base(nodeId, axis, displacement) { }
    }

    internal class SectionParams : SolverOptions
    {
        internal SectionParams(int redrawRate, bool prompt) : base(redrawRate, prompt) { }
    }

    internal double dft;
    internal int dfs;

    protected ElementSet(MaterialSet materials, StructureArray<StructNode> nodes, List<Constraint> constraints, LoadSet loads, SectionParams section)
        : base(materials, nodes, constraints.ConvertAll<SolverConstraint>(c => c), loads, section) { }

    internal abstract void ComputeEnergyAndGradient(int freeCount, out double energy, double[] displacements, double[] gradient);

    internal sealed override void EvaluateObjective(int dofCount, out double energy, double[] variables, double[] gradient)
    {
        ComputeEnergyAndGradient(dofCount, out energy, variables, gradient);
    }

    internal MaterialSet dfo { get { return (MaterialSet)mNlp; } }
    internal int dfp { get { return NodeCount; } set { NodeCount = value; } }
    internal int dfq { get { return FreeDofCount; } set { FreeDofCount = value; } }
    internal int dfr { get { return IterationCount; } set { IterationCount = value; } }
    internal double dfu { get { return GradientTolerance; } set { GradientTolerance = value; } }
    internal int[,] dfv { get { return DofNumbers; } set { DofNumbers = value; } }
    internal double[] dfw { get { return NodeX; } set { NodeX = value; } }
    internal double[] dfx { get { return NodeY; } set { NodeY = value; } }
    internal double[] dfy { get { return NodeZ; } set { NodeZ = value; } }
    internal double[] dfz { get { return Variables; } set { Variables = value; } }
    internal double[] dga { get { return Gradient; } set { Gradient = value; } }
    internal double[,] dgb { get { return FixedValues; } set { FixedValues = value; } }

    internal void __nff8c0dca41cfb35f2bafe21d(int historySize, int dofCount, int maxIterations, int maxLineSearch, out int iterations, double gradientTolerance, double lineSearchTolerance, out double energy, double[] variables, double[] gradient, out bool converged)
    {
        Minimize(historySize, dofCount, maxIterations, maxLineSearch, out iterations, gradientTolerance, lineSearchTolerance, out energy, variables, gradient, out converged);
    }

    internal List<StructNode> dge()
    {
        return CollectNodes();
    }

    internal void dgd(int node, out double[] position)
    {
        vertex(node, out position);
    }
}
