/*
 * Solves a triangulated membrane under nodal loads, a body force and pressure by repeated energy
 * minimisation. PrepareGeometry renumbers DofNumbers and stores each triangle's reference edge
 * directions, lengths, area and 3×3 stiffness. It also allocates Variables, Gradient and
 * LoadMatrix, so it must run before AssembleLoadMatrix fills the nodal loads.
 * ComputeEnergyAndGradient adds the strain energy from ComputeStrainDisplacement to minus the
 * loads times the displacements. SolveIteratively runs these steps in that order and repeats
 * Minimize and load assembly, comparing displacements between passes.
 */
using System;
using System.Collections.Generic;
using ZenviNia.Structure;

class ShellSolver : ElementSet
{
    /// <summary>
    /// Per-triangle data in 1-based slots, with edge k opposite corner k; PrepareGeometry fills
    /// every field except NodeIndices and Pressure.
    /// </summary>
    internal class TriangleElement
    {
        internal double Pressure, Area, EdgeLength1, EdgeLength2, EdgeLength3;
        internal int[] NodeIndices; internal double[] EdgeDirection1, EdgeDirection2, EdgeDirection3; internal double[,] Stiffness;
        internal TriangleElement(int[] nodeIndices) { NodeIndices = nodeIndices; EdgeDirection1 = new double[4]; EdgeDirection2 = new double[4]; EdgeDirection3 = new double[4]; Stiffness = new double[4, 4]; }
    }
    /// <summary>
    /// Copied from elements.Count in the constructor; every loop over Elements uses this value.
    /// </summary>
    internal int ElementCount;
    internal double YoungsModulus, PoissonRatio, BodyForce;
    /// <summary>
    /// Per-node load added into LoadMatrix on every assembly; the constructor starts it at zero.
    /// </summary>
    internal double[,] BaseMatrix;
    /// <summary>
    /// Allocated in PrepareGeometry and rebuilt by AssembleLoadMatrix; ComputeEnergyAndGradient
    /// reads it as the current nodal load.
    /// </summary>
    internal double[,] LoadMatrix;
    internal List<TriangleElement> Elements;

