/*
 * Finds the static equilibrium of a structure made of beams, triangular faces and tetrahedra by
 * minimising an energy over the free nodal displacements. SolveDirectly first turns the fixed/free
 * flags in DofNumbers into indices. It then stores each element's reference edge vectors from
 * NodeX, NodeY and NodeZ, evaluates the starting energy and gradient, and runs Minimize on
 * Variables and Gradient. ComputeEnergyAndGradient calls the three per-element routines and
 * scatters their results onto the free degrees of freedom. Each routine reads corner displacements
 * from the solution vector or FixedValues, adds them to the stored reference vectors, and returns
 * an energy with a gradient laid out corner by corner in x, y and z.
 */
using System;
using System.Collections.Generic;
using ZenviNia.Structure;

class MixedElementSolver : ElementSet
{
    /// <summary>
    /// Two-node element: NodeIndices uses slots 1 and 2, and EdgeVector holds the reference edge
    /// from node 1 to node 2 in slots 1..3, filled by SolveDirectly; slot 0 of both arrays is not
    /// read.
    /// </summary>
    internal class BeamElement
    {
        internal int[] NodeIndices;
        internal double[] EdgeVector = new double[4];
        internal double Coefficient;
        internal BeamElement(int[] nodeIndices, double coefficient) { NodeIndices = nodeIndices; Coefficient = coefficient; }
    }
    /// <summary>
    /// Three-corner element with corners in NodeIndices[1..3]. Edge1Vector is the reference edge
    /// from corner 2 to corner 3, Edge2Vector the one from corner 3 to corner 1, and Normal their
    /// cross product; SolveDirectly sets all three once.
    /// </summary>
    internal class FaceElement
    {
        internal int[] NodeIndices;
        internal double[] Edge1Vector = new double[4];
        internal double[] Edge2Vector = new double[4];
        internal double[] Normal = new double[4];
        internal double Coefficient;
        internal FaceElement(int[] nodeIndices, double coefficient) { NodeIndices = nodeIndices; Coefficient = coefficient; }
    }
    /// <summary>
    /// Four-corner element with corner 4 as the base point: Vector1, Vector2 and Vector3 are the
    /// reference vectors from it to corners 1, 2 and 3. The constructor leaves NodeIndices null, so
    /// it must be assigned with corners in slots 1..4 before SolveDirectly runs.
    /// </summary>
    internal class TetrahedronElement
    {
        internal int[] NodeIndices;
        internal double[] Vector1 = new double[4];
        internal double[] Vector2 = new double[4];
        internal double[] Vector3 = new double[4];
        public TetrahedronElement() { }
    }
    /// <summary>
    /// Any of the three lists may be null; every loop over them checks for null and skips that kind
    /// of element.
    /// </summary>
    internal List<BeamElement> Beams;
    internal List<FaceElement> Faces;
    internal List<TetrahedronElement> Tetrahedra;

