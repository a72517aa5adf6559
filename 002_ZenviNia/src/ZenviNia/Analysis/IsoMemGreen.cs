/*
 * Finds the equilibrium of a triangulated membrane under nodal actions, self-weight and pressure
 * by minimising strain energy minus load work over the free displacement entries. start numbers
 * the unknowns and precomputes each triangle's edges, stiffness h and area. setforce builds nodal
 * loads, and objective sums those loads and the per-element energies from cstobj into f and g.
 * calculate calls start, setforce and objective in that order, then repeats lbfgs runs, rebuilding
 * loads between runs until positions stop moving.
 */
using System;
using System.Collections.Generic;
using ZenviNia.Structure;
namespace ZenviNia.Analysis {
	internal class IsoMemGreen : nlProbSolver {
		
		/// <summary>
		/// One triangle. glob holds its node numbers at indices 1 to 3, and u1..u3 and l1..l3 are
		/// the unit vectors and lengths of the edges opposite nodes 1, 2 and 3. h maps the three
		/// edge strains to edge stresses; slot 0 of every array is unused.
		/// </summary>
		internal class CstRec {
			internal double mPressure;
			internal double area, l1, l2, l3;
			internal int[] glob;
			internal double[] u1, u2, u3;
			internal double[,] h;
			
			internal CstRec(int[] topo) {
				glob = topo;
				u1 = new double[4];
				u2 = new double[4];
				u3 = new double[4];
				h = new double[4, 4];
			}
		}
		internal int nEls;
		internal double young, poisson, density;
		/// <summary>
		/// action is added into every setforce total; mForce is the total that setforce rebuilds.
		/// Both are indexed [node, direction] from 1.
		/// </summary>
		internal double[,] action, mForce;
		internal List<CstRec> cstList;
		internal IsoMemGreen(nlpParams param, double Young, double Poisson, double Density, double Pressure, StructureArray<StructNode> nodes, List<CstRec> cstRecs, DrawResult drawResult, RefreshDisplay rd) : base(param, nodes, new List<NodeDisp>(), drawResult, rd) {
			young = Young;
			poisson = Poisson;
			density = Density;
			nEls = cstRecs.Count;
			cstList = cstRecs;
			action = new double[mNn + 1, 4];
			for (int i = 1; i <= mNn; i++) {
				for (int j = 1; j <= 3; j++) {
					action[i, j] = 0.0;
				}
			}
			for (int i = 0; i < nEls; i++)
				cstList[i].mPressure = Pressure;
		}
		/// <summary>
		/// Returns the three edge stresses, the strain energy fe and a 9-entry gradient ge laid out
		/// as node 1 x,y,z, then node 2, then node 3.
		/// </summary>
		internal void cstobj(CstRec cst, out double st1, out double st2, out double st3, out double fe, double[] x, out double[] ge) {
			int glob, j;
			double s0, s1;
			double[] v1 = new double[4];
			double[] v2 = new double[4];
			double[] v3 = new double[4];
			double[,] v = new double[4, 4];
			ge = new double[10];

			// A displacement comes from x when its number from start is at most n, and from known
			// otherwise.
			for (int i = 1; i < 4; i++) {
				glob = cst.glob[i];
				for (j = 1; j < 4; j++) {
					int ri = index[glob, j];
					if (ri > n)
						v[i, j] = known[glob, j];
					else
						v[i, j] = x[ri];
				}
			}
			for (int i = 1; i < 4; i++)
				v1[i] = (v[3, i] - v[2, i]) / cst.l1;
			s0 = 0.0;
			for (int i = 1; i < 4; i++)
				s0 = s0 + Math.Pow(cst.u1[i] + v1[i], 2.0);
			// Green strain of edge 1. For an edge stretched by 10 %, s0 = 1.21 and e1 = 0.105.
			double e1 = (s0 - 1.0) / 2.0;
			// w1 is de1 with respect to the nine displacements. Edge 1 runs from node 2 to node 3,
			// so node 1 entries are zero and node 2 entries are the negatives of node 3's.
			double[] w1 = new double[10];
			w1[1] = 0.0;
			w1[2] = 0.0;
			w1[3] = 0.0;
			w1[7] = (cst.u1[1] + v1[1]) / cst.l1;
			w1[8] = (cst.u1[2] + v1[2]) / cst.l1;
			w1[9] = (cst.u1[3] + v1[3]) / cst.l1;
			w1[4] = -w1[7];
			w1[5] = -w1[8];
			w1[6] = -w1[9];
			for (int i = 1; i < 4; i++)
				v2[i] = (v[1, i] - v[3, i]) / cst.l2;
			s0 = 0.0;
			for (int i = 1; i < 4; i++)
				s0 = s0 + Math.Pow(cst.u2[i] + v2[i], 2.0);
			double e2 = (s0 - 1.0) / 2.0;
			double[] w2 = new double[10];
			w2[4] = 0.0;
			w2[5] = 0.0;
			w2[6] = 0.0;
			w2[1] = (cst.u2[1] + v2[1]) / cst.l2;
			w2[2] = (cst.u2[2] + v2[2]) / cst.l2;
			w2[3] = (cst.u2[3] + v2[3]) / cst.l2;
			w2[7] = -w2[1];
			w2[8] = -w2[2];
			w2[9] = -w2[3];
			for (int i = 1; i < 4; i++)
				v3[i] = (v[2, i] - v[1, i]) / cst.l3;
			s0 = 0.0;
			for (int i = 1; i < 4; i++)
				s0 = s0 + Math.Pow(cst.u3[i] + v3[i], 2.0);
			double e3 = (s0 - 1.0) / 2.0;
			double[] w3 = new double[10];
			w3[7] = 0.0;
			w3[8] = 0.0;
			w3[9] = 0.0;
			w3[4] = (cst.u3[1] + v3[1]) / cst.l3;
			w3[5] = (cst.u3[2] + v3[2]) / cst.l3;
			w3[6] = (cst.u3[3] + v3[3]) / cst.l3;
			w3[1] = -w3[4];
			w3[2] = -w3[5];
			w3[3] = -w3[6];
			// Because h is symmetric, area times the stress-weighted strain derivatives is exactly
			// the gradient of fe.
			st1 = cst.h[1, 1] * e1 + cst.h[1, 2] * e2 + cst.h[1, 3] * e3;
			st2 = cst.h[2, 1] * e1 + cst.h[2, 2] * e2 + cst.h[2, 3] * e3;
			st3 = cst.h[3, 1] * e1 + cst.h[3, 2] * e2 + cst.h[3, 3] * e3;
			s0 = st1 * cst.area;
			s1 = st2 * cst.area;
			double s2 = st3 * cst.area;
			for (j = 1; j < 10; j++)
				ge[j] = s0 * w1[j] + s1 * w2[j] + s2 * w3[j];
			fe = (s0 * e1 + s1 * e2 + s2 * e3) / 2.0;
		}
		/// <summary>
		/// g is not cleared first. Each free entry is overwritten from mForce once it has its own
		/// number from start, and the element gradients are added after that.
		/// </summary>
		internal override void objective(int n, out double f, double[] x, double[] g) {
			int j;
			int k;
			double fe;
			double[] ge = new double[10];
			f = 0.0;

			// node forces
			for (int i = 1; i <= mNn; i++) {
				for (j = 1; j <= 3; j++) {
					k = index[i, j];
					if (k <= n) {
						f = f - mForce[i, j] * x[k];
						g[k] = -mForce[i, j];
					}
				}
			}
			for (int i = 0; i < nEls; i++) {
				double st1, st2, st3;
				cstobj(cstList[i], out st1, out st2, out st3, out fe, x, out ge);
				f = f + fe;
				// ig follows cstobj's node-then-direction layout; fixed entries (k > n) are
				// dropped.
				int ig = 0;
				for (int j0 = 1; j0 <= 3; j0++) {
					int glob = cstList[i].glob[j0];
					for (int j1 = 1; j1 <= 3; j1++) {
						ig++;
						k = index[glob, j1];
						if (k <= n)
							g[k] = g[k] + ge[ig];
					}
				}
			}
		}
		internal void start() {
			// n counts flags not equal to 1. Flags equal to 0 are then numbered 1, 2, ... and the
			// rest continue from n + 1. Example: nodes flagged (1,1,1) and (0,0,1) give n = 2;
			// node 2's x and y get 1 and 2, and the others get 3 to 6.
			n = 3 * mNn;
			int i, j;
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

			// Half the plane-stress modulus E / (1 - ν²), shared by every h entry.
			double s0 = young / (1.0 - Math.Pow(poisson, 2.0)) / 2.0;
			for (int i0 = 0; i0 < nEls; i0++) {
				int n1 = cstList[i0].glob[1];
				int n2 = cstList[i0].glob[2];
				int n3 = cstList[i0].glob[3];
				double[] v = new double[4];
				v[1] = xo[n3] - xo[n2];
				v[2] = yo[n3] - yo[n2];
				v[3] = zo[n3] - zo[n2];
				double l = Math.Sqrt(v[1] * v[1] + v[2] * v[2] + v[3] * v[3]);
				for (i = 1; i < 4; i++)
					cstList[i0].u1[i] = v[i] / l;
				cstList[i0].l1 = l;
				v[1] = xo[n1] - xo[n3];
				v[2] = yo[n1] - yo[n3];
				v[3] = zo[n1] - zo[n3];
				l = Math.Sqrt(v[1] * v[1] + v[2] * v[2] + v[3] * v[3]);
				for (i = 1; i < 4; i++)
					cstList[i0].u2[i] = v[i] / l;
				cstList[i0].l2 = l;
				v[1] = xo[n2] - xo[n1];
				v[2] = yo[n2] - yo[n1];
				v[3] = zo[n2] - zo[n1];
				l = Math.Sqrt(v[1] * v[1] + v[2] * v[2] + v[3] * v[3]);
				for (i = 1; i < 4; i++)
					cstList[i0].u3[i] = v[i] / l;
				cstList[i0].l3 = l;
				// s1 and s2 are the cosines of the corner angles at nodes 1 and 2.
				double s1 = 0.0;
				for (i = 1; i < 4; i++)
					s1 = s1 - cstList[i0].u2[i] * cstList[i0].u3[i];
				// Keeps the square roots below from seeing a cosine that rounding lifted above 1.
				if (s1 > 1.0)
					s1 = 1.0;
				double s2 = 0.0;
				for (i = 1; i < 4; i++)
					s2 = s2 - cstList[i0].u3[i] * cstList[i0].u1[i];
				if (s2 > 1.0)
					s2 = 1.0;
				// cos1 and cos2 hold the sines of the angles at nodes 1 and 2. sin1 and sin2
				// become the cosine and sine of the angle at node 3. For an equilateral triangle
				// this gives 0.866, 0.866, 0.5 and 0.866.
				double cos1 = Math.Sqrt(1.0 - s1 * s1);
				double cos2 = Math.Sqrt(1.0 - s2 * s2);
				double sin1 = cos1 * cos2 - s1 * s2;
				double sin2 = cos1 * s2 + cos2 * s1;
				cstList[i0].h[1, 1] = s0 * (s1 * s1 + 1.0 - poisson * cos1 * cos1) / (cos2 * cos2) / (sin2 * sin2);
				cstList[i0].h[1, 2] = s0 * (s1 * s2 - sin1 + poisson * cos1 * cos2) / cos1 / cos2 / (sin2 * sin2);
				cstList[i0].h[1, 3] = s0 * (s1 * sin1 - s2 + poisson * cos1 * sin2) / cos1 / (cos2 * cos2) / sin2;
				cstList[i0].h[2, 2] = s0 * (s2 * s2 + 1.0 - poisson * cos2 * cos2) / (cos1 * cos1) / (sin2 * sin2);
				cstList[i0].h[2, 3] = s0 * (s2 * sin1 - s1 + poisson * cos2 * sin2) / (cos1 * cos1) / cos2 / sin2;
				cstList[i0].h[3, 3] = s0 * (sin1 * sin1 + 1.0 - poisson * sin2 * sin2) / (cos1 * cos1) / (cos2 * cos2);
				cstList[i0].h[2, 1] = cstList[i0].h[1, 2];
				cstList[i0].h[3, 1] = cstList[i0].h[1, 3];
				cstList[i0].h[3, 2] = cstList[i0].h[2, 3];
				// Half of l1 times l2 (the edges meeting at node 3) times the sine of that angle;
				// side 1 equilateral gives about 0.433.
				cstList[i0].area = cstList[i0].l1 * cstList[i0].l2 * sin2 / 2.0;
			}

			x = new double[n + 1];
			for (i = 1; i <= n; i++)
				x[i] = 0.0;
			g = new double[n + 1];
			for (i = 1; i <= n; i++)
				g[i] = 0.0;
			mForce = new double[mNn + 1, 4];
			for (i = 1; i <= mNn; i++) {
				for (j = 1; j <= 3; j++)
					mForce[i, j] = 0.0;
			}
		}
		/// <summary>
		/// Rebuilds mForce from zero. It adds the actions, then subtracts a third of each
		/// triangle's weight from the z entry of each of its nodes, then adds pressure from the
		/// positions vertex gives.
		/// </summary>
		internal void setforce() {
			int i, j, k;

			double s;
			double[] v1 = new double[4];
			double[] v2 = new double[4];
			double[] v3 = new double[4];
			double[] v4 = new double[4];
			double[] v5 = new double[4];
			double[] cross = new double[4];

			for (i = 1; i <= mNn; i++) {
				for (j = 1; j <= 3; j++)
					mForce[i, j] = 0.0;
			}

			for (i = 1; i <= mNn; i++) {
				for (j = 1; j <= 3; j++)
					mForce[i, j] = mForce[i, j] + action[i, j];
			}

			for (i = 0; i < nEls; i++) {
				s = cstList[i].area * density / 3.0;
				j = 1;
				while (j <= 3) {
					k = cstList[i].glob[j];
					mForce[k, 3] = mForce[k, 3] - s;
					j = j + 1;
				}
			}

			for (i = 0; i < nEls; i++) {
				k = cstList[i].glob[1];
				vertex(k, out v1);
				k = cstList[i].glob[2];
				vertex(k, out v2);
				k = cstList[i].glob[3];
				vertex(k, out v3);
				for (j = 1; j <= 3; j++) {
					v4[j] = v3[j] - v2[j];
					v5[j] = v1[j] - v3[j];
				}
				// cross has twice the triangle's area as its length, so scaling by pressure / 6
				// gives each node pressure times area / 3. Example: unit legs and pressure 6 give
				// 1 per node.
				cross[1] = v4[2] * v5[3] - v4[3] * v5[2];
				cross[2] = v4[3] * v5[1] - v4[1] * v5[3];
				cross[3] = v4[1] * v5[2] - v4[2] * v5[1];
				s = cstList[i].mPressure / 6.0;
				for (j = 1; j <= 3; j++)
					cross[j] = s * cross[j];
				for (j = 1; j <= 3; j++) {
					k = cstList[i].glob[j];
					for (int l = 1; l <= 3; l++)
						mForce[k, l] = mForce[k, l] + cross[l];
				}
			}
		}
		internal void output() {
		}
		/// <summary>
		/// optimal is forced true when the position test passes. Otherwise it keeps the last lbfgs
		/// value, or false if no run happened. agmajor is the starting gradient norm, so no run
		/// happens when that already meets maxnorm.
		/// </summary>
		internal List<StructNode> calculate(out bool optimal) {
			optimal = false;
			start();
			setforce();
			objective(n, out f, x, g);
			if (mNlp.mMnref <= 0.0)
				maxnorm = mNlp.mMntol * NLP.norm(n, g);
			else
				maxnorm = mNlp.mMntol * mNlp.mMnref;
			major = 0;
			double agmajor = NLP.norm(n, g);
			double[] xinit = new double[x.Length];
			while (major < mNlp.mMaxmajor && agmajor > maxnorm) {
				major++;
				lbfgs(mNlp.mMaxlist, n, mNlp.mMaxminor, mNlp.mMaxls, out minor, maxnorm, mNlp.mLstol, out f, x, g, out optimal);
				int isum = 1;
				// From major 12 on, every other run takes the largest change of x since the
				// previous run. isum stays n + 1 (converged) only if that change is below
				// mDistTol.
				if (major > 10 && major % 2 == 0) {
					double delta = Math.Abs(x[1] - xinit[1]);
					isum = 2;
					while (isum <= n) {
						double diff = Math.Abs(x[isum] - xinit[isum]);
						if (diff > delta)
							delta = diff;
						isum++;
					}
					if (mNlp.mDistTol <= delta)
						isum = 0;
				} else if (major == 1) {
					isum = 1;
					while (isum <= n) {
						if (Math.Abs(x[isum] - xinit[isum]) > mNlp.mDistTol) {
							break;
						}
						isum++;
					}
				}
				if (isum > n) {
					optimal = true;
					return calcNodes();
				} else {
					// Copy x for the next comparison, then rebuild loads and refresh f and g from
					// the moved shape.
					xinit = new List<double>(x).ToArray();
					setforce();
					objective(n, out f, x, g);
				}
			}
			output();
			return calcNodes();
		}
	}
}