    internal ShellSolver(MaterialSet materials, double youngsModulus, double poissonRatio, double bodyForce, double pressure, StructureArray<StructNode> nodes, List<TriangleElement> elements, LoadSet loads, ElementSet.SectionParams section)
     : base(materials, nodes, new List<ElementSet.Constraint>(), loads, section)
    {
        // Every triangle receives the same pressure, set in the loop below.
        YoungsModulus = youngsModulus; PoissonRatio = poissonRatio; BodyForce = bodyForce; ElementCount = elements.Count; Elements = elements;
        BaseMatrix = new double[NodeCount + 1, 4];
        for (int node = 1; node <= NodeCount; node++)
            for (int axis = 1; axis <= 3; axis++)
                BaseMatrix[node, axis] = 0;
        for (int k = 0; k < ElementCount; k++)
            Elements[k].Pressure = pressure;
    }
    /// <summary>
    /// For each edge it computes the Green strain (stretch²−1)/2, where stretch is the current
    /// length over the reference length. Stresses are Stiffness times the three strains, and forces
    /// are stresses times the reference Area. energy is half of force dot strain. gradient[1..9]
    /// sums each force times its strain's derivative, corner by corner in x, y, z.
    /// </summary>
    internal void ComputeStrainDisplacement(TriangleElement element, out double stress1, out double stress2, out double stress3, out double energy, double[] displacements, out double[] gradient)
    {
        int node, dof; double lengthSq, strain1, strain2, strain3, force1, force2, force3; double[] delta = new double[4]; double[] derivative1 = new double[10]; double[] derivative2 = new double[10]; double[] derivative3 = new double[10]; double[,] positions = new double[4, 4];
        gradient = new double[10];
        for (int corner = 1; corner <= 3; corner++)
        {
            node = element.NodeIndices[corner];
            for (int axis = 1; axis <= 3; axis++)
            {
                dof = DofNumbers[node, axis];
                // Degrees of freedom numbered above FreeDofCount are fixed, so their value comes from FixedValues
                // instead of the solution vector.
                if (dof > FreeDofCount)
                    positions[corner, axis] = FixedValues[node, axis];
                else
                    positions[corner, axis] = displacements[dof];
            }
        }
        // delta is the displacement difference along edge 1 over its reference length, so
        // EdgeDirection1 + delta is the current edge over the reference length; an edge of length
        // 2 stretched to 2.2 gives lengthSq 1.21 and strain1 0.105.
        for (int k = 1; k <= 3; k++) delta[k] = (positions[3, k] - positions[2, k]) / element.EdgeLength1;
        lengthSq = 0;
        for (int k = 1; k <= 3; k++) lengthSq += Math.Pow(element.EdgeDirection1[k] + delta[k], 2);
        // Edge 1 joins corners 2 and 3, so corner 1's slots stay 0, slots 7..9 get the current
        // edge over the squared reference length and slots 4..6 its negative; edges 2 and 3 repeat
        // this with their own corners.
        strain1 = (lengthSq - 1) / 2; derivative1[1] = 0; derivative1[2] = 0; derivative1[3] = 0; derivative1[7] = (element.EdgeDirection1[1] + delta[1]) / element.EdgeLength1; derivative1[8] = (element.EdgeDirection1[2] + delta[2]) / element.EdgeLength1; derivative1[9] = (element.EdgeDirection1[3] + delta[3]) / element.EdgeLength1; derivative1[4] = -derivative1[7]; derivative1[5] = -derivative1[8]; derivative1[6] = -derivative1[9];
        for (int k = 1; k <= 3; k++) delta[k] = (positions[1, k] - positions[3, k]) / element.EdgeLength2;
        lengthSq = 0;
        for (int k = 1; k <= 3; k++) lengthSq += Math.Pow(element.EdgeDirection2[k] + delta[k], 2);
        strain2 = (lengthSq - 1) / 2; derivative2[4] = 0; derivative2[5] = 0; derivative2[6] = 0; derivative2[1] = (element.EdgeDirection2[1] + delta[1]) / element.EdgeLength2; derivative2[2] = (element.EdgeDirection2[2] + delta[2]) / element.EdgeLength2; derivative2[3] = (element.EdgeDirection2[3] + delta[3]) / element.EdgeLength2; derivative2[7] = -derivative2[1]; derivative2[8] = -derivative2[2]; derivative2[9] = -derivative2[3];
        for (int k = 1; k <= 3; k++) delta[k] = (positions[2, k] - positions[1, k]) / element.EdgeLength3;
        lengthSq = 0;
        for (int k = 1; k <= 3; k++) lengthSq += Math.Pow(element.EdgeDirection3[k] + delta[k], 2);
        strain3 = (lengthSq - 1) / 2; derivative3[7] = 0; derivative3[8] = 0; derivative3[9] = 0; derivative3[4] = (element.EdgeDirection3[1] + delta[1]) / element.EdgeLength3; derivative3[5] = (element.EdgeDirection3[2] + delta[2]) / element.EdgeLength3; derivative3[6] = (element.EdgeDirection3[3] + delta[3]) / element.EdgeLength3; derivative3[1] = -derivative3[4]; derivative3[2] = -derivative3[5]; derivative3[3] = -derivative3[6];
        // Stiffness is symmetric after PrepareGeometry, so the energy below equals half of Area
        // times the strain vector against Stiffness.
        stress1 = element.Stiffness[1, 1] * strain1 + element.Stiffness[1, 2] * strain2 + element.Stiffness[1, 3] * strain3; stress2 = element.Stiffness[2, 1] * strain1 + element.Stiffness[2, 2] * strain2 + element.Stiffness[2, 3] * strain3; stress3 = element.Stiffness[3, 1] * strain1 + element.Stiffness[3, 2] * strain2 + element.Stiffness[3, 3] * strain3; force1 = stress1 * element.Area; force2 = stress2 * element.Area; force3 = stress3 * element.Area;
        for (int k = 1; k <= 9; k++) gradient[k] = force1 * derivative1[k] + force2 * derivative2[k] + force3 * derivative3[k];
        energy = (force1 * strain1 + force2 * strain2 + force3 * strain3) / 2;
    }

