// Solver base under its readable names: the node/variable bookkeeping and the L-BFGS minimiser of
// ZenviNia.Analysis.nlProbSolver, with the settings, callbacks and constraints it takes.
using System.Collections.Generic;
using ZenviNia.Analysis;
using ZenviNia.Structure;

/// <summary>
/// Called with the current node positions while a solve runs; returning false stops it.
/// </summary>
internal delegate bool DrawResult(List<StructNode> nodes);

/// <summary>
/// Minimiser settings (the nlpParams of the analysis solvers) under readable names.
/// </summary>
internal class ModelContext : nlpParams
{
    internal ModelContext(double lineSearchTolerance, double gradientFactor, double forceTolerance, int historySize, int maxIterations, double displacementTolerance)
        : base(lineSearchTolerance, gradientFactor, forceTolerance, historySize, maxIterations, displacementTolerance) { }

    internal double LineSearchTolerance { get { return mLstol; } set { mLstol = value; } }
    internal double GradientFactor { get { return mMntol; } set { mMntol = value; } }
    internal double ForceTolerance { get { return mMnref; } set { mMnref = value; } }
    internal double DisplacementTolerance { get { return mDistTol; } set { mDistTol = value; } }
    internal int WorkspaceSize { get { return mMaxminor; } set { mMaxminor = value; } }
    internal int MaxEvaluations { get { return mMaxls; } set { mMaxls = value; } }
    internal int HistorySize { get { return mMaxlist; } set { mMaxlist = value; } }
    internal int MaxIterations { get { return mMaxmajor; } set { mMaxmajor = value; } }
}

/// <summary>
/// Holds the progress callback a solve reports the node positions to.
/// </summary>
internal class SolverSettings
{
    internal DrawResult Draw;

    internal SolverSettings(DrawResult draw) { Draw = draw; }
}

internal static class VectorMath
{
    /// <summary>
    /// Largest absolute component of v[1..n], the norm the minimiser tests against.
    /// </summary>
    internal static double Norm(int n, double[] v)
    {
        return NLP.norm(n, v);
    }
}

/// <summary>
/// Base of the energy-minimising solvers: nodes become 1-based rows, restrained or constrained axes
/// are fixed, and the free axes are the variables of the L-BFGS minimiser. The derived solver
/// supplies EvaluateObjective.
/// </summary>
internal abstract class SolverBase : nlProbSolver
{
    /// <summary>
    /// Prescribed displacement of one node along one axis (1, 2, 3 = X, Y, Z).
    /// </summary>
    internal class SolverConstraint : NodeDisp
    {
        internal SolverConstraint(int nodeId, int axis, double displacement) : base(nodeId, axis, displacement) { }
    }

    /// <summary>
    /// How often the node positions are reported while minimising (every redrawRate iterations,
    /// 0 for never), and whether to ask the user for that rate first.
    /// </summary>
    internal class SolverOptions : RefreshDisplay
    {
        internal SolverOptions(int redrawRate, bool prompt) : base(redrawRate, prompt) { }
    }

    internal double Energy;
    internal int EvaluationCount;

    protected SolverBase(ModelContext context, StructureArray<StructNode> nodes, List<SolverConstraint> constraints, SolverSettings settings, SolverOptions options)
        : base(context, nodes, constraints.ConvertAll<NodeDisp>(c => c), settings.Draw, options) { }

    internal abstract void EvaluateObjective(int dofCount, out double energy, double[] variables, double[] gradient);

    internal override void objective(int n, out double f, double[] x, double[] g)
    {
        EvaluateObjective(n, out f, x, g);
    }

    internal ModelContext Settings { get { return (ModelContext)mNlp; } }
    internal int NodeCount { get { return mNn; } set { mNn = value; } }
    internal int FreeDofCount { get { return n; } set { n = value; } }
    internal double[] NodeX { get { return xo; } set { xo = value; } }
    internal double[] NodeY { get { return yo; } set { yo = value; } }
    internal double[] NodeZ { get { return zo; } set { zo = value; } }
    internal int[,] DofNumbers { get { return index; } set { index = value; } }
    internal double[,] FixedValues { get { return known; } set { known = value; } }
    internal double[] Variables { get { return x; } set { x = value; } }
    internal double[] Gradient { get { return g; } set { g = value; } }
    internal int IterationCount { get { return major; } set { major = value; } }
    internal double GradientTolerance { get { return maxnorm; } set { maxnorm = value; } }

    internal void Minimize(int historySize, int dofCount, int maxIterations, int maxLineSearch, out int iterations, double gradientTolerance, double lineSearchTolerance, out double energy, double[] variables, double[] gradient, out bool converged)
    {
        lbfgs(historySize, dofCount, maxIterations, maxLineSearch, out iterations, gradientTolerance, lineSearchTolerance, out energy, variables, gradient, out converged);
    }

    internal List<StructNode> CollectNodes()
    {
        return calcNodes();
    }

    internal void GetNodePosition(int node, out double[] position)
    {
        vertex(node, out position);
    }
}
