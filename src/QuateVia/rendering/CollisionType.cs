/*
 * Lists four collision shapes: bounding box, circle, hexagon and mesh.
 */
namespace QuateVia.rendering
{

	public enum CollisionType
	{
		BOUNDINGBOX, CIRCLE, HEXAGON, MESH
	};

}
