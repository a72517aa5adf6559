/*
 * Defines material records for the structural model. A base class holds elastic, thermal, density,
 * damping and strength values, an isotropic subclass can be read from an "IL" text record, and a
 * fabric subclass stores separate Ex and Ey moduli. Constructors chain into the base one, which
 * derives the shear modulus from E and ν when no positive G is given. Static helpers turn strings
 * into materials, map common material names to short standard names, and list the material type
 * names.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Rhino;
using Rhino.Geometry;
using Grasshopper.Kernel;
using Rhino.DocObjects;
using Rhino.Display;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace ZenviNia.Structure
{
    public class StructMaterial : StructObj
    {
        internal double ElasticModulus, ShearModulus, DensityValue, ThermalValue, UltimateStrength, HardeningModulus, HardeningExponent;
        internal string DescriptionText;
        internal double YieldStrength = 0; // Yield Stress

        public double E { get { return ElasticModulus; } set { ElasticModulus = value; } }
        public double ν { get { return PoissonValue; } set { PoissonValue = value; } }
        public double G { get { return ShearModulus; } set { ShearModulus = value; } }
        public double ρ { get { return DensityValue; } set { DensityValue = value; } }
        public double α { get { return ThermalValue; } set { ThermalValue = value; } }
        /// <summary>Current Yield Stress</summary>
        public double Fy { get { return YieldStrength; } set { YieldStrength = value; } }
        public double DampingRatio { get { return DampingValue; } set { DampingValue = value; } }
        public string Description{ get { return DescriptionText; } set { DescriptionText = value; } }
        public bool IsCatalouge = false;

        public enum MaterialTypes { STEEL, CONCRETE, ALUMINIUM, GLASS, TIMBER, UNDEF, FRP, REBAR};
        internal MaterialTypes MaterialType = MaterialTypes.UNDEF;
        public enum StandardMaterials { STEEL, CONC_SHORT, CONC_LONG, ALUMINIUM, GLASS, TIMBER};
        /// <summary>
        /// Poisson's ratio starts at 0.3 for every constructor that does not pass ν, including the
        /// catalogue constructor.
        /// </summary>
        internal double PoissonValue = 0.3;
        internal double DampingValue = 0;
#region Constructors
        public StructMaterial() : base() { }
        public StructMaterial(int id, string name) : base(id, name) { }
        /// <summary>
        /// Catalogue materials get only a label (the enum name, e.g. "CONC_SHORT") and the
        /// catalogue flag, so E, G and ρ stay 0 here.
        /// </summary>
        public StructMaterial(StructMaterial.StandardMaterials type)
        {
            label = type.ToString();
            IsCatalouge = true;
        }
        public StructMaterial(int id, string Name, double E, double ν, double G, double ρ, double α, double DampingRatio) : base(id, Name)
        {
            ElasticModulus = E;
            PoissonValue = ν;
            // A G of zero or less means the value is derived from isotropic elasticity: G = E /
            // (2(1 + ν)). With E = 2.05e11 and ν = 0.3 this gives 2.05e11 / 2.6 ≈ 7.8846e10, the
            // value Default passes explicitly.
            if (G > 0)
                ShearModulus = G;
            else
                ShearModulus = E / (2 * (1 + ν));
            DensityValue = ρ;
            ThermalValue = α;
            DampingValue = DampingRatio;
        }
        #endregion
        public static StructMaterial Default()
        {
            // Arguments are id, name, E, ν, G, ρ, α, yield, ultimate, hardening modulus, hardening
            // exponent and damping, and the last five are zero here.
            return new StructMaterialElasticIso(0, "Untitled", 2.05e11, 0.3, 7.8846153846e+10, 7850, 0.000012, 0, 0, 0, 0, 0);
        }

        public static StructMaterial Parse(string str)
        { List<string> arrText = getFields(str); return parseFields( arrText); }
        public static StructMaterial parseFields( List<string> arrText)
        {
            if (arrText != null)
            {
                int i = 0;
                string c = TextParser.ExtractSuffixNumber(arrText[0], ref i);
                return null;
            }
            return null;
        }

        internal static string[] GetMaterialTypeNames()
        { return Enum.GetNames(typeof(StructMaterial.MaterialTypes)); }
        /// <summary>
        /// A purely numeric string becomes the material id, so "12" yields id 12 labelled "Library
        /// - 12". Any other string, including null, gives an unnumbered default material.
        /// </summary>
        internal static StructMaterial CreateMaterial(string str)
        {
            int resInt=0;
            if (int.TryParse(str, out resInt))
                return new StructMaterial(resInt, "Library - " + str);
            return new StructMaterial();
        }
        /// <summary>
        /// Matching ignores case, and each standard name accepts two spellings, so "structural
        /// steel" returns "Steel". A string that matches nothing comes back unchanged, so "Oak"
        /// stays "Oak".
        /// </summary>
        internal static string MapStandardName(string str)
        {
            if (string.Compare("Unobtainium", str, true) == 0 || string.Compare("Undefined", str, true) == 0)
                return "Undef";
            if (string.Compare("Structural Steel", str, true) == 0 || string.Compare("Steel", str, true) == 0)
                return "Steel";
            if (string.Compare("Reinforced Concrete", str, true) == 0 || string.Compare("Concrete", str, true) == 0)
                return "Concrete";
            if (string.Compare("Structural Aluminium", str, true) == 0 || string.Compare("Al", str, true) == 0)
                return "Aluminium";
            if (string.Compare("Tempered Glass", str, true) == 0 || string.Compare("Glass", str, true) == 0)
                return "Glass";
            // This test is the reverse of the ones above: any name that is neither timber spelling
            // returns here unchanged, and only those two spellings reach the "Timber" return.
            if (string.Compare("Timber", str, true) != 0 && string.Compare("Typical Timber", str, true) != 0)
                return str;
            return "Timber";
        }
        public override string ToString()
        { return label; }
    }

    public class StructMaterialElasticIso : StructMaterial
    {
        public StructMaterialElasticIso() : base() { }
        internal StructMaterialElasticIso(int id) : base(id, "") { }
        public StructMaterialElasticIso(int id, string Name, double E, double ν, double G, double ρ, double α, double DampingRatio) : base(id, Name, E, ν, G, ρ, α, DampingRatio) { }
        /// <summary>
        /// This overload takes ρ and α before G, puts them back into the base order, and then sets
        /// the material type.
        /// </summary>
        public StructMaterialElasticIso(int id, string name, MaterialTypes type, double E, double ν, double ρ, double α, double G, double DampingRatio) : this(id, name, E, ν, G, ρ, α, DampingRatio) { MaterialType = type; }
        public StructMaterialElasticIso(int id, string Name, double E, double ν, double G, double ρ, double α, double Yield, double Ultimate, double Eh, double β, double Damp) : this(id, Name, E, ν, G, ρ, α, Damp) { HardeningModulus = Eh; HardeningExponent = β; YieldStrength = Yield; UltimateStrength = Ultimate; }

        internal static StructMaterialElasticIso Parse(string str)
        { List<string> arrText = getFields(str); return ParseElasticIso(arrText); }
        /// <summary>
        /// The first field, cut at TextParser's marker, must read "IL" in any case, or null is
        /// returned. The fields then map as 1 id, 2 description, 3 name, 4–8 E, ν, G, ρ, α, 9
        /// yield, 10 ultimate, 11 hardening modulus, 12 hardening exponent and 13 damping, so a
        /// matching record needs at least 14 fields. Numbers are read with
        /// valleBex.CurrentNumberFormat.
        /// </summary>
        internal static StructMaterialElasticIso ParseElasticIso(List<string> arrText)
        {
            if (arrText != null)
            {
                // The do/while(false) block exists only so that break can jump to the null return.
                do
                {
                    string text = TextParser.TruncateAtMarker(arrText[0]);
                    if (string.Compare(text, "IL", true) != 0)
                        break;

                    return new StructMaterialElasticIso(int.Parse(arrText[1]),  arrText[3], double.Parse(arrText[4], valleBex.CurrentNumberFormat),
                        double.Parse(arrText[5], valleBex.CurrentNumberFormat), double.Parse(arrText[6], valleBex.CurrentNumberFormat), double.Parse(arrText[7], valleBex.CurrentNumberFormat), double.Parse(arrText[8], valleBex.CurrentNumberFormat),
                        double.Parse(arrText[9], valleBex.CurrentNumberFormat),  double.Parse(arrText[10], valleBex.CurrentNumberFormat), double.Parse(arrText[11], valleBex.CurrentNumberFormat),double.Parse(arrText[12], valleBex.CurrentNumberFormat), double.Parse(arrText[13], valleBex.CurrentNumberFormat)
                        ) { DescriptionText=arrText[2] };
                }
                while (false);
                return null;
            }
            return null;
        }
    }
    public class StructMaterialFabric : StructMaterial
    {
        internal double ExModulus, EyModulus;
        private bool compressionEnabled = false;

        public StructMaterialFabric() : base() { }
        /// <summary>
        /// Fields are assigned directly rather than through the base constructor, so G is stored
        /// exactly as given and is never derived from E and ν.
        /// </summary>
        public StructMaterialFabric(int id, string Name, double Ex, double Ey, double ν, double G, bool compression)
        {
            objectId = id;
            label = Name;
            ExModulus = Ex;
            EyModulus = Ey;
            PoissonValue = ν;
            ShearModulus = G;
            compressionEnabled = compression;
        }
    }
}
