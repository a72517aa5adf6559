using System;
using System.Xml.Linq;
using Rhino.Geometry;

namespace ZenviNia.Structure.Elements
{
    /// <summary> End release condition for a model element. </summary>  
    public class StructElementRelease  
    {
        /// <summary> Default Constructor, Build a release array with all degrees fixed </summary>  
        public StructElementRelease() { }
        /// <summary> Full constructor defining release conditions for each degree of freedom </summary>  
        /// <param name="x"> Boolean indicating if degree of freedom X is fixed or released </param>  
        /// <param name="y"> Boolean indicating if degree of freedom Y is fixed or released </param> 
        /// <param name="z"> Boolean indicating if degree of freedom Z is fixed or released </param>  
        /// <param name="xx"> Boolean indicating if degree of freedom XX is fixed or released </param>  
        /// <param name="yy"> Boolean indicating if degree of freedom YY is fixed or released </param> 
        /// <param name="zz"> Boolean indicating if degree of freedom ZZ is fixed or released </param>  
        public StructElementRelease(bool x, bool y, bool z, bool xx, bool yy, bool zz)
        {
            // True releases a degree and false fixes it. The fields default to false, so the
            // parameterless constructor fixes all six. Stiffness values are not parameters here
            // and stay NaN (undefined); Duplicate copies them separately.
            this.x = x; this.y = y; this.z = z;
            this.xx = xx; this.yy = yy; this.zz = zz;
        }
        /// <summary> Boolean indicating if degree of freedom X is released </summary>  
        public bool x = false;
        /// <summary> Boolean indicating if degree of freedom Y is released </summary>  
        public bool y = false;
        /// <summary> Boolean indicating if degree of freedom Z is released </summary>  
        public bool z = false;
        /// <summary> Boolean indicating if degree of freedom XX is released </summary>  
        public bool xx = false;
        /// <summary> Boolean indicating if degree of freedom YY is released </summary>  
        public bool yy = false;
        /// <summary> Boolean indicating if degree of freedom ZZ is released </summary>  
        public bool zz = false;

        /// <summary> Stiffness of degree of freedom X for partial rotational release </summary>  
        public double Sx = double.NaN;
        /// <summary> Stiffness of degree of freedom Y for partial rotational release </summary>  
        public double Sy = double.NaN;
        /// <summary> Stiffness of degree of freedom Z for partial rotational release </summary>  
        public double Sz = double.NaN;
        /// <summary> Stiffness of degree of freedom XX for partial rotational release </summary>  
        public double Sxx = double.NaN;
        /// <summary> Stiffness of degree of freedom YY for partial rotational release </summary>  
        public double Syy = double.NaN;
        /// <summary> Stiffness of degree of freedom ZZ for partial rotational release </summary>  
        public double Szz = double.NaN;

        /// <summary> creates a duplicate of this StructElementRelease object and returns it as new unconnected model object </summary>  
        /// <returns> A new duplicate model object </returns> 
        public StructElementRelease Duplicate() { return new StructElementRelease(x, y, z, xx, yy, zz) { Sx = Sx, Sy = Sy, Sz = Sz, Sxx = Sxx, Syy = Syy, Szz = Szz }; }
        /// <summary> Overriden string method </summary>  
        /// <returns> A string representation summarizing the release condition </returns>  
        public override string ToString() { return (x ? "1" : "0") + (y ? "1" : "0") + (z ? "1" : "0") + (xx ? "1" : "0") + (yy ? "1" : "0") + (zz ? "1" : "0"); }
        /// <summary> Returns an array of doubles representing the stiffness in each degree of freedom. Undefined stiffness gives zero </summary>  
        /// <returns> An Array of doubles representing stiffness per degree of freedom </returns>  
        public double[] getStiffness()
        {
            // Slots follow x, y, z, xx, yy, zz as indices 0 to 5. Unset slots keep the array
            // default of zero.
            double[] res = new double[6];
            // NaN marks an undefined stiffness and is written as zero, so callers cannot tell zero
            // from undefined. For example, setting only Syy = 500 gives {0, 0, 0, 0, 500, 0}.
            if (!double.IsNaN(Sx))
                res[0] = Sx;
            if (!double.IsNaN(Sy))
                res[1] = Sy;
            if (!double.IsNaN(Sz))
                res[2] = Sz;
            if (!double.IsNaN(Sxx))
                res[3] = Sxx;
            if (!double.IsNaN(Syy))
                res[4] = Syy;
            if (!double.IsNaN(Szz))
                res[5] = Szz;
            return res;
        }
    }
}
