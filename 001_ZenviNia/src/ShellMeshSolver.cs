/*
 * Finds the static displacement of a triangle mesh under load by minimising total potential energy
 * over the free degrees of freedom. Solve runs PrecomputeGeometry once to number the degrees of
 * freedom and cache per-triangle edge, angle and material data. It then alternates
 * AssembleStiffness, which builds a per-node load vector in Stiffness, with calls to the inherited
 * Minimize, while EvaluateObjective supplies energy and gradient for the current Variables by
 * adding the load work to each triangle's strain energy from ComputeElementGradient. Nodes, axes,
 * degrees of freedom and corners are counted from 1, so every array has an unused slot 0.
 */
using ZenviNia.Structure;
using System;
using System.Collections.Generic;

internal class ShellMeshSolver : SolverBase
{
    internal int ElementCount;
    internal double YoungsModulus;
    internal double PoissonRatio;
    internal double Thickness;
    /// <summary>
    /// Added into Stiffness on every assembly; the constructor zeroes it, so it contributes nothing
    /// unless filled in before Solve.
    /// </summary>
    internal double[,] BaseStiffness;
    /// <summary>
    /// Holds a per-node, per-axis load vector rebuilt by AssembleStiffness; EvaluateObjective
    /// subtracts its dot product with the displacements from the energy. It is allocated by
    /// PrecomputeGeometry, which therefore has to run before AssembleStiffness.
    /// </summary>
    internal double[,] Stiffness;
    internal List<ShellElement> Elements;

    /// <summary>
    /// Passes an empty constraint list to the base constructor. The area argument is copied into
    /// every element's Area, where AssembleStiffness uses it as a load per unit of triangle area
    /// along the surface normal.
    /// </summary>
    internal ShellMeshSolver(ModelContext context, double youngsModulus, double poissonRatio, double thickness, double area, StructureArray<StructNode> nodes, List<ShellElement> elements, SolverSettings settings, SolverBase.SolverOptions options)
        : base(context, nodes, new List<SolverBase.SolverConstraint>(), settings, options)
    {
        YoungsModulus = youngsModulus;
        PoissonRatio = poissonRatio;
        Thickness = thickness;
        ElementCount = elements.Count;
        Elements = elements;
        BaseStiffness = new double[NodeCount + 1, 4];
        for (int node = 1; node <= NodeCount; node++)
        {
            for (int axis = 1; axis <= 3; axis++)
                BaseStiffness[node, axis] = 0.0;
        }
        for (int i = 0; i < ElementCount; i++)
            Elements[i].Area = area;
    }