    internal MixedElementSolver(MaterialSet materials, StructureArray<StructNode> nodes, List<BeamElement> beams, List<FaceElement> faces, List<TetrahedronElement> tetrahedra, List<ElementSet.Constraint> constraints, LoadSet loads, ElementSet.SectionParams section)
     : base(materials, nodes, constraints, loads, section) { Beams = beams; Faces = faces; Tetrahedra = tetrahedra; }
    /// <summary>
    /// Energy is Coefficient times the current beam length, and forces holds its gradient in slots
    /// 1..6: minus Coefficient times the unit edge for end 1, plus for end 2. For example,
    /// Coefficient 2, reference edge (3, 4, 0) and no displacement give length 5, energy 10, scaled
    /// edge (1.2, 1.6, 0) and forces (-1.2, -1.6, 0, 1.2, 1.6, 0). If the two ends meet, the length
    /// is 0 and the scaling below becomes Infinity times 0, giving NaN.
    /// </summary>
    internal void ComputeBeamForces(BeamElement beam, out double energy, double[] displacements, out double[] forces)
    {
        double[] edgeBuffer = new double[4]; double[,] positions = new double[3, 4]; double[] forceBuffer = new double[7];
        forces = forceBuffer;
        for (int end = 1; end <= 2; end++)
        {
            int node = beam.NodeIndices[end];
            for (int axis = 1; axis <= 3; axis++)
            {
                // Numbers above FreeDofCount mark fixed degrees of freedom, whose value comes from
                // FixedValues; free ones index displacements directly, so displacements needs at
                // least FreeDofCount+1 entries.
                int dof = DofNumbers[node, axis];
                if (dof > FreeDofCount)
                    positions[end, axis] = FixedValues[node, axis];
                else
                    positions[end, axis] = displacements[dof];
            }
        }
        double[] edge = edgeBuffer;
        // The displacement difference between the ends, added to the stored reference edge, gives
        // the current edge.
        for (int axis = 1; axis <= 3; axis++)
            edge[axis] = beam.EdgeVector[axis] + positions[2, axis] - positions[1, axis];
        double length = Math.Sqrt(edge[1] * edge[1] + edge[2] * edge[2] + edge[3] * edge[3]);
        energy = beam.Coefficient * length;
        // length is reused as Coefficient over the length, the scale that turns edge into
        // Coefficient times its unit vector.
        length = beam.Coefficient / length;
        for (int axis = 1; axis <= 3; axis++)
            edge[axis] = length * edge[axis];
        forces[1] = -edge[1]; forces[2] = -edge[2]; forces[3] = -edge[3]; forces[4] = edge[1]; forces[5] = edge[2]; forces[6] = edge[3];
    }
    /// <summary>
    /// Energy is Coefficient times the length of the cross product of the two current edges, which
    /// is Coefficient times twice the triangle area. The gradient for corner 1 is the scaled unit
    /// normal crossed with edge1, for corner 2 the scaled unit normal crossed with edge2. Corner 3
    /// gets minus their sum, since moving all corners together leaves the energy unchanged.
    /// </summary>
    internal void ComputeFaceForces(FaceElement face, out double energy, double[] displacements, out double[] forces)
    {
        double[] edge1Buffer = new double[4]; double[] edge2Buffer = new double[4]; double[] normalBuffer = new double[4]; double[,] positions = new double[4, 4]; forces = new double[10];
        for (int corner = 1; corner <= 3; corner++)
        {
            int node = face.NodeIndices[corner];
            for (int axis = 1; axis <= 3; axis++)
            {
                int dof = DofNumbers[node, axis];
                if (dof > FreeDofCount)
                    positions[corner, axis] = FixedValues[node, axis];
                else
                    positions[corner, axis] = displacements[dof];
            }
        }
        double[] edge1 = edge1Buffer; double[] edge2 = edge2Buffer; double[] normal = normalBuffer;
        for (int axis = 1; axis <= 3; axis++)
        {
            // edge1 runs from corner 2 to corner 3 and edge2 from corner 3 to corner 1, in the
            // same order as the reference vectors set in SolveDirectly.
            edge1[axis] = face.Edge1Vector[axis] + positions[3, axis] - positions[2, axis];
            edge2[axis] = face.Edge2Vector[axis] + positions[1, axis] - positions[3, axis];
        }
        normal[1] = edge1[2] * edge2[3] - edge1[3] * edge2[2];
        normal[2] = edge1[3] * edge2[1] - edge1[1] * edge2[3];
        normal[3] = edge1[1] * edge2[2] - edge1[2] * edge2[1];
        double length = Math.Sqrt(normal[1] * normal[1] + normal[2] * normal[2] + normal[3] * normal[3]);
        energy = face.Coefficient * length;
        // Scaling by Coefficient over the length makes normal Coefficient times the unit normal; a
        // collapsed triangle gives length 0 here.
        length = face.Coefficient / length;
        for (int axis = 1; axis <= 3; axis++)
            normal[axis] = normal[axis] * length;
        forces[1] = normal[2] * edge1[3] - normal[3] * edge1[2];
        forces[2] = normal[3] * edge1[1] - normal[1] * edge1[3];
        forces[3] = normal[1] * edge1[2] - normal[2] * edge1[1];
        forces[4] = normal[2] * edge2[3] - normal[3] * edge2[2];
        forces[5] = normal[3] * edge2[1] - normal[1] * edge2[3];
        forces[6] = normal[1] * edge2[2] - normal[2] * edge2[1];
        forces[7] = -(forces[1] + forces[4]);
        forces[8] = -(forces[2] + forces[5]);
        forces[9] = -(forces[3] + forces[6]);
    }
    /// <summary>
    /// Energy is the signed volume v1·(v2×v3)/6 of the current tetrahedron, with no coefficient.
    /// The gradient for corners 1, 2 and 3 is cross1, cross2 and cross3, and corner 4, the base of
    /// every vector, gets minus their sum. The sign follows the corner order, so swapping two
    /// corners flips both energy and gradient.
    /// </summary>
    internal void ComputeTetraForces(TetrahedronElement tetrahedron, out double energy, double[] displacements, out double[] forces)
    {
        double[] vector1Buffer = new double[4]; double[] vector2Buffer = new double[4]; double[] vector3Buffer = new double[4]; double[] cross3Buffer = new double[4]; double[] cross2Buffer = new double[4]; double[] cross1Buffer = new double[4]; double[,] positions = new double[5, 4]; forces = new double[13];
        for (int corner = 1; corner <= 4; corner++)
        {
            int node = tetrahedron.NodeIndices[corner];
            for (int axis = 1; axis <= 3; axis++)
            {
                int dof = DofNumbers[node, axis];
                if (dof > FreeDofCount)
                    positions[corner, axis] = FixedValues[node, axis];
                else
                    positions[corner, axis] = displacements[dof];
            }
        }
        double[] vector1 = vector1Buffer; double[] vector2 = vector2Buffer; double[] vector3 = vector3Buffer;
        for (int axis = 1; axis <= 3; axis++)
        {
            vector1[axis] = tetrahedron.Vector1[axis] + positions[1, axis] - positions[4, axis];
            vector2[axis] = tetrahedron.Vector2[axis] + positions[2, axis] - positions[4, axis];
            vector3[axis] = tetrahedron.Vector3[axis] + positions[3, axis] - positions[4, axis];
        }
        double[] cross1 = cross1Buffer; double[] cross2 = cross2Buffer; double[] cross3 = cross3Buffer;
        // Each of these is the gradient of the volume with respect to one vector. For example,
        // cross1 = (v2×v3)/6 is written here as v2 crossed with v3.
        cross1[1] = (vector2[2] * vector3[3] - vector2[3] * vector3[2]) / 6;
        cross1[2] = (vector2[3] * vector3[1] - vector2[1] * vector3[3]) / 6;
        cross1[3] = (vector2[1] * vector3[2] - vector2[2] * vector3[1]) / 6;
        cross2[1] = (vector3[2] * vector1[3] - vector3[3] * vector1[2]) / 6;
        cross2[2] = (vector3[3] * vector1[1] - vector3[1] * vector1[3]) / 6;
        cross2[3] = (vector3[1] * vector1[2] - vector3[2] * vector1[1]) / 6;
        cross3[1] = (vector1[2] * vector2[3] - vector1[3] * vector2[2]) / 6;
        cross3[2] = (vector1[3] * vector2[1] - vector1[1] * vector2[3]) / 6;
        cross3[3] = (vector1[1] * vector2[2] - vector1[2] * vector2[1]) / 6;
        double volume = 0;
        // Dotting vector1 with cross1, which already carries the 1/6, gives the volume directly;
        // for v1=(1,0,0), v2=(0,1,0), v3=(0,0,1), cross1 is (1/6,0,0) and the volume is 1/6.
        for (int axis = 1; axis <= 3; axis++) volume += vector1[axis] * cross1[axis];
        energy = volume;
        forces[1] = cross1[1]; forces[2] = cross1[2]; forces[3] = cross1[3]; forces[4] = cross2[1]; forces[5] = cross2[2]; forces[6] = cross2[3]; forces[7] = cross3[1]; forces[8] = cross3[2]; forces[9] = cross3[3]; forces[10] = -(cross1[1] + cross2[1] + cross3[1]); forces[11] = -(cross1[2] + cross2[2] + cross3[2]); forces[12] = -(cross1[3] + cross2[3] + cross3[3]);
    }