    /// <summary>
    /// Total energy is the element strain energy minus LoadMatrix dotted with the displacements, so
    /// LoadMatrix must be assembled first. The load pass assigns into gradient rather than adding,
    /// so each free index given out by PrepareGeometry is reset before the element gradients are
    /// added.
    /// </summary>
    internal override void ComputeEnergyAndGradient(int freeCount, out double energy, double[] displacements, double[] gradient)
    {
        energy = 0;
        for (int node = 1; node <= NodeCount; node++)
        {
            for (int axis = 1; axis <= 3; axis++)
            {
                int dof = DofNumbers[node, axis];
                if (dof <= freeCount)
                {
                    energy -= LoadMatrix[node, axis] * displacements[dof];
                    gradient[dof] = -LoadMatrix[node, axis];
                }
            }
        }
        for (int k = 0; k < ElementCount; k++)
        {
            double stress1, stress2, stress3, elementEnergy;
            double[] elementGradient;
            ComputeStrainDisplacement(Elements[k], out stress1, out stress2, out stress3, out elementEnergy, displacements, out elementGradient);
            energy += elementEnergy;
            // component follows elementGradient's corner-then-axis layout, so slot 4 is corner 2's
            // x.
            int component = 0;
            for (int corner = 1; corner <= 3; corner++)
            {
                int node = Elements[k].NodeIndices[corner];
                for (int axis = 1; axis <= 3; axis++)
                {
                    component++;
                    int dof = DofNumbers[node, axis];
                    if (dof <= freeCount)
                        gradient[dof] += elementGradient[component];
                }
            }
        }
    }
    /// <summary>
    /// Must run before any energy evaluation. It renumbers DofNumbers from flags to degree-of-freedom
    /// indices, which means calling it twice would misread those indices as flags.
    /// </summary>
    internal void PrepareGeometry()
    {
        int node1, node2, node3, freeIndex, fixedIndex; double factor, length, cosA, cosB, cosC, sinA, sinB, sinC; double[] edge = new double[4];
        // FreeDofCount counts the free degrees of freedom. Every entry flagged 1 takes one away from the
        // total of 3 per node.
        FreeDofCount = 3 * NodeCount;
        for (int node = 1; node <= NodeCount; node++)
            for (int axis = 1; axis <= 3; axis++)
                if (DofNumbers[node, axis] == 1)
                    FreeDofCount -= 1;
        // The workspace passed to Minimize is sized at ten entries per free degree of freedom.
        Settings.WorkspaceSize = FreeDofCount * 10;
        freeIndex = 0; fixedIndex = FreeDofCount;
        // Free entries are numbered 1..FreeDofCount and the rest FreeDofCount+1..3*NodeCount. Any nonzero flag counts as
        // fixed here, although only the value 1 was subtracted above.
        for (int node = 1; node <= NodeCount; node++)
            for (int axis = 1; axis <= 3; axis++)
                if (DofNumbers[node, axis] == 0)
                    DofNumbers[node, axis] = freeIndex = freeIndex + 1;
                else
                    DofNumbers[node, axis] = fixedIndex = fixedIndex + 1;
        // factor is E/(1−ν²)/2; E 200 with ν 0 gives 100, and ν of 1 divides by zero.
        factor = YoungsModulus / (1 - Math.Pow(PoissonRatio, 2)) / 2;
        for (int k = 0; k < ElementCount; k++)
        {
            node1 = Elements[k].NodeIndices[1]; node2 = Elements[k].NodeIndices[2]; node3 = Elements[k].NodeIndices[3];
            // Edge 1 runs from corner 2 to 3, edge 2 from 3 to 1 and edge 3 from 1 to 2; a
            // zero-length edge gives 0/0 and NaN directions.
            edge[1] = NodeX[node3] - NodeX[node2]; edge[2] = NodeY[node3] - NodeY[node2]; edge[3] = NodeZ[node3] - NodeZ[node2];
            length = Math.Sqrt(edge[1] * edge[1] + edge[2] * edge[2] + edge[3] * edge[3]);
            for (int axis = 1; axis <= 3; axis++) Elements[k].EdgeDirection1[axis] = edge[axis] / length;
            Elements[k].EdgeLength1 = length;
            edge[1] = NodeX[node1] - NodeX[node3]; edge[2] = NodeY[node1] - NodeY[node3]; edge[3] = NodeZ[node1] - NodeZ[node3];
            length = Math.Sqrt(edge[1] * edge[1] + edge[2] * edge[2] + edge[3] * edge[3]);
            for (int axis = 1; axis <= 3; axis++) Elements[k].EdgeDirection2[axis] = edge[axis] / length;
            Elements[k].EdgeLength2 = length;
            edge[1] = NodeX[node2] - NodeX[node1]; edge[2] = NodeY[node2] - NodeY[node1]; edge[3] = NodeZ[node2] - NodeZ[node1];
            length = Math.Sqrt(edge[1] * edge[1] + edge[2] * edge[2] + edge[3] * edge[3]);
            for (int axis = 1; axis <= 3; axis++) Elements[k].EdgeDirection3[axis] = edge[axis] / length;
            Elements[k].EdgeLength3 = length;
            cosA = 0;
            // cosA is the cosine of the angle at corner 1, between the directions to corners 3 and
            // 2, hence the minus sign on the dot product of edges 2 and 3; cosB is the angle at
            // corner 2 in the same way. Clamping at 1 stops rounding above 1 from making the
            // square roots below NaN.
            for (int axis = 1; axis <= 3; axis++) cosA -= Elements[k].EdgeDirection2[axis] * Elements[k].EdgeDirection3[axis];
            if (cosA > 1) cosA = 1;
            cosB = 0;
            for (int axis = 1; axis <= 3; axis++) cosB -= Elements[k].EdgeDirection3[axis] * Elements[k].EdgeDirection1[axis];
            if (cosB > 1) cosB = 1;
            // C comes from A+B+C=π, so cosC = −cos(A+B) and sinC = sin(A+B); for A=B=60°, cosC =
            // 0.75−0.25 = 0.5.
            sinA = Math.Sqrt(1 - cosA * cosA); sinB = Math.Sqrt(1 - cosB * cosB); cosC = sinA * sinB - cosA * cosB; sinC = sinA * cosB + sinB * cosA;
            // Only the upper triangle is computed here; the three assignments after it mirror it,
            // keeping Stiffness symmetric.
            Elements[k].Stiffness[1, 1] = factor * (cosA * cosA + 1 - PoissonRatio * sinA * sinA) / (sinB * sinB) / (sinC * sinC);
            Elements[k].Stiffness[1, 2] = factor * (cosA * cosB - cosC + PoissonRatio * sinA * sinB) / sinA / sinB / (sinC * sinC);
            Elements[k].Stiffness[1, 3] = factor * (cosA * cosC - cosB + PoissonRatio * sinA * sinC) / sinA / (sinB * sinB) / sinC;
            Elements[k].Stiffness[2, 2] = factor * (cosB * cosB + 1 - PoissonRatio * sinB * sinB) / (sinA * sinA) / (sinC * sinC);
            Elements[k].Stiffness[2, 3] = factor * (cosB * cosC - cosA + PoissonRatio * sinB * sinC) / (sinA * sinA) / sinB / sinC;
            Elements[k].Stiffness[3, 3] = factor * (cosC * cosC + 1 - PoissonRatio * sinC * sinC) / (sinA * sinA) / (sinB * sinB);
            Elements[k].Stiffness[2, 1] = Elements[k].Stiffness[1, 2];
            Elements[k].Stiffness[3, 1] = Elements[k].Stiffness[1, 3];
            Elements[k].Stiffness[3, 2] = Elements[k].Stiffness[2, 3];
            // Edges 1 and 2 meet at corner 3 with angle C, so this is the reference area; a 3-4-5
            // triangle with its right angle at corner 3 gives 6.
            Elements[k].Area = Elements[k].EdgeLength1 * Elements[k].EdgeLength2 * sinC / 2;
        }
        // Variables start at zero displacement; LoadMatrix is allocated here, which is why
        // AssembleLoadMatrix must follow this method.
        Variables = new double[FreeDofCount + 1];
        for (int k = 1; k <= FreeDofCount; k++) Variables[k] = 0;
        Gradient = new double[FreeDofCount + 1];
        for (int k = 1; k <= FreeDofCount; k++) Gradient[k] = 0;
        LoadMatrix = new double[NodeCount + 1, 4];
        for (int node = 1; node <= NodeCount; node++)
            for (int axis = 1; axis <= 3; axis++)
                LoadMatrix[node, axis] = 0;
    }
    /// <summary>
    /// Rebuilds LoadMatrix from zero on each call, first BaseMatrix, then body force, then
    /// pressure, so repeated calls do not accumulate.
    /// </summary>
    internal void AssembleLoadMatrix()
    {
        int node; double share; double[] position1, position2, position3; double[] edgeA = new double[4]; double[] edgeB = new double[4]; double[] normal = new double[4];
        for (node = 1; node <= NodeCount; node++)
            for (int axis = 1; axis <= 3; axis++)
                LoadMatrix[node, axis] = 0;
        for (node = 1; node <= NodeCount; node++)
            for (int axis = 1; axis <= 3; axis++)
                LoadMatrix[node, axis] = LoadMatrix[node, axis] + BaseMatrix[node, axis];
        for (int k = 0; k < ElementCount; k++)
        {
            // Each corner carries a third of the reference area times BodyForce, taken off z, so a
            // positive BodyForce pulls toward −z; area 1.5 with BodyForce 2 removes 1 per corner.
            share = Elements[k].Area * BodyForce / 3;
            int corner = 1;
            while (corner <= 3)
            {
                node = Elements[k].NodeIndices[corner];
                LoadMatrix[node, 3] = LoadMatrix[node, 3] - share;
                corner++;
            }
        }
        for (int k = 0; k < ElementCount; k++)
        {
            // Uses positions from GetNodePosition, so the pressure direction and magnitude follow the deformed
            // shape on every reassembly.
            node = Elements[k].NodeIndices[1]; GetNodePosition(node, out position1); node = Elements[k].NodeIndices[2]; GetNodePosition(node, out position2); node = Elements[k].NodeIndices[3]; GetNodePosition(node, out position3);
            for (int axis = 1; axis <= 3; axis++)
            {
                edgeA[axis] = position3[axis] - position2[axis];
                edgeB[axis] = position1[axis] - position3[axis];
            }
            normal[1] = edgeA[2] * edgeB[3] - edgeA[3] * edgeB[2];
            normal[2] = edgeA[3] * edgeB[1] - edgeA[1] * edgeB[3];
            normal[3] = edgeA[1] * edgeB[2] - edgeA[2] * edgeB[1];
            // The cross product is twice the current area long, so Pressure/6 gives each corner
            // Pressure times area over 3 along the normal. For area 0.5 and Pressure 6 the normal
            // has length 1 and each corner gets 1. The corner order sets which side the normal
            // points to.
            share = Elements[k].Pressure / 6;
            for (int axis = 1; axis <= 3; axis++) normal[axis] = share * normal[axis];
            for (int corner = 1; corner <= 3; corner++)
            {
                node = Elements[k].NodeIndices[corner];
                for (int axis = 1; axis <= 3; axis++)
                    LoadMatrix[node, axis] = LoadMatrix[node, axis] + normal[axis];
            }
        }
    }
    internal void ClearScratch()
    {
    }
    /// <summary>
    /// Alternates minimisation passes with load reassembly until the displacements stop changing,
    /// or until Settings.MaxIterations passes have run.
    /// </summary>
    internal List<StructNode> SolveIteratively(out bool converged)
    {
        // If the loop below runs no pass, the method returns with converged still false.
        converged = false;
        PrepareGeometry();
        AssembleLoadMatrix();
        ComputeEnergyAndGradient(FreeDofCount, out Energy, Variables, Gradient);
        // A nonpositive ForceTolerance makes the tolerance relative to the initial gradient norm. Otherwise
        // ForceTolerance is used as an absolute value.
        if (Settings.ForceTolerance <= 0)
            GradientTolerance = Settings.GradientFactor * VectorMath.Norm(FreeDofCount, Gradient);
        else
            GradientTolerance = Settings.GradientFactor * Settings.ForceTolerance;
        IterationCount = 0;
        // residual is measured only here, so it decides whether any pass runs; after that the loop
        // ends through the displacement test or after MaxIterations passes.
        double residual = VectorMath.Norm(FreeDofCount, Gradient);
        // previous starts as zeros like Variables, so pass 1 measures the change from zero
        // displacement.
        double[] previous = new double[Variables.Length];
        while (IterationCount < Settings.MaxIterations && residual > GradientTolerance)
        {
            IterationCount += 1;
            // converged is overwritten by each Minimize call, so when the loop ends by
            // MaxIterations it holds the last pass's result.
            Minimize(Settings.HistorySize, FreeDofCount, Settings.WorkspaceSize, Settings.MaxEvaluations, out EvaluationCount, GradientTolerance, Settings.LineSearchTolerance, out Energy, Variables, Gradient, out converged);
            int index = 1;
            // After pass 10, the largest change is checked only on even passes. A value of 0 marks
            // the set as not settled. The fallback value of 1 is never above FreeDofCount when at least one
            // degree of freedom is free.
            if (IterationCount > 10 && IterationCount % 2 == 0)
            {
                // If FreeDofCount is 4 and the largest change is 1e-7 against a
                // DisplacementTolerance of 1e-6, index leaves the loop as 5 and the solve returns
                // as converged.
                double maxChange = Math.Abs(Variables[1] - previous[1]);
                index = 2;
                while (index <= FreeDofCount)
                {
                    double change = Math.Abs(Variables[index] - previous[index]);
                    if (change > maxChange)
                        maxChange = change;
                    index += 1;
                }
                if (maxChange >= Settings.DisplacementTolerance)
                    index = 0;
            }
            else if (IterationCount == 1)
            {
                // On the first pass, index ends above FreeDofCount only when every change is within DisplacementTolerance.
                index = 1;
                while (index <= FreeDofCount)
                {
                    if (Math.Abs(Variables[index] - previous[index]) > Settings.DisplacementTolerance)
                        break;
                    index += 1;
                }
            }
            if (index > FreeDofCount)
            {
                converged = true;
                return CollectNodes();
            }
            // previous must be a separate array taken before reassembly, since the next test
            // compares the new Variables against it.
            previous = new List<double>(Variables).ToArray();
            // Loads are rebuilt on the new displacements and the gradient recomputed, so the next
            // Minimize starts from values that agree with them.
            AssembleLoadMatrix();
            ComputeEnergyAndGradient(FreeDofCount, out Energy, Variables, Gradient);
        }
        ClearScratch();
        return CollectNodes();
    }
}