    /// <summary>
    /// Computes one triangle's membrane response from the current displacements: a strain per edge,
    /// the stresses through ShapeMatrix, the element energy, and the energy gradient with respect
    /// to the nine corner displacements. The gradient uses slots 1 to 3 for corner 1's axes, 4 to 6
    /// for corner 2 and 7 to 9 for corner 3, the order EvaluateObjective walks when scattering it.
    /// PrecomputeGeometry must have run so the numbering and cached edge data exist.
    /// </summary>
    internal void ComputeElementGradient(ShellElement element, out double stress23, out double stress31, out double stress12, out double energy, double[] variables, out double[] gradient)
    {
        double[] delta = new double[4];
        double[] strainGradient23 = new double[10];
        double[] strainGradient31 = new double[10];
        double[] strainGradient12 = new double[10];
        double[,] displacement = new double[4, 4];
        gradient = new double[10];

        // Numbers above FreeDofCount are fixed and read from FixedValues; the rest come from the
        // optimiser's variables.
        for (int corner = 1; corner <= 3; corner++)
        {
            int node = element.NodeIndices[corner];
            for (int axis = 1; axis <= 3; axis++)
            {
                int dof = DofNumbers[node, axis];
                if (dof > FreeDofCount)
                    displacement[corner, axis] = FixedValues[node, axis];
                else
                    displacement[corner, axis] = variables[dof];
            }
        }

        // Edge strain is ((L'/L)^2 - 1)/2 with L' the deformed length, since unit edge plus
        // displacement difference over L equals the deformed edge divided by L. A 10% stretch
        // gives (1.21 - 1)/2 = 0.105; no displacement gives 0.
        for (int axis = 1; axis <= 3; axis++)
            delta[axis] = (displacement[3, axis] - displacement[2, axis]) / element.Edge23Length;
        double sum = 0.0;
        for (int axis = 1; axis <= 3; axis++)
            sum += Math.Pow(element.UnitEdge23[axis] + delta[axis], 2.0);
        double strain23 = (sum - 1.0) / 2.0;
        strainGradient23[1] = 0.0;
        strainGradient23[2] = 0.0;
        strainGradient23[3] = 0.0;
        // The strain's derivative with respect to corner 3's displacement is (unit edge +
        // delta)/L; corner 2 gets the negative, and corner 1, not on this edge, gets zero.
        strainGradient23[7] = (element.UnitEdge23[1] + delta[1]) / element.Edge23Length;
        strainGradient23[8] = (element.UnitEdge23[2] + delta[2]) / element.Edge23Length;
        strainGradient23[9] = (element.UnitEdge23[3] + delta[3]) / element.Edge23Length;
        strainGradient23[4] = -strainGradient23[7];
        strainGradient23[5] = -strainGradient23[8];
        strainGradient23[6] = -strainGradient23[9];

        // Same construction for edge 3 to 1: corner 1 takes the positive derivative, corner 3 the
        // negative, corner 2 zero.
        for (int axis = 1; axis <= 3; axis++)
            delta[axis] = (displacement[1, axis] - displacement[3, axis]) / element.Edge31Length;
        sum = 0.0;
        for (int axis = 1; axis <= 3; axis++)
            sum += Math.Pow(element.UnitEdge31[axis] + delta[axis], 2.0);
        double strain31 = (sum - 1.0) / 2.0;
        strainGradient31[4] = 0.0;
        strainGradient31[5] = 0.0;
        strainGradient31[6] = 0.0;
        strainGradient31[1] = (element.UnitEdge31[1] + delta[1]) / element.Edge31Length;
        strainGradient31[2] = (element.UnitEdge31[2] + delta[2]) / element.Edge31Length;
        strainGradient31[3] = (element.UnitEdge31[3] + delta[3]) / element.Edge31Length;
        strainGradient31[7] = -strainGradient31[1];
        strainGradient31[8] = -strainGradient31[2];
        strainGradient31[9] = -strainGradient31[3];

        // Edge 1 to 2: corner 2 positive, corner 1 negative, corner 3 zero.
        for (int axis = 1; axis <= 3; axis++)
            delta[axis] = (displacement[2, axis] - displacement[1, axis]) / element.Edge12Length;
        sum = 0.0;
        for (int axis = 1; axis <= 3; axis++)
            sum += Math.Pow(element.UnitEdge12[axis] + delta[axis], 2.0);
        double strain12 = (sum - 1.0) / 2.0;
        strainGradient12[7] = 0.0;
        strainGradient12[8] = 0.0;
        strainGradient12[9] = 0.0;
        strainGradient12[4] = (element.UnitEdge12[1] + delta[1]) / element.Edge12Length;
        strainGradient12[5] = (element.UnitEdge12[2] + delta[2]) / element.Edge12Length;
        strainGradient12[6] = (element.UnitEdge12[3] + delta[3]) / element.Edge12Length;
        strainGradient12[1] = -strainGradient12[4];
        strainGradient12[2] = -strainGradient12[5];
        strainGradient12[3] = -strainGradient12[6];

        stress23 = element.ShapeMatrix[1, 1] * strain23 + element.ShapeMatrix[1, 2] * strain31 + element.ShapeMatrix[1, 3] * strain12;
        stress31 = element.ShapeMatrix[2, 1] * strain23 + element.ShapeMatrix[2, 2] * strain31 + element.ShapeMatrix[2, 3] * strain12;
        stress12 = element.ShapeMatrix[3, 1] * strain23 + element.ShapeMatrix[3, 2] * strain31 + element.ShapeMatrix[3, 3] * strain12;

        // Volume holds the triangle's area, so each force is a stress integrated over the
        // triangle; the gradient is forces times strain derivatives, and the energy is half of
        // forces times strains, i.e. Volume times strain·ShapeMatrix·strain over 2.
        double force23 = stress23 * element.Volume;
        double force31 = stress31 * element.Volume;
        double force12 = stress12 * element.Volume;
        for (int i = 1; i <= 9; i++)
            gradient[i] = force23 * strainGradient23[i] + force31 * strainGradient31[i] + force12 * strainGradient12[i];
        energy = (force23 * strain23 + force31 * strain31 + force12 * strain12) / 2.0;
    }

