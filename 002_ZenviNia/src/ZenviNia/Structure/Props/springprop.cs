using Rhino.Geometry;
using Rhino.Geometry.Collections;
using System;
using System.Drawing;
using ZenviNia.Structure.Elements;
using System.Collections.Generic ;
namespace ZenviNia.Structure.Props
{
    /// <summary>Spring Matrix Class</summary>
    public class StructSpringMatrix : StructObj
    {
        /// <summary>Constructor</summary>
        public StructSpringMatrix()
        {

        }
        /// <summary>Constructor</summary>
        /// <param name="id">Spring(Model) ID</param>
        /// <param name="name">Spring(Model) Name</param>
        public StructSpringMatrix(int id, string name) : base(id, name)
        {
        }
        internal static StructSpringMatrix Parse(string str)
        {
            return ParseMatrix(getFields(str));
        }
        /// <summary>
        /// The loop runs at most once: every path either breaks or returns. A null field list gives
        /// null.
        /// </summary>
        internal static StructSpringMatrix ParseMatrix(List<string> arrText)
        {
            for (; ; )
            {
                if (arrText == null)
                    break;
                // Field 0 is the record keyword. A record of another kind gives null instead of a
                // partly filled matrix.
                switch (TextParser.TruncateAtMarker(arrText[0]))
                {
                    case var expression when string.Compare(expression, StringTable.nqc(802), true) == 0:
                        // Field 1 is the ID and field 2 the name. Here int.Parse throws on a bad
                        // ID, unlike the stiffness fields below.
                        StructSpringMatrix m = new StructSpringMatrix(int.Parse(arrText[1]), arrText[2]);
                        // The next 21 fields are the upper triangle of a 6x6 matrix in row order:
                        // 6+5+4+3+2+1 = 21, which fills fields 3 to 23. A record needs at least 24
                        // fields or indexing throws.
                        double.TryParse(arrText[3], out m.K11);
                        // TryParse sets the term to 0 when the text is not a number, so a bad
                        // field reads as zero stiffness with no error.
                        double.TryParse(arrText[4], out m.K12);
                        double.TryParse(arrText[5], out m.K13);
                        double.TryParse(arrText[6], out m.K14);
                        double.TryParse(arrText[7], out m.K15);
                        double.TryParse(arrText[8], out m.K16);
                        double.TryParse(arrText[9], out m.K22);
                        double.TryParse(arrText[10], out m.K23);
                        double.TryParse(arrText[11], out m.K24);
                        double.TryParse(arrText[12], out m.K25);
                        double.TryParse(arrText[13], out m.K26);
                        double.TryParse(arrText[14], out m.K33);
                        double.TryParse(arrText[15], out m.K34);
                        double.TryParse(arrText[16], out m.K35);
                        double.TryParse(arrText[17], out m.K36);
                        double.TryParse(arrText[18], out m.K44);
                        double.TryParse(arrText[19], out m.K45);
                        double.TryParse(arrText[20], out m.K46);
                        double.TryParse(arrText[21], out m.K55);
                        double.TryParse(arrText[22], out m.K56);
                        double.TryParse(arrText[23], out m.K66);
                        return m;
                    default:
                        return null;
                }
            }
            return null;
        }
        /// <summary>6x6 Spring matrix factors (upper triangle)</summary>
        public double K11 = 0, K12 = 0, K13 = 0, K14 = 0, K15 = 0, K16 = 0, K22 = 0, K23 = 0, K24 = 0,
            K25 = 0, K26 = 0, K33 = 0, K34 = 0, K35 = 0, K36 = 0, K44 = 0, K45 = 0, K46 = 0, K55 = 0, K56 = 0, K66 = 0;
    }
    /// <summary>Class that represents Spring Section SPRING</summary>
    public class StructPropSpring : StructProp
    {
        /// <summary>Spring types</summary>
        public enum TYPE
        {
            /// <summary>current translational flexibility type</summary>
            TRAN,
            /// <summary>currently unsupported</summary>
            ROTN,
            /// <summary>linear for 6 degrees of freedom</summary>
            MATRIX,
            /// <summary>linear tension only</summary>
            TENSION,
            /// <summary>linear compression only</summary>
            COMPRESSION,
            /// <summary>hold two object at the same displacement</summary>
            CONNECTOR,
            /// <summary>positive or negative lockup with stiffness</summary>
            LOCKUP,
            /// <summary>non linear stiffness based on force</summary>
            SPRING,
            /// <summary>viscous damping based on velocity</summary>
            DAMPER,
            /// <summary>holds until force exceeds plastic deformation</summary>
            FRICTION,
            /// <summary>various seismic stiffness types</summary>
            GENERAL,
            /// <summary>comilix resisting axial only but stiffness given with motion</summary>
            AXIAL
        }
        internal int Axis;
        internal TYPE SpringType;
        internal int CurveX, CurveY, CurveZ, CurveXX, CurveYY, CurveZZ;
        /// <summary>X Stiffness (kN/m)</summary>
        public double mStiffX;
        /// <summary>Y Stiffness (kN/m)</summary>
        public double mStiffY;
        /// <summary>Z Stiffness (kN/m)</summary>
        public double mStiffZ;
        /// <summary>XX Stiffness (kN/m/m)</summary>
        public double mStiffXX;
        /// <summary>YY Stiffness (kN/m/m)</summary>
        public double mStiffYY;
        /// <summary>ZZ Stiffness (kN/m/m)</summary>
        public double mStiffZZ;
        /// <summary>Damping (kN/(m/s))</summary>
        public double mDamping;
        /// <summary>
        /// These are the positive and negative deformation limits, set only by the lockup
        /// constructor.
        /// </summary>
        internal double PosLockUp, NegLockUp;
        /// <summary>
        /// Used only by the MATRIX spring type; it refers to a StructSpringMatrix by its ID.
        /// </summary>
        internal int MatrixId = 0;
        /// <summary>Compression type flag</summary>
        public enum AXIALTYPE
        {
            /// <summary>axial</summary>
            AXIAL,
            /// <summary>tension only</summary>
            TENSION,
            /// <summary>compression only</summary>
            COMPRESSION
        };
        /// <summary>Constructor</summary>
        public StructPropSpring()
        {

        }
        /// <summary>Constructor</summary>
        /// <param name="id">Spring Section(Model) ID</param>
        /// <param name="name">Spring Section(Model) Name</param>
        public StructPropSpring(int id, string name) : base(id, name)
        {
        }
        /// <summary>Constructor</summary>
        /// <param name="id">Spring Section(Model) ID</param>
        /// <param name="name">Spring Section(Model) Name</param>
        /// <param name="col">Spring Section color</param>
        /// <param name="axis">Compression Flag</param>
        /// <param name="type"> Tension Or Compression</param>
        /// <param name="stiff">Stiffness (kN/m)</param>
        /// <param name="damping">Damping (kN/(m/s))</param>
        public StructPropSpring(int id, string name, Color col, int axis, TYPE type, double stiff, double damping) : base(id, name)
        {
            colour = col;
            Axis = axis;
            SpringType = type;
            // A single stiffness is stored only in the X translational term.
            mStiffX = stiff;
            mDamping = damping;
        }
        /// <summary>Constructor</summary>
        /// <param name="id">Spring Section(Model) ID</param>
        /// <param name="name">Spring Section(Model) Name</param>
        /// <param name="col">Spring Section color</param>
        /// <param name="axis">Compression Flag</param>
        /// <param name="type">Lockup Type</param>
        /// <param name="posLockUp">Positive deformation limit (m)</param>
        /// <param name="negLockUp">Negative deformation limit</param>
        /// <param name="stiff">Stiffness (kN/m)</param>
        /// <param name="damping">Damping (kN/(m/s))</param>
        public StructPropSpring(int id, string name, Color col, int axis, TYPE type, double posLockUp, double negLockUp, double stiff, double damping) : base(id, name)
        {
            colour = col;
            Axis = axis;
            SpringType = type;
            PosLockUp = posLockUp;
            NegLockUp = negLockUp;
            mStiffX = stiff;
            mDamping = damping;
        }
        /// <summary>Constructor</summary>
        /// <param name="id">Spring Section(Model) ID</param>
        /// <param name="name">Spring Section(Model) Name</param>
        /// <param name="col">Spring Section color</param>
        /// <param name="axis">Compression Flag</param>
        /// <param name="type">General Type</param>
        /// <param name="stiff_x">X Stiffness (kN/m)</param>
        /// <param name="curve_x">X Stiffness Type</param>
        /// <param name="stiff_y">Y Stiffness (kN/m)</param>
        /// <param name="curve_y">Y Stiffness Type</param>
        /// <param name="stiff_z">Z Stiffness (kN/m)</param>
        /// <param name="curve_z">Z Stiffness Type</param>
        /// <param name="stiff_xx">XX Stiffness (kN/m/m)</param>
        /// <param name="curve_xx">XX Stiffness Type</param>
        /// <param name="stiff_yy">YY Stiffness (kN/m/m)</param>
        /// <param name="curve_yy">YY Stiffness Type</param>
        /// <param name="stiff_zz">ZZ Stiffness (kN/m/m)</param>
        /// <param name="curve_zz">ZZ Stiffness Type</param>
        /// <param name="damping">Damping (kN/(m/s))</param>
        public StructPropSpring(int id, string name, Color col, int axis, TYPE type, double stiff_x, int curve_x, double stiff_y, int curve_y, double stiff_z, int curve_z, double stiff_xx, int curve_xx, double stiff_yy, int curve_yy, double stiff_zz, int curve_zz, double damping) : base(id, name)
        {
            colour = col;
            Axis = axis;
            SpringType = type;
            CurveX = curve_x;
            mStiffX = stiff_x;
            CurveY = curve_y;
            mStiffY = stiff_y;
            CurveZ = curve_z;
            mStiffZ = stiff_z;
            CurveXX = curve_xx;
            mStiffXX = stiff_xx;
            CurveYY = curve_yy;
            mStiffYY = stiff_yy;
            CurveZZ = curve_zz;
            mStiffZZ = stiff_zz;
            mDamping = damping;
        }
        /// <summary>Constructor</summary>
        /// <param name="id">Spring Section(Model) ID</param>
        /// <param name="name">Spring Section(Model) Name</param>
        /// <param name="col">Spring Section color</param>
        /// <param name="axis">Compression Flag</param>
        /// <param name="translation">True for translation, false for rotation</param>
        /// <param name="curve_x">X Stiffness Type</param>
        /// <param name="stiff_x">X Stiffness (kN/m)</param>
        /// <param name="curve_y">Y Stiffness Type</param>
        /// <param name="stiff_y">Y Stiffness (kN/m)</param>
        /// <param name="curve_z">Z Stiffness Type</param>
        /// <param name="stiff_z">Z Stiffness (kN/m)</param>
        /// <param name="damping">Damping (kN/(m/s))</param>
        public StructPropSpring(int id, string name, Color col, int axis, bool translation, int curve_x, double stiff_x, int curve_y, double stiff_y, int curve_z, double stiff_z, double damping) : base(id, name)
        {
            colour = col;
            Axis = axis;
            // One curve/stiffness triple fills either the translational set (X, Y, Z) or the
            // rotational set (XX, YY, ZZ), chosen by the flag; the other set is left at zero.
            SpringType = translation ? TYPE.TRAN : TYPE.ROTN;
            if (translation)
            {
                CurveX = curve_x;
                mStiffX = stiff_x;
                CurveY = curve_y;
                mStiffY = stiff_y;
                CurveZ = curve_z;
                mStiffZ = stiff_z;
            }
            else
            {
                CurveXX = curve_x;
                mStiffXX = stiff_x;
                CurveYY = curve_y;
                mStiffYY = stiff_y;
                CurveZZ = curve_z;
                mStiffZZ = stiff_z;
            }
            mDamping = damping;
        }
        /// <summary>Constructor</summary>
        /// <param name="id">Spring Section(Model) ID</param>
        /// <param name="name">Spring Section(Model) Name</param>
        /// <param name="col">Spring Section color</param>
        /// <param name="axis">Compression Flag</param>
        /// <param name="matrix">Spring Matrix</param>
        /// <param name="damping">Damping (kN/(m/s))</param>
        public StructPropSpring(int id, string name, Color col, int axis, StructSpringMatrix matrix, double damping) : base(id, name)
        {
            colour = col;
            Axis = axis;
            // Only the matrix ID is kept, not the matrix object. Passing null throws here.
            MatrixId = matrix.ID;
            SpringType = TYPE.MATRIX;
            mDamping = damping;
        }
        internal static StructPropSpring Parse(string str)
        {
            return CreateFromFields(getFields(str));
        }
        /// <summary>
        /// Like ParseMatrix, the loop runs at most once. Null fields or a different keyword give
        /// null.
        /// </summary>
        internal static StructPropSpring CreateFromFields(List<string> arrText)
        {
            for (; ; )
            {
                if (arrText == null)
                    break;
                switch (TextParser.TruncateAtMarker(arrText[0]))
                {
                    case var expression when string.Compare(expression, StringTable.nqc(829), true) == 0:
                        StructPropSpring p = new StructPropSpring();
                        // initFromFields is empty in this class, so the returned spring has only
                        // default values.
                        p.initFromFields(arrText);
                        return p;
                    default:
                        return null;
                }
            }
            return null;
        }
        protected override void initFromFields(List<string> arrText)
        {
        }
    }
}
