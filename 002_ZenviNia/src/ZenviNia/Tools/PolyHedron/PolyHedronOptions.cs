// Packing options of the polyhedron lattice commands and components.
namespace ZenviNia.Tools.PolyHedron
{
    /// <summary>
    /// How cells are placed against the given solids: Enclosing keeps cells whose centre lies
    /// inside, Intersect keeps units whose box touches them; the others keep every grid position.
    /// </summary>
    public enum Arrange { Grid, Hexagonal, BoundingBox, Enclosing, Intersect }

    /// <summary>
    /// What is returned for each cell: its edge lines, its separate faces, or the joined solid.
    /// </summary>
    public enum Nature { WireFrame, SingleFaces, Planar }
}
