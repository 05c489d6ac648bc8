/*
 * Immediate-mode GL helpers that draw a thick line as a quad, a cubic Bezier curve as a chain of
 * such lines, and a filled rectangle. DrawLine and DrawBezierLine set no material, so the caller
 * needs a pass already set before calling them. DrawRectangle sets pass 0 of the material it is
 * given.
 */
using UnityEngine;

// Collection of helper functions for drawing with GL
public static class GraphicsTools {
	public static void DrawLine( Vector2 pointA, Vector2 pointB, Color color, float width ) {
		Vector3 posA = new Vector3( pointA.x, pointA.y, 0 );
		Vector3 posB = new Vector3( pointB.x, pointB.y, 0 );
		Vector2 lineVec = posB - posA;
		float length = lineVec.magnitude;
		// Skips near-zero segments, since the normal below would otherwise divide by almost zero.
		if( length < 0.001f ) return;
		
		// Calculate perpendicular vector with length "width/2" for thickness
		Vector3 normal = new Vector3( -lineVec.y, lineVec.x, 0 ) / length; // normal == perp
		// Each end is offset by half the width on both sides. From (0,0) to (4,0) with width 2,
		// the normal is (0,1), so the corners are (0,±1) and (4,±1).
		Vector3 posAA = posA+normal*(width/2);
		Vector3 posAB = posA+normal*(width/-2);
		Vector3 posBA = posB+normal*(width/2);
		Vector3 posBB = posB+normal*(width/-2);

		// Draw a quad
		GL.Begin(GL.QUADS);
		GL.Color( color );
		GL.TexCoord2( 1, 0 ); GL.Vertex3( posAB.x, posAB.y, posAB.z ); // tl
		GL.TexCoord2( 1, 1 ); GL.Vertex3( posAA.x, posAA.y, posAA.z ); // bl
		GL.TexCoord2( 0, 1 ); GL.Vertex3( posBA.x, posBA.y, posBA.z ); // br
		GL.TexCoord2( 0, 0 ); GL.Vertex3( posBB.x, posBB.y, posBB.z ); // tr
		GL.End();
	}
	
	public static void DrawBezierLine( Vector2 start, Vector2 startTangent, Vector2 end, Vector2 endTangent, Color color, float width, bool antiAlias, int segments ) {
		Vector2 lastV = CubeBezier( start, startTangent, end, endTangent, 0 );
		for( int i=1; i<=segments; ++i ) {
			Vector2 v = CubeBezier( start, startTangent, end, endTangent, i/(float)segments );
			DrawLine( lastV, v, color, width );
			lastV = v;
		}
	}
	
	static Vector2 CubeBezier( Vector2 s, Vector2 st, Vector2 e, Vector2 et, float t ) {
		float rt = 1-t;
		// Cubic Bernstein form, with startTangent and endTangent as the two inner control points.
		return rt*rt*rt*s + 3*rt*rt*t*st + 3*rt*t*t*et + t*t*t*e;
	}
		
	public static void DrawRectangle( Rect position, Color color, Material material ) {
		if (material==null) {
		Debug.LogError("You have forgot to set a material.");
		return;
		}
		material.SetPass(0);
		GL.Begin (GL.QUADS);
		GL.Color (color);
		GL.TexCoord2( 1, 0 ); GL.Vertex3( position.x, position.y, 0 ); 
		GL.TexCoord2( 1, 1 ); GL.Vertex3( position.x + position.width, position.y, 0 );
		GL.TexCoord2( 0, 1 ); GL.Vertex3( position.x + position.width, position.y + position.height, 0 ); 
		GL.TexCoord2( 0, 0 ); GL.Vertex3( position.x, position.y + position.height, 0 ); 
		GL.End();
	}
}
