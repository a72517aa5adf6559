// Truss web patterns offered by the truss generators.
namespace ZenviNia.Structure.Truss
{
    public enum TRUSSTYPE { WARREN, PRATT, HOWE, VIERENDEEL, BROWN, ONEDIR }
}