    /// <summary>
    /// Sums every element's energy and scatters each element's gradient onto gradient by
    /// degree-of-freedom number. gradient is cleared over 0..freeCount first, so it needs at least
    /// freeCount+1 entries. Slots for fixed degrees of freedom, numbered above freeCount, are
    /// dropped. DofNumbers must already hold the indices written by SolveDirectly.
    /// </summary>
    internal override void ComputeEnergyAndGradient(int freeCount, out double energy, double[] displacements, double[] gradient)
    {
        energy = 0;
        for (int k = 0; k <= freeCount; k++) gradient[k] = 0;
        int count = 0; if (Beams != null)
        {
            count = Beams.Count;
            int index = 0;
            while (index < count)
            {
                double elementEnergy; double[] beamForces; ComputeBeamForces(Beams[index], out elementEnergy, displacements, out beamForces);
                energy = energy + elementEnergy;
                // component walks 1..6 in the same end-then-axis order the element routine used to
                // fill beamForces, so each slot reaches its own degree of freedom; if end 1's y is
                // fixed, slot 2 is skipped and the rest still map by position.
                int component = 0;
                for (int end = 1; end <= 2; end++)
                {
                    int node = Beams[index].NodeIndices[end];
                    for (int axis = 1; axis <= 3; axis++)
                    {
                        component += 1;
                        int dof = DofNumbers[node, axis];
                        if (dof <= freeCount)
                            gradient[dof] += beamForces[component];
                    }
                }
                index += 1;
            }
        }
        if (Faces != null)
        {
            count = Faces.Count;
            int index = 0;
            while (index < count)
            {
                double elementEnergy; double[] faceForces; ComputeFaceForces(Faces[index], out elementEnergy, displacements, out faceForces);
                energy = energy + elementEnergy;
                // Same scatter as for beams, with nine slots for three corners.
                int component = 0;
                for (int corner = 1; corner <= 3; corner++)
                {
                    int node = Faces[index].NodeIndices[corner];
                    for (int axis = 1; axis <= 3; axis++)
                    {
                        component += 1;
                        int dof = DofNumbers[node, axis];
                        if (dof <= freeCount)
                            gradient[dof] += faceForces[component];
                    }
                }
                index += 1;
            }
        }
        if (Tetrahedra != null)
        {
            count = Tetrahedra.Count;
            int index = 0;
            while (index < count)
            {
                double elementEnergy; double[] tetraForces; ComputeTetraForces(Tetrahedra[index], out elementEnergy, displacements, out tetraForces);
                energy = energy + elementEnergy;
                // Same scatter with twelve slots, corner 4 in slots 10..12.
                int component = 0;
                for (int corner = 1; corner <= 4; corner++)
                {
                    int node = Tetrahedra[index].NodeIndices[corner];
                    for (int axis = 1; axis <= 3; axis++)
                    {
                        component += 1;
                        int dof = DofNumbers[node, axis];
                        if (dof <= freeCount)
                            gradient[dof] += tetraForces[component];
                    }
                }
                index += 1;
            }
        }
    }

