/*
 * Base class of structural models. Each instance takes the next value of a static counter as its
 * ModelId, sets default length and angle tolerances, and starts with unit scale factors. It
 * creates its StructureIndex database with a back reference to itself, resets it, and then sets
 * its point tolerance to the given value. A section catalogue is shared by all models and created
 * on first use, and a nested registry holds dictionaries of IFC materials, profiles, element
 * types, styles and groups.
 */
using System;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;
using Grasshopper.Kernel;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.DocObjects.Tables;
using Grasshopper.Kernel.Types;
using System.Xml.XPath;
using ZenviNia.Ifc;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using ZenviNia.SectionCatalogue;
using ZenviNia.Structure.Elements;
using Rhino.Display;

namespace ZenviNia.Structure
{
    public class StructureModel
    {
        /// <summary>
        /// Static, so ids increase across all models created in the process, and because of the
        /// post-increment the first model gets 0.
        /// </summary>
        static ulong modelCounter;
        internal double CosAngleTolerance, LengthTolerance, AngleTolerance;
        internal ulong ModelId;
        public class ScaleFactors
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private double mLengthScale = 1.0, mForceScale = 1.0, mMassScale = 1.0, mTimeScale = 1.0, mTemperatureScale = 1.0;
            internal double LengthScale { get => mLengthScale; set => mLengthScale = value; }
            internal double ForceScale { get => mForceScale; set => mForceScale = value; }
            internal double MassScale { get => mMassScale; set => mMassScale = value; }
            internal double TimeScale { get => mTimeScale; set => mTimeScale = value; }
            internal double TemperatureScale { get => mTemperatureScale; set => mTemperatureScale = value; }
        }
        internal ScaleFactors Scale;
        internal StructureIndex Database;
        internal StructureIndex mDatabase => Database;
        private static ZenviNia.SectionCatalogue.StructCatalogueCollection catalogue;
        public static void resetCatalogue()
        { catalogue = new SectionCatalogue.StructCatalogueCollection(); }
        /// <summary>
        /// Created lazily on first read. resetCatalogue replaces it with a new instance, which
        /// affects every model.
        /// </summary>
        public static SectionCatalogue.StructCatalogueCollection mCatalogue { get { if (catalogue == null) catalogue = new SectionCatalogue.StructCatalogueCollection(); return catalogue; } }
        internal StructureModel(double s)
        {
            // The cosine of 0.0174532925 rad, which is one degree (π/180). The angle tolerance
            // below is 0.0872664626 rad, which is five degrees.
            CosAngleTolerance = System.Math.Cos(0.017453292519943295);
            LengthTolerance = 0.001;
            AngleTolerance = 0.08726646259971647;
            ModelId = modelCounter++;
            Scale = new ScaleFactors();
            Database = new StructureIndex(this);
            // The arrays are reset before the point tolerance is stored, so the database ends
            // construction holding s.
            Database.ResetArrays(false);
            Database.PointTolerance = s;
        }
        
        internal class IfcRegistry
        {
            /// <summary>
            /// Materials are keyed by a name string, while every other table is keyed by an int.
            /// </summary>
            internal Dictionary<string, IfcMaterial> Materials = new Dictionary<string, IfcMaterial>();
            internal Dictionary<int, IfcMaterialProfileSet> MaterialProfileSets = new Dictionary<int, IfcMaterialProfileSet>();
            internal Dictionary<int, IfcMaterialProfile> MaterialProfiles = new Dictionary<int, IfcMaterialProfile>();
            internal Dictionary<int, IfcSlabType> SlabTypes = new Dictionary<int, IfcSlabType>();
            internal Dictionary<int, IfcWallType> WallTypes = new Dictionary<int, IfcWallType>();
            internal Dictionary<int, IfcColumnType> ColumnTypes = new Dictionary<int, IfcColumnType>();
            internal Dictionary<int, IfcBeamType> BeamTypes = new Dictionary<int, IfcBeamType>();
            internal Dictionary<int, IfcMemberType> MemberTypes = new Dictionary<int, IfcMemberType>();
            internal Dictionary<int, IfcStyleAssignmentSelect> StyleAssignments = new Dictionary<int, IfcStyleAssignmentSelect>();
            internal Dictionary<int, IfcGroup> Groups = new Dictionary<int, IfcGroup>();
        }
    }
}
