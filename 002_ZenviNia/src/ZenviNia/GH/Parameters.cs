/*
 * Declares unit parameters and unit goo wrappers. Each Parameter class binds a Units enum to
 * ggEnumParam under a fixed Guid, and each GH_ class wraps a Units enum in GH_SSIEnum with a
 * default unit for its parameterless constructor. Stress and pressure share the Units.Stress enum
 * but stay separate types.
 */
using System;
using ZenviNia.Ifc;
using Grasshopper.Kernel;
using ZenviNia.Utility;

namespace ZenviNia.GH
{
    /// <summary>
    /// Like every parameter here, it uses the default base constructor, so the enum type name is
    /// the chunk name searched when reading saved items.
    /// </summary>
    public class ParameterForceUnit : ggEnumParam<Units.Force>
    {
        public ParameterForceUnit() : base() { }
        public override Guid ComponentGuid { get { return new Guid("C7773E08-7A48-4AB8-B9AB-8A803AAFBBA5"); } }
    }
    public class ParameterMomentUnit : ggEnumParam<Units.Moment>
    {
        public ParameterMomentUnit() : base() { }
        public override Guid ComponentGuid { get { return new Guid("DAE88DD1-2A79-4D55-8339-D57BC08CAC3F"); } }
    }
    public class ParameterForcePerLength : ggEnumParam<Units.ForcePerLength>
    {
        public ParameterForcePerLength() : base() { }
        public override Guid ComponentGuid { get { return new Guid("7C9E85AC-7CAD-4BBD-BFB6-0C75F221F796"); } }
    }
    public class ParameterStress : ggEnumParam<Units.Stress>
    {
        public ParameterStress() : base() { }
        public override Guid ComponentGuid { get { return new Guid("20FBB5AB-3A7B-4437-8719-A5FE5F101C15"); } }
    }
    /// <summary>
    /// Uses the same enum as ParameterStress; only the Guid differs, and saved files bind to one or
    /// the other by that Guid.
    /// </summary>
    public class ParameterPressure : ggEnumParam<Units.Stress>
    {
        public ParameterPressure() : base() { }
        public override Guid ComponentGuid { get { return new Guid("15A17E1E-705B-4696-B10F-D333F485FDE3"); } }
    }

    public class ParameterMass : ggEnumParam<Units.Mass>
    {
        public ParameterMass() : base() { }
        public override Guid ComponentGuid { get { return new Guid("CCCF0869-81A3-4E59-9C92-8F8EC1220C73"); } }

    }

    /// <summary>
    /// Defaults to kilonewtons per metre when created without a value.
    /// </summary>
    public class GH_ForcePerLength : GH_SSIEnum<Units.ForcePerLength>
    {
        public GH_ForcePerLength() : base(Units.ForcePerLength.KiloNewtonPerMetre) { }
        public GH_ForcePerLength(Units.ForcePerLength V) : base(V) { }
    }
    public class GH_Stress : GH_SSIEnum<Units.Stress>
    {
        /// <summary>
        /// Defaults to kilopascals when created without a value.
        /// </summary>
        public GH_Stress() : base(Units.Stress.KiloPascal) { }
        public GH_Stress(Units.Stress V) : base(V) { }
    }
    /// <summary>
    /// Repeats GH_Stress's enum and kilopascal default as a separate type.
    /// </summary>
    public class GH_Pressure : GH_SSIEnum<Units.Stress>
    {
        public GH_Pressure() : base(Units.Stress.KiloPascal) { }
        public GH_Pressure(Units.Stress V) : base(V) { }
    }

    public class GH_ForceUnit : GH_SSIEnum<Units.Force>
    {
        /// <summary>
        /// Defaults to kilonewtons when created without a value.
        /// </summary>
        public GH_ForceUnit() : base(Units.Force.KiloNewton) { }
        public GH_ForceUnit(Units.Force V) : base(V) { }
    }

    public class GH_MomentUnit : GH_SSIEnum<Units.Moment>
    {
        /// <summary>
        /// Defaults to kilonewton-metres when created without a value.
        /// </summary>
        public GH_MomentUnit() : base(Units.Moment.KiloNewtonMetre) { }
        public GH_MomentUnit(Units.Moment V) : base(V) { }
    }

    public class GH_MassUnit : GH_SSIEnum<Units.Mass>
    {
        /// <summary>
        /// Defaults to kilograms when created without a value.
        /// </summary>
        public GH_MassUnit() : base(Units.Mass.Kilogram) { }
        public GH_MassUnit(Units.Mass V) : base(V) { }
    }

}