    /// <summary>
    /// Performs the whole static solve in a single run: numbering, reference geometry, a first
    /// evaluation, then one Minimize call from zero displacement. It returns CollectNodes() with
    /// converged as Minimize reported it.
    /// </summary>
    internal List<StructNode> SolveDirectly(out bool converged)
    {
        // The renumbering is the same as in ShellSolver. It rewrites DofNumbers, so this method must run
        // only once per solver.
        FreeDofCount = 3 * NodeCount;
        for (int node = 1; node <= NodeCount; node++)
            for (int axis = 1; axis <= 3; axis++)
                if (DofNumbers[node, axis] == 1)
                    FreeDofCount -= 1;
        // The workspace passed to Minimize is sized at ten entries per free degree of freedom.
        Settings.WorkspaceSize = FreeDofCount * 10;
        // For example, two nodes flagged (0,1,0) and (0,0,0) give FreeDofCount 6-1=5, and the loop
        // below numbers node 1 as x→1, y→6, z→2 and node 2 as x→3, y→4, z→5.
        int freeIndex = 0; int fixedIndex = FreeDofCount;
        for (int node = 1; node <= NodeCount; node++)
            for (int axis = 1; axis <= 3; axis++)
                if (DofNumbers[node, axis] == 0)
                {
                    freeIndex += 1;
                    DofNumbers[node, axis] = freeIndex;
                }
                else
                {
                    fixedIndex += 1;
                    DofNumbers[node, axis] = fixedIndex;
                }
        int count = 0;
        if (Beams != null)
        {
            count = Beams.Count;
            for (int k = 0; k < count; k++)
            {
                int node1 = Beams[k].NodeIndices[1]; int node2 = Beams[k].NodeIndices[2];
                // Reference edge on the undeformed coordinates; ComputeBeamForces adds
                // displacement differences to it.
                Beams[k].EdgeVector[1] = NodeX[node2] - NodeX[node1]; Beams[k].EdgeVector[2] = NodeY[node2] - NodeY[node1]; Beams[k].EdgeVector[3] = NodeZ[node2] - NodeZ[node1];
            }
        }
        if (Faces != null)
        {
            count = Faces.Count;
            for (int k = 0; k < count; k++)
            {
                int node1 = Faces[k].NodeIndices[1]; int node2 = Faces[k].NodeIndices[2]; int node3 = Faces[k].NodeIndices[3];
                // Same corner order as ComputeFaceForces, which rebuilds the current edges from
                // these vectors plus displacements.
                Faces[k].Edge1Vector[1] = NodeX[node3] - NodeX[node2]; Faces[k].Edge1Vector[2] = NodeY[node3] - NodeY[node2]; Faces[k].Edge1Vector[3] = NodeZ[node3] - NodeZ[node2];
                Faces[k].Edge2Vector[1] = NodeX[node1] - NodeX[node3]; Faces[k].Edge2Vector[2] = NodeY[node1] - NodeY[node3]; Faces[k].Edge2Vector[3] = NodeZ[node1] - NodeZ[node3];
                Faces[k].Normal[1] = Faces[k].Edge1Vector[2] * Faces[k].Edge2Vector[3] - Faces[k].Edge1Vector[3] * Faces[k].Edge2Vector[2];
                Faces[k].Normal[2] = Faces[k].Edge1Vector[3] * Faces[k].Edge2Vector[1] - Faces[k].Edge1Vector[1] * Faces[k].Edge2Vector[3];
                Faces[k].Normal[3] = Faces[k].Edge1Vector[1] * Faces[k].Edge2Vector[2] - Faces[k].Edge1Vector[2] * Faces[k].Edge2Vector[1];
            }
        }
        if (Tetrahedra != null)
        {
            count = Tetrahedra.Count;
            for (int k = 0; k < count; k++)
            {
                int node1 = Tetrahedra[k].NodeIndices[1]; int node2 = Tetrahedra[k].NodeIndices[2]; int node3 = Tetrahedra[k].NodeIndices[3]; int node4 = Tetrahedra[k].NodeIndices[4];
                // Each vector points from corner 4 to corner 1, 2 or 3, matching
                // ComputeTetraForces.
                Tetrahedra[k].Vector1[1] = NodeX[node1] - NodeX[node4]; Tetrahedra[k].Vector1[2] = NodeY[node1] - NodeY[node4]; Tetrahedra[k].Vector1[3] = NodeZ[node1] - NodeZ[node4];
                Tetrahedra[k].Vector2[1] = NodeX[node2] - NodeX[node4]; Tetrahedra[k].Vector2[2] = NodeY[node2] - NodeY[node4]; Tetrahedra[k].Vector2[3] = NodeZ[node2] - NodeZ[node4];
                Tetrahedra[k].Vector3[1] = NodeX[node3] - NodeX[node4]; Tetrahedra[k].Vector3[2] = NodeY[node3] - NodeY[node4]; Tetrahedra[k].Vector3[3] = NodeZ[node3] - NodeZ[node4];
            }
        }
        // New arrays start at zero, so the first evaluation and Minimize begin at zero
        // displacement; slot 0 lies outside the 1-based numbering.
        Variables = new double[FreeDofCount + 1]; Gradient = new double[FreeDofCount + 1];
        ComputeEnergyAndGradient(FreeDofCount, out Energy, Variables, Gradient);
        // With no absolute force tolerance set, the threshold scales the starting gradient norm:
        // GradientFactor 0.001 and an initial norm of 500 give 0.5.
        if (Settings.ForceTolerance <= 0)
            GradientTolerance = Settings.GradientFactor * VectorMath.Norm(FreeDofCount, Gradient);
        else
            GradientTolerance = Settings.GradientFactor * Settings.ForceTolerance;
        // Energy, EvaluationCount and converged come back from Minimize, and CollectNodes then
        // builds the result list.
        Minimize(Settings.HistorySize, FreeDofCount, Settings.WorkspaceSize, Settings.MaxEvaluations, out EvaluationCount, GradientTolerance, Settings.LineSearchTolerance, out Energy, Variables, Gradient, out converged);
        return CollectNodes();
    }
}
