/*
 * Minimizes a smooth function of n variables with quasi-Newton methods over 1-based arrays, where
 * slot 0 of every vector is unused. A subclass overrides objective to write f and the gradient g
 * at x. Each solver (lbfgs, mbfgs, bfgs) alternates two steps: it builds a search direction, then
 * calls linesearch, which leaves x, f and g at the accepted point. After each step the solvers
 * form s = x_new - x_old and y = g_new - g_old: lbfgs keeps these pairs in a ring of list_rec
 * nodes, mbfgs uses only the latest pair, and bfgs updates a packed dense matrix.
 */
using ZenviNia.Ifc;
using System;
using Rhino.Geometry;


namespace ZenviNia.Analysis
{
    internal class NLP
    {
        /// <summary>
        /// Infinity norm: the largest absolute value among v[1..n], skipping v[0]; n = 0 gives 0.
        /// Example: v = {_, 3, -7, 2} gives 7.
        /// </summary>
        internal static double norm(int n, double[] v)
        {
            double rtn = 0;
            for (int i = 1; i <= n; i++)
            {
                if (Math.Abs(v[i]) > rtn)
                    rtn = Math.Abs(v[i]);
            }
            return Math.Abs(rtn);
        }
        internal class Qnewton
        {
            private list_rec first = null, last = null;
            private double[] d, s, y;

