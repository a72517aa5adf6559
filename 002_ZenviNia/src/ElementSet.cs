// The solver base types under their second names (the type names first-commit code uses), used by ShellSolver and MixedElementSolver.
using System.Collections.Generic;
using ZenviNia.Structure;

/// <summary>
/// Minimiser settings (ModelContext under its second name).
/// </summary>
internal class MaterialSet : ModelContext
{
    internal MaterialSet(double lineSearchTolerance, double gradientFactor, double forceTolerance, int historySize, int maxIterations, double displacementTolerance)
        : base(lineSearchTolerance, gradientFactor, forceTolerance, historySize, maxIterations, displacementTolerance) { }
}

/// <summary>
/// Progress callback of a solve (SolverSettings under its second name).
/// </summary>
internal class LoadSet : SolverSettings
{
    internal LoadSet(DrawResult draw) : base(draw) { }
}

/// <summary>
/// SolverBase under its second name; the derived solver supplies ComputeEnergyAndGradient.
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

    protected ElementSet(MaterialSet materials, StructureArray<StructNode> nodes, List<Constraint> constraints, LoadSet loads, SectionParams section)
        : base(materials, nodes, constraints.ConvertAll<SolverConstraint>(c => c), loads, section) { }

    internal abstract void ComputeEnergyAndGradient(int freeCount, out double energy, double[] displacements, double[] gradient);

    internal sealed override void EvaluateObjective(int dofCount, out double energy, double[] variables, double[] gradient)
    {
        ComputeEnergyAndGradient(dofCount, out energy, variables, gradient);
    }
}
