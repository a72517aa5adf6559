/*
 * Computes node positions by running the inherited L-BFGS minimizer on an unknown vector x, with
 * the objective supplied through the objective hook. The constructor copies each node's start
 * coordinates and records, per node and axis 1 to 3, a known displacement and an index entry.
 * vertex then forms a node's current position from one of two sources: an entry of x or the known
 * value. The overriding lbfgs also hands current positions to a drawing callback at intervals set
 * by RefreshDisplay, and that callback can stop the run.
 */
using ZenviNia.Ifc;
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Collections;
using ZenviNia.Structure;

namespace ZenviNia.Analysis
{

    internal class nlProbSolver : NLP.Qnewton
    {      
        internal RefreshDisplay mRefreshOptions = null;
        internal nlpParams mNlp = null;
        internal int mNn = 0;
        /// <summary>
        /// n is the count of unknowns consulted by vertex and starts at 0.
        /// </summary>
        internal int n = 0, major, minor;
        internal double f, maxnorm;
        /// <summary>
        /// index and known are addressed [node, axis], with node 1..mNn and axis 1..3; row and
        /// column 0 are unused.
        /// </summary>
        internal int[,] index;
        internal double[] xo, yo, zo, x, g;
        internal double[,] known;

        internal DrawResult mDrawResult = null;
        /// <summary>
        /// Copies coordinates of nodes 1..mNn, where mNn is nodes.Last. A restrained axis gets
        /// known 0 and index 1. Each NodeDisp then sets its own displacement and index 1,
        /// overriding a restraint on the same axis. All other axes keep index 0. A NodeDisp whose
        /// ID exceeds mNn or whose axis exceeds 3 throws IndexOutOfRangeException.
        /// </summary>
        internal nlProbSolver(nlpParams param, StructureArray<StructNode> nodes, List<NodeDisp> disps, DrawResult drawResult, RefreshDisplay rd)
        {
          
            mNlp = param;
            mDrawResult = drawResult;
            // Writes the 0.001 default into the shared nlpParams object, so the caller's instance
            // sees it too.
            if(mNlp.mMntol <= 0)
                mNlp.mMntol = .001;
            mNn = nodes.Last;
            known = new double[mNn + 1, 4];
            index = new int[mNn + 1, 4];
            xo = new double[mNn + 1];
            yo = new double[mNn + 1];
            zo = new double[mNn + 1];
            for (int i = 1; i <= mNn; i++)
            {
                StructNode n = nodes[i];
                Point3d pt = n.mPoint;
                xo[i] = pt.X;
                yo[i] = pt.Y;
                zo[i] = pt.Z;
                if (n.mRestraint != null) {
                    if (n.mRestraint.X) {
                        known[i, 1] = 0;
                        index[i, 1] = 1;
                    } if (n.mRestraint.Y) {
                        known[i, 2] = 0;
                        index[i, 2] = 1;
                    } if (n.mRestraint.Z) {
                        known[i, 3] = 0;
                        index[i, 3] = 1;
                    }
                }
            }
            int count = disps.Count;
            for (int  i = 0; i < count; i++)
            {
                NodeDisp nd = disps[i];
                known[nd.mID, nd.mAxis] = nd.mDisp;
                index[nd.mID, nd.mAxis] = 1;
            }
            mRefreshOptions = rd;
        }
        /// <summary>
        /// Start coordinate plus x[index] when the index entry is at most n, else plus known.
        /// Example: with n = 5, index[glob, 2] = 3 gives yo[glob] + x[3], while index 9 gives
        /// yo[glob] + known[glob, 2].
        /// </summary>
        internal void vertex(int glob, out double[] vx)
        {
            vx = new double[4];
            vx[1] = xo[glob];
            vx[2] = yo[glob];
            vx[3] = zo[glob];
            for (int j = 1; j <= 3; j++)
            {
                int t = index[glob, j];
                if (t <= n)
                    vx[j] = vx[j] + x[t];
                else
                    vx[j] = vx[j] + known[glob, j];
            }
        }
        internal List<StructNode> calcNodes()
        {
            double[] pt;
            List<StructNode> nodes = new List<StructNode>();
            for (int i = 1; i <= mNn; i++)
            {
                vertex(i, out pt);
                nodes.Add(new StructNode(i, new Point3d(pt[1], pt[2], pt[3])));
            }
            return nodes;
        }
        /// <summary>
        /// Same iteration as the base lbfgs, plus a redraw when mRedrawRate is non-zero and count
        /// is a multiple of it. count starts at 0, so the first iteration redraws. If mDrawResult
        /// returns false, the method returns with optimal false, leaving minor, f, x and g at the
        /// current step.
        /// </summary>
        internal override void lbfgs(int maxlist, int n, int maxminor, int maxls, out int minor, double maxnorm, double lstol, out double f, double[] x, double[] g, out bool optimal)
        {
            list_rec first = null, last = null;
            double[] d = new double[n + 1];
            double[] v = new double[n + 1];
            double[] w = new double[n + 1];
            minor = 1;

            objective(n, out f,  x, g);
            for (int i = 1; i <= n; i++)
                d[i] = -g[i];
            for (int i = 1; i <= n; i++)
            {
                v[i] = x[i];
                w[i] = g[i];
            }
            linesearch(n, maxls, lstol, ref f, x, g, d);
            for (int i = 1; i <= n; i++)
            {
                v[i] = x[i] - v[i];
                w[i] = g[i] - w[i];
            }
            create(out first, out last, n, v, w);
            int count = 0;
            while (minor < maxminor && NLP.norm(n, g) > maxnorm)
            {
                minor = minor + 1;
                direction(first, last, g, d, n);
                for (int i = 1; i <= n; i++)
                {
                    v[i] = x[i];
                    w[i] = g[i];
                }
                linesearch(n, maxls, lstol, ref f, x, g, d);
                for (int i = 1; i <= n; i++)
                {
                    v[i] = x[i] - v[i];
                    w[i] = g[i] - w[i];
                }
                if (minor > maxlist)
                    rotate(ref first, ref last, n, v, w);
                else
                    insert(first, out last, n, v, w);
          
                // A NaN coordinate prints a message and ends collection, and the callback still
                // receives the nodes gathered before it.
                if(mRefreshOptions.mRedrawRate != 0)
                {
                    if(count % mRefreshOptions.mRedrawRate == 0)
                    {
                        List<StructNode> nodes = new List<StructNode>(mNn);
                        for(int i = 1; i <= mNn; i++)
                        {
                            double[] pt;
                            vertex(i, out pt);
                            if (double.IsNaN(pt[1]) || double.IsNaN(pt[2]) || double.IsNaN(pt[3]))
                            {
                                valleBex.printMessage("Trouble!\n");
                                break;
                            }
                            nodes.Add(new StructNode(i, new  Point3d(pt[1], pt[2], pt[3])));
                        }
                        if (!mDrawResult(nodes))
                        {
                            optimal = false;
                            return;
                        }
                    }
                }
            count++;

            }
            optimal = (NLP.norm(n, g) <= maxnorm);
        }
        internal class NodeDisp
        {
            internal int mID, mAxis;
            internal double mDisp;
            internal NodeDisp(int ID, int Axis, double disp)
            {
                mID = ID;
                mAxis = Axis;
                mDisp = disp;
            }
        }
        /// <summary>
        /// A rate of 0 means the solver never redraws.
        /// </summary>
        internal class RefreshDisplay
        {
            internal bool mRefresh = true;
            internal int mRedrawRate = 10;
            /// <summary>
            /// Turning refresh off forces the rate to 0, whatever rate was entered.
            /// </summary>
            internal RefreshDisplay(int currRate, bool prompt)
            {
                mRedrawRate = currRate;
                if(prompt)
                    getOptions();
                if (!mRefresh)
                    mRedrawRate = 0;
            }
            /// <summary>
            /// The RedrawRate option appears only while refresh is on. Choosing an option or
            /// entering a number stores the value and prompts again by recursion. The result of the
            /// final prompt, such as Enter (allowed by AcceptNothing) or cancel, is returned.
            /// </summary>
            internal Rhino.Commands.Result getOptions()
            {
                Rhino.Input.Custom.OptionToggle option_refresh = new Rhino.Input.Custom.OptionToggle(mRefresh, "None", "Loop");
                Rhino.Input.Custom.OptionInteger option_rate = new Rhino.Input.Custom.OptionInteger(mRedrawRate);
                Rhino.Input.Custom.GetOption go = new Rhino.Input.Custom.GetOption();
                go.SetCommandPrompt("Refresh");
                int optionIndex_refresh = go.AddOptionToggle("Refresh", ref option_refresh);
                int optionIndex_rate = -1;
                if (mRefresh)
                    optionIndex_rate = go.AddOptionInteger("RedrawRate", ref option_rate, "Number of calculation iterations between redraw");
                go.AcceptNothing(true);
                Rhino.Input.GetResult res = go.Get();
                if (res == Rhino.Input.GetResult.Option)
                {
                    if (go.Option().Index == optionIndex_refresh)
                    {
                        mRefresh = option_refresh.CurrentValue;
                        return getOptions();
                    }
                    else if (go.Option().Index == optionIndex_rate)
                    {
                        mRedrawRate = option_rate.CurrentValue;
                        return getOptions();
                    }
                }
                else if (res == Rhino.Input.GetResult.Number)
                {
                    mRedrawRate = (int)go.Number();
                    return getOptions();
                }
                return go.CommandResult();
          
            }
        }
    }
    /// <summary>
    /// mMaxls is fixed at 20 regardless of the arguments, and mMaxmajor is raised to at least 1.
    /// </summary>
    internal class nlpParams
    {
        internal double mLstol, mMntol, mMnref, mDistTol;
        internal int mMaxminor, mMaxls, mMaxlist, mMaxmajor;
        internal nlpParams(double lstol, double mntol, double mnref, int maxlist, int maxmajor, double distTol)
        {
            mLstol = lstol;
            mMaxls = 20;
            mMntol = mntol;
            mMnref = mnref;
            mMaxlist = maxlist;
            mMaxmajor = Math.Max(1,maxmajor);
            mDistTol = distTol;
        }
    }
}
