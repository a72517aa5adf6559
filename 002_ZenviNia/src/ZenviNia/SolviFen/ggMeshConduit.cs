/*
 * A display conduit that draws one mesh in yellow over Rhino viewports. It first widens the scene
 * bounding box to take in the mesh, then draws after document objects with depth testing and
 * writing off, so the mesh shows through other geometry.
 */
using System.Linq;
using System.Drawing;
using Rhino.Geometry;
using Rhino.Display;
using Rhino;

namespace ZenviNia.SolviFen
{
    internal class ggMeshConduit : Rhino.Display.DisplayConduit
    {
        internal static Rhino.Display.DisplayMaterial mMaterial = new Rhino.Display.DisplayMaterial(System.Drawing.Color.Yellow);

        internal Mesh mMesh = null;
        internal ggMeshConduit(Mesh mesh) : base()
        {
            mMesh = mesh;
        }

        protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
        {
            // mMesh must be non-null while the conduit is enabled, or this call throws.
            e.IncludeBoundingBox(mMesh.GetBoundingBox(false));
        }
        protected override void PostDrawObjects(DrawEventArgs e)
        {

            e.Display.EnableDepthTesting(false);
            e.Display.EnableDepthWriting(false);

            // Shaded modes draw a filled mesh with the shared static material; other modes show
            // only the vertices.
            if (e.Display.ShadingRequired)
                e.Display.DrawMeshShaded(mMesh, mMaterial);
            else
                e.Display.DrawMeshVertices(mMesh, Color.Yellow);

            // Depth state is restored so later drawing in the same pass is unaffected.
            e.Display.EnableDepthTesting(true);
            e.Display.EnableDepthWriting(true);
        }
    }
}