            /// <summary>
            /// Called by every solver at each trial point; the base version only sets f to 0 and
            /// leaves g as passed.
            /// </summary>
            internal virtual void objective(int n, out double f, double[] x, double[] g)
            {
                f = 0;
            }
            /// <summary>
            /// Node of a circular doubly linked ring holding one correction pair: s is a step, y
            /// the matching gradient change, sy their dot product. alpha is scratch space that
            /// direction writes in its first pass and reads in its second.
            /// </summary>
            internal class list_rec
            {
                internal double alpha;
                internal double sy;
                internal double[] s, y;
                internal list_rec prev = null, next = null;
                internal list_rec(int n)
                {
                    s = new double[n + 1];
                    y = new double[n + 1];
                }
            }
            /// <summary>
            /// Returns the minimizer of the cubic matching values and slopes at a and b, or the
            /// midpoint when that cubic has no real minimizer or it falls outside [a, b]. A zero
            /// slope at either end returns that end, which also keeps dfaxdfb above zero below.
            /// Example: a = 0, b = 1, fa = fb = 0, dfa = -1, dfb = 1 (f = x² - x) gives z = 0,
            /// dfaxdfb = 1, s = 1, c = 1 and rtn = 1 - 2/4 = 0.5, the true minimum.
            /// </summary>
            internal double cubic(double a, double b, double fa, double fb, double dfa, double dfb)
            {
                if (dfa == 0)
                    return a;
                else if (dfb == 0)
                    return b;
                double z = 3 * (fa - fb) / (b - a) + dfa + dfb;
                double t = Math.Abs(z);
                // dfaxdfb is sqrt(|dfa·dfb|), built from two roots so the raw product is never
                // formed; s below is sqrt(z² - dfa·dfb), found by factoring out the larger of t
                // and dfaxdfb. With equal slope signs a negative radicand means no real minimizer,
                // hence the midpoint.
                double dfaxdfb = Math.Sqrt(Math.Abs(dfa)) * Math.Sqrt(Math.Abs(dfb));
                double ratio = Math.Pow(dfaxdfb / t, 2);
                double ratio2 = Math.Pow(t / dfaxdfb, 2);
                double s;
                if ((dfa < 0 && dfb > 0) || (dfa > 0 && dfb < 0))
                {
                    if (t >= dfaxdfb)
                        s = Math.Sqrt(1 + ratio) * t;
                    else
                        s = Math.Sqrt(1 + ratio2) * dfaxdfb;
                }
                else
                {
                    if (t >= dfaxdfb)
                        s = Math.Sqrt(1 - ratio) * t;
                    else
                        return (a + b) * 0.5;
                }
                // c equals s - z; for z > 0 it is rewritten as -dfa·dfb/(s + z), the same value
                // since s² - z² = -dfa·dfb, which avoids subtracting nearly equal numbers.
                double c;
                if (z > 0)
                    c = -dfa * dfb / (s + z);
                else
                    c = s - z;
                // A NaN result fails both comparisons and also falls to the midpoint.
                double rtn = b - (dfb + c) / (dfb - dfa + s + s) * (b - a);
                if (a <= rtn && rtn <= b)
                    return rtn;
                return (a + b) * 0.5;
            }
            /// <summary>
            /// f and g must hold the value and gradient at x on entry. Trial points are xa +
            /// step·d, with step 1 first. If d·g ≥ 0 (not a descent direction) nothing changes. A
            /// trial is accepted when f is no worse than both bracket ends and |d·g| ≤
            /// lstol·|starting slope|, or after maxls trials. x, f and g end at the last trial
            /// evaluated.
            /// </summary>
            internal void linesearch(int n, int maxls, double lstol, ref double f, double[] x, double[] g, double[] d)
            {
                int count;
                double fa, fb, dfa, dfb, dfz, z;
                
                double[] xa = new double[n + 1];

                for (int i = 1; i <= n; i++)
                    xa[i] = x[i];
                fa = f;
                dfa = 0;
                for (int i = 1; i <= n; i++)
                    dfa += d[i] * g[i];
                if (dfa >= 0)
                    return;
                double ftol = -lstol * dfa;
                for (int i = 1; i <= n; i++)
                    x[i] = xa[i] + d[i];
                objective(n, out fb, x, g);
                dfb = 0;
                for (int i = 1; i <= n; i++)
                    dfb += d[i] * g[i];
                double a = 0;
                double b = 1.0;
                // While the slope stays negative and f keeps falling, a moves to the old b and b
                // doubles (steps 1, 2, 4, 8, …), until the interval [a, b] brackets a minimum.
                while (dfb < 0 && fb < fa)
                {
                    a = b;
                    fa = fb;
                    dfa = dfb;
                    b = b + b;
                    for (int i = 1; i <= n; i++)
                        x[i] = xa[i] + b * d[i];
                    objective(n, out fb, x, g);
                    dfb = 0;
                    for (int i = 1; i <= n; i++)
                        dfb = dfb + d[i] * g[i];
                }
                // Each pass interpolates z inside [a, b], then replaces the end on the same side:
                // a negative slope at z means the minimum lies beyond it. count starts at 1, so at
                // most max(1, maxls) trials run.
                count = 1;
                while (true)
                {
                    z = cubic(a, b, fa, fb, dfa, dfb);
                    for (int i = 1; i <= n; i++)
                        x[i] = xa[i] + z * d[i];
                    objective(n, out f, x, g);
                    dfz = 0;
                    for (int i = 1; i <= n; i++)
                        dfz = dfz + d[i] * g[i];
                    if ((f <= fa && f <= fb && Math.Abs(dfz) <= ftol) || count >= maxls)
                        break;
                    count = count + 1;
                    if (dfz < 0)
                    {
                        a = z;
                        fa = f;
                        dfa = dfz;
                    }
                    else
                    {
                        b = z;
                        fb = f;
                        dfb = dfz;
                    }
                }
            }
        