    /// <summary>
    /// Total potential: minus the work of the load vector in Stiffness on the free displacements,
    /// plus every triangle's strain energy. Free degrees of freedom are those numbered at most
    /// dofCount; fixed ones are skipped in both sums. The first loop assigns rather than adds, and
    /// each free number belongs to exactly one node and axis, so earlier contents of gradient do
    /// not matter.
    /// </summary>
    internal override void EvaluateObjective(int dofCount, out double energy, double[] variables, double[] gradient)
    {
        energy = 0.0;
        for (int node = 1; node <= NodeCount; node++)
        {
            for (int axis = 1; axis <= 3; axis++)
            {
                int dof = DofNumbers[node, axis];
                if (dof <= dofCount)
                {
                    energy = energy - Stiffness[node, axis] * variables[dof];
                    gradient[dof] = -Stiffness[node, axis];
                }
            }
        }
        for (int i = 0; i < ElementCount; i++)
        {
            double stress23, stress31, stress12, elementEnergy;
            double[] elementGradient;
            ComputeElementGradient(Elements[i], out stress23, out stress31, out stress12, out elementEnergy, variables, out elementGradient);
            energy = energy + elementEnergy;
            // index runs 1 to 9 in corner-major, axis-minor order, matching the layout
            // ComputeElementGradient writes.
            int index = 0;
            for (int corner = 1; corner <= 3; corner++)
            {
                int node = Elements[i].NodeIndices[corner];
                for (int axis = 1; axis <= 3; axis++)
                {
                    index++;
                    int dof = DofNumbers[node, axis];
                    if (dof <= dofCount)
                        gradient[dof] += elementGradient[index];
                }
            }
        }
    }

