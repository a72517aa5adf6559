// Mesher option values of the analysis-program export (region, line and quad-builder settings).
namespace ZenviNia.Structure.GSA
{
    public enum REGIONTYPE { TWOD_MESH, TWOD_SINGLE, TWOD_VOID, ONED_MESH, POINT_MESH }
    public enum MESHGenElem { TRI3, TRI6, QUAD4, QUAD8 }
    public enum MESHGENCAD { NO, YES }
    public enum MESHGENBANDWIDTH { NO, YES }
    public enum MESHGENOFFSET { NO, YES }
    public enum MESHGENMEMB { NO, YES }
    public enum MESHGENSS { NO, YES }
    public enum MESHINGOPTION { SIMPLE, TIED, RIGID }
    public enum MESHGENSTEP { CONSTANT, VARIABLE }
    public enum MESHGENDENSITY { SPARSE, MEDIUM, DENSE }
    public enum MESHGENSPEED { FAST, NORMAL, SLOW }
    public enum LINETIEDINT { NO, YES }
    public enum STEPDEFINITION { USE_REGION_STEP_SIZE, USE_ELEMENT_SIZE, USE_NUMBER_OF_ELEMENTS, USE_ELEMENT_SIZE_AND_RATIO }
}
