/*
 * Minimises a weighted sum of two-node element lengths, triangle areas and tetrahedron signed
 * volumes over the free node displacements. start numbers the unknowns from the flags in index and
 * stores each element's undeformed edge vectors. It then zeroes x, evaluates objective once and
 * makes a single lbfgs run. objective adds energy and gradient from element1, element2 and
 * element3 for each element list that is not null. Each element routine adds displacements from x
 * (free) or known (fixed) to the stored vectors and returns its gradient node by node.
 */
using System;
using System.Collections.Generic;
using ZenviNia.Structure;
namespace ZenviNia.Analysis {
	internal class MinShape : nlProbSolver {
		/// <summary>
		/// Node numbers sit at glob[1] and glob[2]; v is the undeformed vector from node 1 to node
		/// 2, and area weights the length.
		/// </summary>
		internal class elem1Rec {
			internal int[] glob;
			internal double[] v = new double[4];
			internal double area;
			internal elem1Rec(int[] topo, double Area) {
				glob = topo;
				area = Area;
			}
		}
		/// <summary>
		/// v1 and v2 are the undeformed edges from node 2 to 3 and from node 3 to 1; thick2 weights
		/// the length of their cross product.
		/// </summary>
		internal class elem2Rec {
			internal int[] glob;
			internal double[] v1 = new double[4];
			internal double[] v2 = new double[4];
			internal double[] w = new double[4];
			internal double thick2;
			internal elem2Rec(int[] topo, double thick) {
				glob = topo;
				thick2 = thick;
			}
		}
		/// <summary>
		/// v1, v2 and v3 are the undeformed vectors from node 4 to nodes 1, 2 and 3.
		/// </summary>
		internal class elem3Rec {
			internal int[] glob;
			internal double[] v1 = new double[4];
			internal double[] v2 = new double[4];
			internal double[] v3 = new double[4];
		}
		internal List<elem1Rec> elem1;
		internal List<elem2Rec> elem2;
		internal List<elem3Rec> elem3;
		internal MinShape(nlpParams param, StructureArray<StructNode> nodes, List<elem1Rec> elems1d, List<elem2Rec> elems2d, List<elem3Rec> elems3d, List<NodeDisp> nodeDisps, DrawResult drawResult, RefreshDisplay rd) : base(param, nodes, nodeDisps,drawResult, rd) {
			elem1 = elems1d;
			elem2 = elems2d;
			elem3 = elems3d;
		}
		/// <summary>
		/// fe is area times the current length. ge is area times the unit direction, negated at
		/// node 1. Example: area 2 and vector (3,4,0) give fe = 10 and node 2 gets (1.2, 1.6, 0).
		/// </summary>
		internal void element1(elem1Rec el1, out double fe, double[] x, out double[] ge) {
			int glob, j;
			double s0;
			double[] r = new double[4];
			double[,] v = new double[3, 4];
			ge = new double[7];

			for (int i = 1; i <= 2; i++) {
				glob = el1.glob[i];
				for (j = 1; j <= 3; j++) {
					int ri = index[glob, j];
					if (ri > n)
						v[i, j] = known[glob, j];
					else
						v[i, j] = x[ri];
				}
			}
			for (int i = 1; i <= 3; i++)
				r[i] = el1.v[i] + v[2, i] - v[1, i];
			s0 = Math.Sqrt(r[1] * r[1] + r[2] * r[2] + r[3] * r[3]);
			fe = el1.area * s0;
			s0 = el1.area / s0;
			for (int i = 1; i <= 3; i++)
				r[i] = s0 * r[i];
			ge[1] = -r[1];
			ge[2] = -r[2];
			ge[3] = -r[3];
			ge[4] = r[1];
			ge[5] = r[2];
			ge[6] = r[3];
		}
		internal void element2(elem2Rec el2, out double fe, double[] x, out double[] ge) {
			// contribution to energy and gradient for triangular element of thin shell
			int glob, j;
			double s0;
			double[] rm1 = new double[4];
			double[] rm2 = new double[4];
			double[] rc3 = new double[4];
			double[,] v = new double[4, 4];
			ge = new double[10];

			for (int i = 1; i < 4; i++) {
				glob = el2.glob[i];
				for (j = 1; j < 4; j++) {
					int ri = index[glob, j];
					if (ri > n)
						v[i, j] = known[glob, j];
					else
						v[i, j] = x[ri];
				}
			}
			for (int i = 1; i < 4; i++) {
				rm1[i] = el2.v1[i] + v[3, i] - v[2, i];
				rm2[i] = el2.v2[i] + v[1, i] - v[3, i];
			}
			// rc3 = rm1 × rm2 has twice the current area as its length, so fe is thick2 times
			// twice the area.
			rc3[1] = rm1[2] * rm2[3] - rm1[3] * rm2[2];
			rc3[2] = rm1[3] * rm2[1] - rm1[1] * rm2[3];
			rc3[3] = rm1[1] * rm2[2] - rm1[2] * rm2[1];
			s0 = Math.Sqrt(rc3[1] * rc3[1] + rc3[2] * rc3[2] + rc3[3] * rc3[3]);
			fe = el2.thick2 * s0;
			s0 = el2.thick2 / s0;
			for (int i = 1; i < 4; i++)
				rc3[i] = rc3[i] * s0;
			// After scaling, rc3 is thick2 times the unit normal. Node 1 enters only rm2, so its
			// gradient is rc3 × rm1. Node 2 enters rm1 with a minus, so it gets rc3 × rm2. Node 3
			// takes minus their sum, since a shared shift leaves fe unchanged.
			ge[1] = rc3[2] * rm1[3] - rc3[3] * rm1[2];
			ge[2] = rc3[3] * rm1[1] - rc3[1] * rm1[3];
			ge[3] = rc3[1] * rm1[2] - rc3[2] * rm1[1];
			ge[4] = rc3[2] * rm2[3] - rc3[3] * rm2[2];
			ge[5] = rc3[3] * rm2[1] - rc3[1] * rm2[3];
			ge[6] = rc3[1] * rm2[2] - rc3[2] * rm2[1];
			ge[7] = -(ge[1] + ge[4]);
			ge[8] = -(ge[2] + ge[5]);
			ge[9] = -(ge[3] + ge[6]);
		}
		/// <summary>
		/// fe is rm1 · (rm3 × rm2) / 6. The unit vectors (1,0,0), (0,1,0), (0,0,1) give -1/6.
		/// </summary>
		internal void element3(elem3Rec el3, out double fe, double[] x, out double[] ge) {
			// contribution to energy and gradient for volume
			int glob, j;
			double s0;
			double[] rm1 = new double[4];
			double[] rm2 = new double[4];
			double[] rm3 = new double[4];
			double[] rc1 = new double[4];
			double[] rc2 = new double[4];
			double[] rc3 = new double[4];

			double[,] v = new double[5, 4];
			ge = new double[13];

			for (int i = 1; i < 5; i++) {
				glob = el3.glob[i];
				for (j = 1; j < 4; j++) {
					int ri = index[glob, j];
					if (ri > n)
						v[i, j] = known[glob, j];
					else
						v[i, j] = x[ri];
				}
			}
			for (j = 1; j < 4; j++) {
				rm1[j] = el3.v1[j] + v[1, j] - v[4, j];
				rm2[j] = el3.v2[j] + v[2, j] - v[4, j];
				rm3[j] = el3.v3[j] + v[3, j] - v[4, j];
			}
			// By the cyclic triple product, rc1, rc2 and rc3 are dfe/drm1, drm2 and drm3. Node 4
			// enters all three with a minus, which gives ge 10 to 12.
			rc1[1] = (rm3[2] * rm2[3] - rm3[3] * rm2[2]) / 6.0;
			rc1[2] = (rm3[3] * rm2[1] - rm3[1] * rm2[3]) / 6.0;
			rc1[3] = (rm3[1] * rm2[2] - rm3[2] * rm2[1]) / 6.0;
			rc2[1] = (rm1[2] * rm3[3] - rm1[3] * rm3[2]) / 6.0;
			rc2[2] = (rm1[3] * rm3[1] - rm1[1] * rm3[3]) / 6.0;
			rc2[3] = (rm1[1] * rm3[2] - rm1[2] * rm3[1]) / 6.0;
			rc3[1] = (rm2[2] * rm1[3] - rm2[3] * rm1[2]) / 6.0;
			rc3[2] = (rm2[3] * rm1[1] - rm2[1] * rm1[3]) / 6.0;
			rc3[3] = (rm2[1] * rm1[2] - rm2[2] * rm1[1]) / 6.0;

			s0 = 0.0;
			for (int i = 1; i < 4; i++)
				s0 = s0 + rm1[i] * rc1[i];
			fe = s0;
			ge[1] = rc1[1];
			ge[2] = rc1[2];
			ge[3] = rc1[3];
			ge[4] = rc2[1];
			ge[5] = rc2[2];
			ge[6] = rc2[3];
			ge[7] = rc3[1];
			ge[8] = rc3[2];
			ge[9] = rc3[3];
			ge[10] = -(rc1[1] + rc2[1] + rc3[1]);
			ge[11] = -(rc1[2] + rc2[2] + rc3[2]);
			ge[12] = -(rc1[3] + rc2[3] + rc3[3]);
		}
		/// <summary>
		/// g is cleared, then each ge is scattered in node-then-direction order. Entries past n are
		/// fixed and skipped.
		/// </summary>
		internal override void objective(int n, out double f, double[] x, double[] g) {
			int m, j;
			int k;
			double fe;
			double[] ge1 = new double[6];
			double[] ge2 = new double[9];
			double[] ge3 = new double[12];
			f = 0.0;

			for (j = 0; j <= n; j++)
				g[j] = 0.0;
			// beam
			if (elem1 != null) {
				k = elem1.Count;
				for (int i = 0; i < k; i++) {
					element1(elem1[i], out fe, x, out ge1);
					f = f + fe;
					m = 0;
					for (int j0 = 1; j0 <= 2; j0++) {
						int glob = elem1[i].glob[j0];
						for (j = 1; j <= 3; j++) {
							m = m + 1;
							int ri = index[glob, j];
							if (ri <= n)
								g[ri] = g[ri] + ge1[m];
						}
					}
				}
			}
			// triangle
			if (elem2 != null) {
				k = elem2.Count;
				for (int i = 0; i < k; i++) {
					element2(elem2[i], out fe, x, out ge2);
					f = f + fe;
					m = 0;
					for (j = 1; j <= 3; j++) {
						int glob = elem2[i].glob[j];
						for (int l = 1; l <= 3; l++) {
							m = m + 1;
							int ri = index[glob, l];
							if (ri <= n)
								g[ri] = g[ri] + ge2[m];
						}
					}
				}
			}
			// volume
			if (elem3 != null) {
				k = elem3.Count;
				for (int i = 0; i < k; i++) {
					element3(elem3[i], out fe, x, out ge3);
					f = f + fe;
					m = 0;
					for (j = 1; j <= 4; j++) {
						int glob = elem3[i].glob[j];
						for (int l = 1; l <= 3; l++) {
							m = m + 1;
							int ri = index[glob, l];
							if (ri <= n)
								g[ri] = g[ri] + ge3[m];
						}
					}
				}
			}
		}
		/// <summary>
		/// Same numbering as IsoMemGreen.start: flags equal to 0 get 1..n, and every other flag
		/// continues from n + 1, which makes it fixed.
		/// </summary>
		internal List<StructNode> start(out bool optimal) {
			n = 3 * mNn;
			for (int j0 = 1; j0 <= mNn; j0++) {
				for (int j1 = 1; j1 <= 3; j1++)
					if (index[j0, j1] == 1)
						n = n - 1;
			}
			mNlp.mMaxminor = n * 10;
			int ia = 0;
			int ib = n;
			for (int j0 = 1; j0 <= mNn; j0++) {
				for (int j1 = 1; j1 <= 3; j1++)
					if (index[j0, j1] == 0) {
						ia++;
						index[j0, j1] = ia;
					} else {
						ib++;
						index[j0, j1] = ib;
					}
			}
			// The undeformed vectors are taken once from xo, yo and zo; the element routines add
			// displacement differences to them.
			if (elem1 != null) {
				int k = elem1.Count;
				for (int i0 = 0; i0 < k; i0++) {
					int nd1 = elem1[i0].glob[1];
					int nd2 = elem1[i0].glob[2];
					elem1[i0].v[1] = xo[nd2] - xo[nd1];
					elem1[i0].v[2] = yo[nd2] - yo[nd1];
					elem1[i0].v[3] = zo[nd2] - zo[nd1];
				}
			}
			if (elem2 != null) {
				int m = elem2.Count;
				for (int i0 = 0; i0 < m; i0++) {
					int nd1 = elem2[i0].glob[1];
					int nd2 = elem2[i0].glob[2];
					int nd3 = elem2[i0].glob[3];
					elem2[i0].v1[1] = xo[nd3] - xo[nd2];
					elem2[i0].v1[2] = yo[nd3] - yo[nd2];
					elem2[i0].v1[3] = zo[nd3] - zo[nd2];
					elem2[i0].v2[1] = xo[nd1] - xo[nd3];
					elem2[i0].v2[2] = yo[nd1] - yo[nd3];
					elem2[i0].v2[3] = zo[nd1] - zo[nd3];
					elem2[i0].w[1] = elem2[i0].v1[2] * elem2[i0].v2[3] - elem2[i0].v1[3] * elem2[i0].v2[2];
					elem2[i0].w[2] = elem2[i0].v1[3] * elem2[i0].v2[1] - elem2[i0].v1[1] * elem2[i0].v2[3];
					elem2[i0].w[3] = elem2[i0].v1[1] * elem2[i0].v2[2] - elem2[i0].v1[2] * elem2[i0].v2[1];
				}
			}
			if (elem3 != null) {
				int k = elem3.Count;
				for (int i0 = 0; i0 < k; i0++) {
					int nd1 = elem3[i0].glob[1];
					int nd2 = elem3[i0].glob[2];
					int nd3 = elem3[i0].glob[3];
					int nd4 = elem3[i0].glob[4];
					elem3[i0].v1[1] = xo[nd1] - xo[nd4];
					elem3[i0].v1[2] = yo[nd1] - yo[nd4];
					elem3[i0].v1[3] = zo[nd1] - zo[nd4];
					elem3[i0].v2[1] = xo[nd2] - xo[nd4];
					elem3[i0].v2[2] = yo[nd2] - yo[nd4];
					elem3[i0].v2[3] = zo[nd2] - zo[nd4];
					elem3[i0].v3[1] = xo[nd3] - xo[nd4];
					elem3[i0].v3[2] = yo[nd3] - yo[nd4];
					elem3[i0].v3[3] = zo[nd3] - zo[nd4];
				}
			}

			// vectors
			x = new double[n + 1];
			g = new double[n + 1];
			// x starts at zero displacement. maxnorm is mMntol times the initial gradient norm, or
			// times mMnref when mMnref is positive.
			objective(n, out f, x, g);
			if (mNlp.mMnref <= 0.0)
				maxnorm = mNlp.mMntol * NLP.norm(n, g);
			else
				maxnorm = mNlp.mMntol * mNlp.mMnref;
			// A single lbfgs run, capped at 10 n minor iterations as set above; its optimal flag
			// is returned as is.
			lbfgs(mNlp.mMaxlist, n, mNlp.mMaxminor, mNlp.mMaxls, out minor, maxnorm, mNlp.mLstol, out f, x, g, out optimal);
			return calcNodes();
		}
	}
}