    /// <summary>
    /// Expects DofNumbers to hold 0 for a free and 1 for a fixed degree of freedom and replaces
    /// those flags with numbers, then caches each triangle's edges, angles, material matrix and
    /// area, and allocates zeroed Variables, Gradient and Stiffness.
    /// </summary>
    internal void PrecomputeGeometry()
    {
        double[] edge = new double[4];
        FreeDofCount = 3 * NodeCount;
        for (int node = 1; node <= NodeCount; node++)
        {
            for (int axis = 1; axis <= 3; axis++)
            {
                if (DofNumbers[node, axis] == 1)
                    FreeDofCount--;
            }
        }
        Settings.WorkspaceSize = FreeDofCount * 10;

        // Free entries get 1..FreeDofCount and fixed ones FreeDofCount+1 upward, both in
        // node-then-axis order. Example: two nodes with only node 1's third axis fixed gives
        // FreeDofCount 5, node 1 numbered 1, 2, 6 and node 2 numbered 3, 4, 5. The flags are
        // overwritten, so a second call would read these numbers as flags.
        int freeIndex = 0;
        int fixedIndex = FreeDofCount;
        for (int node = 1; node <= NodeCount; node++)
        {
            for (int axis = 1; axis <= 3; axis++)
            {
                if (DofNumbers[node, axis] == 0)
                    DofNumbers[node, axis] = freeIndex = freeIndex + 1;
                else
                    DofNumbers[node, axis] = fixedIndex = fixedIndex + 1;
            }
        }

        // Plane-stress factor E/(1 - ν²), halved.
        double modulus = YoungsModulus / (1.0 - Math.Pow(PoissonRatio, 2.0)) / 2.0;
        for (int i = 0; i < ElementCount; i++)
        {
            ShellElement element = Elements[i];
            int node1 = element.NodeIndices[1];
            int node2 = element.NodeIndices[2];
            int node3 = element.NodeIndices[3];

            // Edges run 2→3, 3→1 and 1→2; each is stored as a unit vector plus its length, and a
            // zero-length edge divides by zero here.
            edge[1] = NodeX[node3] - NodeX[node2];
            edge[2] = NodeY[node3] - NodeY[node2];
            edge[3] = NodeZ[node3] - NodeZ[node2];
            double length = Math.Sqrt(edge[1] * edge[1] + edge[2] * edge[2] + edge[3] * edge[3]);
            for (int axis = 1; axis <= 3; axis++)
                element.UnitEdge23[axis] = edge[axis] / length;
            element.Edge23Length = length;

            edge[1] = NodeX[node1] - NodeX[node3];
            edge[2] = NodeY[node1] - NodeY[node3];
            edge[3] = NodeZ[node1] - NodeZ[node3];
            length = Math.Sqrt(edge[1] * edge[1] + edge[2] * edge[2] + edge[3] * edge[3]);
            for (int axis = 1; axis <= 3; axis++)
                element.UnitEdge31[axis] = edge[axis] / length;
            element.Edge31Length = length;

            edge[1] = NodeX[node2] - NodeX[node1];
            edge[2] = NodeY[node2] - NodeY[node1];
            edge[3] = NodeZ[node2] - NodeZ[node1];
            length = Math.Sqrt(edge[1] * edge[1] + edge[2] * edge[2] + edge[3] * edge[3]);
            for (int axis = 1; axis <= 3; axis++)
                element.UnitEdge12[axis] = edge[axis] / length;
            element.Edge12Length = length;

            // cos1 and cos2 are the cosines of the interior angles at corners 1 and 2; the minus
            // sign turns the head-to-tail edges into edges leaving the corner. Rounding can push
            // them just above 1, which the clamp stops before the square roots.
            double cos1 = 0.0;
            for (int axis = 1; axis <= 3; axis++)
                cos1 -= element.UnitEdge31[axis] * element.UnitEdge12[axis];
            if (cos1 > 1.0)
                cos1 = 1.0;
            double cos2 = 0.0;
            for (int axis = 1; axis <= 3; axis++)
                cos2 -= element.UnitEdge12[axis] * element.UnitEdge23[axis];
            if (cos2 > 1.0)
                cos2 = 1.0;
            double sin1 = Math.Sqrt(1.0 - cos1 * cos1);
            double sin2 = Math.Sqrt(1.0 - cos2 * cos2);
            // The angle at corner 3 is π minus the other two, so the sum formulas give cos3 =
            // -cos(θ1+θ2) and sin3 = sin(θ1+θ2).
            double cos3 = sin1 * sin2 - cos1 * cos2;
            double sin3 = sin1 * cos2 + sin2 * cos1;

            // Entries divide by squares and products of the sines, so a triangle with a zero angle
            // makes them infinite or NaN. Only the upper triangle is computed; the lower three
            // entries copy it.
            element.ShapeMatrix[1, 1] = modulus * (cos1 * cos1 + 1.0 - PoissonRatio * sin1 * sin1) / (sin2 * sin2) / (sin3 * sin3);
            element.ShapeMatrix[1, 2] = modulus * (cos1 * cos2 - cos3 + PoissonRatio * sin1 * sin2) / sin1 / sin2 / (sin3 * sin3);
            element.ShapeMatrix[1, 3] = modulus * (cos1 * cos3 - cos2 + PoissonRatio * sin1 * sin3) / sin1 / (sin2 * sin2) / sin3;
            element.ShapeMatrix[2, 2] = modulus * (cos2 * cos2 + 1.0 - PoissonRatio * sin2 * sin2) / (sin1 * sin1) / (sin3 * sin3);
            element.ShapeMatrix[2, 3] = modulus * (cos2 * cos3 - cos1 + PoissonRatio * sin2 * sin3) / (sin1 * sin1) / sin2 / sin3;
            element.ShapeMatrix[3, 3] = modulus * (cos3 * cos3 + 1.0 - PoissonRatio * sin3 * sin3) / (sin1 * sin1) / (sin2 * sin2);
            element.ShapeMatrix[2, 1] = element.ShapeMatrix[1, 2];
            element.ShapeMatrix[3, 1] = element.ShapeMatrix[1, 3];
            element.ShapeMatrix[3, 2] = element.ShapeMatrix[2, 3];
            // The two edges meeting at corner 3 times the sine of the angle between them, halved:
            // the triangle's area.
            element.Volume = element.Edge23Length * element.Edge31Length * sin3 / 2.0;
        }

        Variables = new double[FreeDofCount + 1];
        for (int dof = 1; dof <= FreeDofCount; dof++)
            Variables[dof] = 0.0;
        Gradient = new double[FreeDofCount + 1];
        for (int dof = 1; dof <= FreeDofCount; dof++)
            Gradient[dof] = 0.0;
        Stiffness = new double[NodeCount + 1, 4];
        for (int node = 1; node <= NodeCount; node++)
        {
            for (int axis = 1; axis <= 3; axis++)
                Stiffness[node, axis] = 0.0;
        }
    }

