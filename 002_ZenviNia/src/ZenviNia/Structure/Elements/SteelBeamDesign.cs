/*
 * Holds the steel-design settings of a beam as a StructObj: three lengths, a temperature, a grade,
 * two ratios and an exposure mode. Defaults are zero lengths, grade "GR43", ratios of 1 and full
 * exposure. The full constructor sets grade, ratios and exposure together, while the lengths and
 * temperature are set afterwards through their properties.
 */
using System.Diagnostics;

namespace ZenviNia.Structure.Elements
{
    public class SteelBeamDesign : StructObj
    {
        public enum Exposure { EXPO_ALL, EXPO_3SIDES_PROTECT, EXPO_3SIDES_UNPROTECT}
        public double Lyy { get { return mLyy; } set { mLyy = value; } }
        public double Lzz { get { return mLzz; } set { mLzz = value; } }
        public double Llt { get { return mLlt; } set { mLlt = value; } }
        public double Temperature { get { return mTemperature; } set { mTemperature = value; } }
        public bool CalculatedEffectiveLength { get { return mCalculatedEffectiveLength; } set { mCalculatedEffectiveLength = value; } }

        internal string Grade = "GR43";
        internal double AreaRatio = 1.0;
        internal double PlasticElasticRatio = 1;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double mLyy = 0;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double mLzz = 0;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double mLlt = 0;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double mTemperature;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool mCalculatedEffectiveLength = true;
        internal Exposure ExposureMode = Exposure.EXPO_ALL;
        public SteelBeamDesign() : base() { }
        public SteelBeamDesign(int id, string name) : base(id, name) { }
        /// <summary>
        /// This is the only constructor that sets grade, ratios and exposure; id and name go to the
        /// base StructObj.
        /// </summary>
        public SteelBeamDesign(int id, string name, string grade, double areaRatio, double plasticElastic, Exposure exposure) : base(id, name)
        {
            Grade = grade; AreaRatio = areaRatio; PlasticElasticRatio = plasticElastic; ExposureMode = exposure;
        }
    }
}