            /// <summary>
            /// One-node ring linked to itself, so first and last are the same node; sy is cached
            /// because direction divides by it.
            /// </summary>
            internal void create(out list_rec first, out list_rec last, int n,double[] s,double[] y)
            {
                last = new list_rec(n);
                last.sy = 0;
                for (int i = 1; i <= n; i++)
                {
                    last.s[i] = s[i];
                    last.y[i] = y[i];
                    last.sy = last.sy + s[i] * y[i];
                }
                last.next = last;
                last.prev = last;
                first = last;
            }
            /// <summary>
            /// Links a new node between the current last (first.prev) and first, and returns it as
            /// the new last; first stays the oldest pair.
            /// </summary>
            internal void insert(list_rec first, out list_rec last, int n,double[] s,double[] y)
            {
                last = new list_rec(n);
                last.sy = 0;
                for (int i = 1; i <= n; i++)
                {
                    last.s[i] = s[i];
                    last.y[i] = y[i];
                    last.sy = last.sy + s[i] * y[i];
                }
                last.next = first;
                last.prev = first.prev;
                first.prev.next = last;
                first.prev = last;
            }
            /// <summary>
            /// Reuses the oldest node instead of allocating. Since last.next is first, advancing
            /// both makes the old first the new last; it is overwritten with the newest pair, and
            /// first moves to the next-oldest. The ring size is unchanged.
            /// </summary>
            internal void rotate(ref list_rec first, ref list_rec last, int n,double[] s,double[] y)
            {
                first = first.next;
                last = last.next;
                last.sy = 0;
                for (int i = 1; i <= n; i++)
                {
                    last.s[i] = s[i];
                    last.y[i] = y[i];
                    last.sy = last.sy + s[i] * y[i];
                }
            }
            /// <summary>
            /// L-BFGS two-loop recursion giving d = -H·g. The first loop runs from the newest pair
            /// (first.prev) back to first, storing alpha = s·q/sy and subtracting alpha·y. The
            /// result is scaled by s·y/y·y of the newest pair. The second loop runs oldest to
            /// newest, adding s·(alpha - y·r/sy). Every sy and the newest y must be non-zero.
            /// </summary>
            internal void direction(list_rec first, list_rec last, double[] g, double[] d, int n)
            {
                list_rec current;
                double tmp;
                for (int i = 1; i <= n; i++)
                    d[i] = g[i];
                current = first;
                do
                {
                    current = current.prev;
                    tmp = 0;
      
                    for (int i = 1; i <= n; i++)
                        tmp = tmp + current.s[i] * d[i];
                    current.alpha = tmp / current.sy;
                    for (int i = 1; i <= n; i++)
                        d[i] = d[i] - current.alpha * current.y[i];
                }
                while (current != first);
                tmp = 0;
                for (int i = 1; i <= n; i++)
                    tmp = tmp + Math.Pow(last.y[i], 2);
                tmp = last.sy / tmp;
                for (int i = 1; i <= n; i++)
                    d[i] = tmp * d[i];
                current = last;
                do
                {
                    current = current.next;
                    tmp = 0;
                    for (int i = 1; i <= n; i++)
                        tmp = tmp + current.y[i] * d[i];
                    tmp = current.alpha - tmp / current.sy;
                    for (int i = 1; i <= n; i++)
                        d[i] = d[i] + current.s[i] * tmp;
                }
                while (current != last);
                for (int i = 1; i <= n; i++)
                    d[i] = -d[i];


            }
            /// <summary>
            /// minor counts line searches, including the first steepest-descent step d = -g. The
            /// loop stops at maxminor or once the largest |g| is at most maxnorm, and optimal
            /// reports whether that gradient test holds.
            /// </summary>
            internal virtual  void  lbfgs(int maxlist, int n, int maxminor, int maxls, out int minor, double maxnorm, double lstol, out double f, double[] x, double[] g, out bool optimal)
            {
                list_rec first = null, last = null;
                double[] d = new double[n + 1];
                double[] s = new double[n + 1];
                double[] y = new double[n + 1];
                minor = 1;

                objective(n, out f, x, g);
                for (int i = 1; i <= n; i++)
                    d[i] = -g[i];
                for (int i = 1; i <= n; i++)
                {
                    s[i] = x[i];
                    y[i] = g[i];
                }
                linesearch(n, maxls, lstol, ref f, x, g, d);
                for (int i = 1; i <= n; i++)
                {
                    s[i] = x[i] - s[i];
                    y[i] = g[i] - y[i];
                }
                create(out first, out last, n, s, y);
                while (minor < maxminor && norm(n, g) > maxnorm)
                {
                    minor = minor + 1;
                    direction(first, last, g, d, n);
                    for (int i = 1; i <= n; i++)
                    {
                        s[i] = x[i];
                        y[i] = g[i];
                    }
                    linesearch(n, maxls, lstol, ref f, x, g, d);
                    for (int i = 1; i <= n; i++)
                    {
                        s[i] = x[i] - s[i];
                        y[i] = g[i] - y[i];
                    }
                    // The ring grows by insert until minor exceeds maxlist, then rotate overwrites
                    // the oldest pair, so it holds at most max(1, maxlist) pairs.
                    if (minor > maxlist)
                        rotate(ref first, ref last, n, s, y);
                    else
                        insert(first, out last, n, s, y);

                }
                optimal = (norm(n, g) <= maxnorm);
            }
            internal void mbfgs(int n, int maxminor, int maxls, out int minor, double maxnorm, double lstol, out double f, double[] x, double[] g, out bool optimal)
            {
                double sy, yy, sg, yg, omega, pi, phi;
                double[] d = new double[n + 1];
                double[] s = new double[n + 1];
                double[] y = new double[n + 1];
                minor = 1;
                objective(n, out f, x, g);
                for (int i = 1; i <= n; i++)
                    d[i] = -g[i];
                for (int i = 1; i <= n; i++)
                {
                    s[i] = x[i];
                    y[i] = g[i];
                }
                linesearch(n, maxls, lstol, ref f, x, g, d);
                for (int i = 1; i <= n; i++)
                {
                    s[i] = x[i] - s[i];
                    y[i] = g[i] - y[i];
                }
                while (minor < maxminor && norm(n, g) > maxnorm)
                {
                    sy = 0;
                    yy = 0;
                    sg = 0;
                    yg = 0;
                    for (int i = 1; i <= n; i++)
                    {
                        sy = sy + s[i] * y[i];
                        yy = yy + y[i] * y[i];
                        sg = sg + s[i] * g[i];
                        yg = yg + y[i] * g[i];
                    }
                    // Example: s = (1,0), y = (2,0), g = (4,0) give sy = 2, yy = 4, sg = 4, yg =
                    // 8, so pi = 0.5, phi = -2, omega = 1. Then d = (-2 + 2 - 2, 0) = (-2, 0), the
                    // Newton step for curvature 2.
                    pi = sy / yy;
                    phi = yg / yy - 2 * sg / sy;
                    omega = sg / yy;
                    minor = minor + 1;
                    for (int i = 1; i <= n; i++)
                        d[i] = phi * s[i] + omega * y[i] - pi * g[i];
                    for (int i = 1; i <= n; i++)
                    {
                        s[i] = x[i];
                        y[i] = g[i];
                    }
                    linesearch(n, maxls, lstol, ref f, x, g, d);
                    for (int i = 1; i <= n; i++)
                    {
                        s[i] = x[i] - s[i];
                        y[i] = g[i] - y[i];
                    }
                }
                optimal = (norm(n, g) <= maxnorm);
            }
            /// <summary>
            /// Packed 1-based index of entry (i, j), i ≥ j, of a symmetric matrix stored by
            /// diagonals. The main diagonal fills 1..n, the first subdiagonal n+1..2n-1, and so on.
            /// For n = 3: (1,1)=1, (3,3)=3, (2,1)=4, (3,2)=5, (3,1)=6. The product before /2 is
            /// always even.
            /// </summary>
            internal int pos(int n, int i, int j)
            {
                return (i - j) * (n + n + j - i + 1) / 2 + j;

            }
            /// <summary>
            /// Full BFGS on a dense inverse-Hessian estimate w stored packed (see pos) and started
            /// as the identity. Here y holds the step x_new - x_old and r the gradient change. Each
            /// iteration updates w from the latest pair, then sets u = -w·g before the line search;
            /// upper entries are read through their mirror (j, i).
            /// </summary>
            internal  void bfgs(int n, int maxminor, int maxls, out int minor, double maxnorm, double lstol, out double f, double[] x, double[] g, out bool optimal)
            {
                int i, j, iter;
                double sy, yy, yu, yr, uu;
                double[] u, r, swe, y;

                double[] w = new double[n * (n + 1) / 2 + 1];
                u = new double[n + 1];
                r = new double[n + 1];
                swe = new double[n + 1];
                y = new double[n + 1];
                minor = 1;
                for (i = 1; i <= n; i++)
                {
                    w[pos(n, i, i)] = 1;
                    for (j = i + 1; j <= n; j = j + 1)
                        w[pos(n, j, i)] = 0;
                }
                objective(n, out f, x, g);
                for (i = 1; i <= n; i++)
                    u[i] = -g[i];
                for (i = 1; i <= n; i++)
                {
                    y[i] = x[i];
                    r[i] = g[i];
                }
                linesearch(n, maxls, lstol, ref f, x, g, u);
                for (i = 1; i <= n; i++)
                {
                    y[i] = x[i] - y[i];
                    r[i] = g[i] - r[i];
                }
                while (minor < maxminor && norm(n, g) > maxnorm)
                {
                    for (i = 1; i <= n; i++)
                    {
                        sy = w[pos(n, i, i)] * r[i];
                        for (j = 1; j <= i - 1; j++)
                            sy = sy + w[pos(n, i, j)] * r[j];
                        for (j = i + 1; j <= n; j++)
                            sy = sy + w[pos(n, j, i)] * r[j];
                        swe[i] = sy;
                    }
                    yy = 0;
                    yu = 0;
                    for (i = 1; i <= n; i++)
                    {
                        yy = yy + y[i] * r[i];
                        yu = yu + r[i] * swe[i];
                    }

                    // yy = y·r and yu = r·w·r must be positive: yu is square-rooted and both are
                    // divisors. u = sqrt(yu)·(y/yy - swe/yu), where swe = w·r.
                    uu = Math.Sqrt(yu);
                    yr = uu / yy;
                    for (i = 1; i <= n; i++)
                        u[i] = yr * y[i] - swe[i] / uu;
                    // Updates only the lower triangle: w ← (yy/yu)(w - swe·sweᵀ/yu + u·uᵀ) +
                    // y·yᵀ/yy. Example with n = 1, w = 1, y = 1, r = 2: swe = 2, yy = 2, yu = 4
                    // and u = 0, so w = 0.5·0 + 0.5 = 0.5, the inverse of the curvature 2.
                    sy = yy / yu;
                    for (i = 1; i <= n; i++)
                    {
                        uu = swe[i] / yu;
                        yr = y[i] / yy;
                        for (j = 1; j <= i; j++)
                        {
                            iter = pos(n, i, j);
                            w[iter] = (w[iter] - uu * swe[j] + u[i] * u[j]) * sy + yr * y[j];
                        }
                    }
                    for (i = 1; i <= n; i++)
                    {
                        sy = w[pos(n, i, i)] * g[i];
                        for (j = 1; j <= i - 1; j++)
                            sy = sy + w[pos(n, i, j)] * g[j];
                        for (j = i + 1; j <= n; j++)
                            sy = sy + w[pos(n, j, i)] * g[j];
                        u[i] = -sy;
                    }

                    minor = minor + 1;
                    for (i = 1; i <= n; i++)
                    {
                        y[i] = x[i];
                        r[i] = g[i];
                    }
                    linesearch(n, maxls, lstol, ref f, x, g, u);
                    for (i = 1; i <= n; i++)
                    {
                        y[i] = x[i] - y[i];
                        r[i] = g[i] - r[i];
                    }
                }
                optimal = (norm(n, g) <= maxnorm);
            }
            }
    }
}