    /// <summary>
    /// Rebuilds the load vector in Stiffness from scratch: BaseStiffness, then a weight-like load,
    /// then a load normal to each triangle. Solve calls it again after each Minimize, and the
    /// normal load is recomputed from whatever positions GetNodePosition returns at that moment.
    /// </summary>
    internal void AssembleStiffness()
    {
        double[] position1, position2, position3;
        double[] edgeA = new double[4];
        double[] edgeB = new double[4];
        double[] normal = new double[4];

        for (int node = 1; node <= NodeCount; node++)
        {
            for (int axis = 1; axis <= 3; axis++)
                Stiffness[node, axis] = 0.0;
        }
        for (int node = 1; node <= NodeCount; node++)
        {
            for (int axis = 1; axis <= 3; axis++)
                Stiffness[node, axis] = Stiffness[node, axis] + BaseStiffness[node, axis];
        }
        for (int i = 0; i < ElementCount; i++)
        {
            // Each triangle's area times Thickness is split in thirds and subtracted on the third
            // axis of its corners: area 0.6 and Thickness 2 put -0.4 on each corner.
            double weight = Elements[i].Volume * Thickness / 3.0;
            for (int corner = 1; corner <= 3; corner++)
            {
                int node = Elements[i].NodeIndices[corner];
                Stiffness[node, 3] = Stiffness[node, 3] - weight;
            }
        }
        for (int i = 0; i < ElementCount; i++)
        {
            GetNodePosition(Elements[i].NodeIndices[1], out position1);
            GetNodePosition(Elements[i].NodeIndices[2], out position2);
            GetNodePosition(Elements[i].NodeIndices[3], out position3);
            for (int axis = 1; axis <= 3; axis++)
            {
                edgeA[axis] = position3[axis] - position2[axis];
                edgeB[axis] = position1[axis] - position3[axis];
            }
            // (p3-p2)×(p1-p3) equals (p2-p1)×(p3-p1): its length is twice the triangle area and it
            // points by the right-hand rule over corners 1, 2, 3. Scaled by Area/6 and added to
            // all three corners, the triangle's total load is Area times its area.
            normal[1] = edgeA[2] * edgeB[3] - edgeA[3] * edgeB[2];
            normal[2] = edgeA[3] * edgeB[1] - edgeA[1] * edgeB[3];
            normal[3] = edgeA[1] * edgeB[2] - edgeA[2] * edgeB[1];
            double factor = Elements[i].Area / 6.0;
            for (int axis = 1; axis <= 3; axis++)
                normal[axis] = factor * normal[axis];
            for (int corner = 1; corner <= 3; corner++)
            {
                int node = Elements[i].NodeIndices[corner];
                for (int axis = 1; axis <= 3; axis++)
                    Stiffness[node, axis] = Stiffness[node, axis] + normal[axis];
            }
        }
    }

    internal void InitializeWorkspace()
    {
    }

