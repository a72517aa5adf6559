/*
 * Wraps three inflation numbers in a Grasshopper goo so they can pass between components. The
 * parameterless constructors fill in the defaults 1000, 0.25 and 0. The settings component builds
 * the values, and the goo carries them on its output.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System;
using Rhino.Geometry;
using Grasshopper;
using Grasshopper.Kernel.Data;

class InflateParams
{
    public double Stress;
    public double Ratio;
    public double Density;
    
    public InflateParams()
    {
        Stress = 1000.0;
        Ratio = 0.25;
        Density = 0;
    }
    /// <summary>
    /// Arguments map in order to Stress, Ratio and Density. The settings component passes its
    /// unit-scaled decay time, Poisson ratio and unit-scaled pressure adjustment into these slots.
    /// </summary>
    public InflateParams(double _dt, double _p, double _ap)
    {
        Stress = _dt;
        Ratio = _p;
        Density = _ap;
    }
}
class InflateParamsGoo : GH_Goo<InflateParams>
{
    public InflateParamsGoo()
      : base(new InflateParams())
    {
    }
    internal InflateParamsGoo(InflateParams _ip)
    {
        this.Value = _ip;
    } 
    /// <summary>
    /// Assigns the same InflateParams reference, so Duplicate returns a new goo that shares one
    /// parameter object with the original.
    /// </summary>
    internal InflateParamsGoo(InflateParamsGoo gp)
    {
        this.Value = gp.Value;
    }
    /// <summary>
    /// No conversions are offered: for every target type the target is set to default(T) and false
    /// is returned.
    /// </summary>
    public override bool CastTo<T>(ref T target)
    {
        target = default(T);
        return false;
    }
    public override string ToString()
    {
        return this.Value != null ? this.Value.ToString() : "";
    }

    public override IGH_Goo Duplicate()
    {
        return new InflateParamsGoo(this);
    }

    public override bool IsValid
    {
        get { return this.Value != null; }
    }
    public override string TypeDescription
    {
        get { return "Inflation Parameters"; }
    }
    public override string TypeName
    {
        get { return "IParams"; }
    }
    public override bool Read(GH_IO.Serialization.GH_IReader gi)
    {
        return false;
    }
    public override bool Write(GH_IO.Serialization.GH_IWriter gi)
    {
        GH_IO.Serialization.GH_IWriter gl = gi.CreateChunk("InflationParams");
        gl.SetString("String", this.ToString());
        return true;
    }
}