    /// <summary>
    /// Returns CollectNodes' result. converged is set true when a displacement check below passes;
    /// if the loop ends otherwise, it keeps the value from the last Minimize call, or false if
    /// Minimize never ran.
    /// </summary>
    internal List<StructNode> Solve(out bool converged)
    {
        converged = false;
        PrecomputeGeometry();
        AssembleStiffness();
        EvaluateObjective(FreeDofCount, out Energy, Variables, Gradient);
        // A non-positive ForceTolerance makes the target relative to the starting gradient:
        // GradientFactor 0.001 and an initial norm of 500 give 0.5.
        if (Settings.ForceTolerance <= 0.0)
            GradientTolerance = Settings.GradientFactor * VectorMath.Norm(FreeDofCount, Gradient);
        else
            GradientTolerance = Settings.GradientFactor * Settings.ForceTolerance;
        IterationCount = 0;
        // Measured once and not updated in the loop, so it only decides whether the loop is
        // entered; afterwards iterations end on MaxIterations or a displacement check.
        double initialNorm = VectorMath.Norm(FreeDofCount, Gradient);
        double[] previous = new double[Variables.Length];
        while (IterationCount < Settings.MaxIterations && initialNorm > GradientTolerance)
        {
            IterationCount++;
            Minimize(Settings.HistorySize, FreeDofCount, Settings.WorkspaceSize, Settings.MaxEvaluations, out EvaluationCount, GradientTolerance, Settings.LineSearchTolerance, out Energy, Variables, Gradient, out converged);
            // dof ends above FreeDofCount only when a displacement check passes; otherwise it
            // stays 1 or is set to 0 and the loop goes on.
            int dof = 1;
            // From the eleventh iteration, on even ones, the largest change of any free variable
            // since the last snapshot is compared with DisplacementTolerance.
            if (IterationCount > 10 && IterationCount % 2 == 0)
            {
                double maxChange = Math.Abs(Variables[1] - previous[1]);
                for (dof = 2; dof <= FreeDofCount; dof++)
                {
                    double change = Math.Abs(Variables[dof] - previous[dof]);
                    if (change > maxChange)
                        maxChange = change;
                }
                dof = Settings.DisplacementTolerance > maxChange ? FreeDofCount + 1 : 0;
            }
            else if (IterationCount == 1)
            {
                // The snapshot is still all zeros here, so the loop breaks at the first variable
                // that moved more than DisplacementTolerance from the start; if none did it runs
                // out at FreeDofCount+1 and the solve counts as converged.
                for (dof = 1; dof <= FreeDofCount; dof++)
                {
                    if (Math.Abs(Variables[dof] - previous[dof]) > Settings.DisplacementTolerance)
                        break;
                }
            }
            if (dof > FreeDofCount)
            {
                converged = true;
                return CollectNodes();
            }
            // A separate copy, so later writes into Variables leave the snapshot unchanged.
            previous = new List<double>(Variables).ToArray();
            AssembleStiffness();
            EvaluateObjective(FreeDofCount, out Energy, Variables, Gradient);
        }
        InitializeWorkspace();
        return CollectNodes();
    }

    /// <summary>
    /// Per-triangle data: corner node numbers in NodeIndices[1..3] plus the edge, angle, material
    /// and area values PrecomputeGeometry caches for ComputeElementGradient. The constructor keeps
    /// the given index array itself, not a copy, and sizes the vectors and matrix for 1-based
    /// indices.
    /// </summary>
    internal class ShellElement
    {
        internal double Area;
        internal double Volume;
        internal double Edge23Length;
        internal double Edge31Length;
        internal double Edge12Length;
        internal int[] NodeIndices;
        internal double[] UnitEdge23;
        internal double[] UnitEdge31;
        internal double[] UnitEdge12;
        internal double[,] ShapeMatrix;

        internal ShellElement(int[] nodeIndices)
        {
            NodeIndices = nodeIndices;
            UnitEdge23 = new double[4];
            UnitEdge31 = new double[4];
            UnitEdge12 = new double[4];
            ShapeMatrix = new double[4, 4];
        }
    }
}
