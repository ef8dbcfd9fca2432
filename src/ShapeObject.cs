/*
 * Draws an outline of the object with GL lines after rendering, in the object's local space: a
 * circle in the XZ plane when diameter is positive, otherwise the twelve edges of the box spanned
 * by min and max.
 */
using UnityEngine;

/// <summary>
/// Draw the shape of object
/// </summary>
[ExecuteInEditMode]
public class ShapeObject : MonoBehaviour {
	
	public Color shapeColor = Color.white;
	public Vector3 max, min;
	public float diameter; // if its value over 0, cylinder type shape
		
	private Vector3[] _vertices;
	private float _unitAngle;
		
	// Use this for initialization
	void Awake(){
		// The circle is split into Common.numCircleSegment equal angles, with one vertex at each.
		_unitAngle = 2 * Mathf.PI / Common.numCircleSegment;
		_vertices = new Vector3[Common.numCircleSegment];
	}
	
	void Start () {
		Refresh();
	}
	
	// Update is called once per frame
	void Update () {
		// Outside play mode the circle is recomputed every frame so inspector edits show at once;
		// in play mode only Start computes it, so later changes need a call to Refresh.
		if(!Application.isPlaying){
			Refresh();
		}
	}
	
	void OnRenderObject(){
		Common.GetLineMaterial().SetPass( 0 );
		
		GL.PushMatrix();
		GL.MultMatrix(transform.localToWorldMatrix);
		
		GL.Begin(GL.LINES);
		{
			GL.Color( shapeColor );
			
			if(diameter > 0){
				// Consecutive vertices form segments, and the last pair closes the loop back to
				// vertex 0.
				for(int i=0; i<_vertices.Length-1; ++i){
					GL.Vertex( _vertices[i] );
					GL.Vertex( _vertices[i+1] );
				}
			
				GL.Vertex( _vertices[_vertices.Length-1] );
				GL.Vertex( _vertices[0] );
			} else {
				// Top					
				GL.Vertex3(max.x, max.y, max.z);
				GL.Vertex3(max.x, max.y, min.z);
				GL.Vertex3(max.x, max.y, min.z);
				GL.Vertex3(min.x, max.y, min.z);
				GL.Vertex3(min.x, max.y, min.z);
				GL.Vertex3(min.x, max.y, max.z);
				GL.Vertex3(min.x, max.y, max.z);
				GL.Vertex3(max.x, max.y, max.z);
				
				// Bottom						
				GL.Vertex3(max.x, min.y, max.z);
				GL.Vertex3(max.x, min.y, min.z);
				GL.Vertex3(max.x, min.y, min.z);
				GL.Vertex3(min.x, min.y, min.z);
				GL.Vertex3(min.x, min.y, min.z);
				GL.Vertex3(min.x, min.y, max.z);
				GL.Vertex3(min.x, min.y, max.z);
				GL.Vertex3(max.x, min.y, max.z);
				
				// Sides                                                      
				GL.Vertex3(max.x, max.y, max.z);
				GL.Vertex3(max.x, min.y, max.z);
				GL.Vertex3(min.x, max.y, max.z);
				GL.Vertex3(min.x, min.y, max.z);
				GL.Vertex3(min.x, max.y, min.z);
				GL.Vertex3(min.x, min.y, min.z);
				GL.Vertex3(max.x, max.y, min.z);
				GL.Vertex3(max.x, min.y, min.z);
			}
						
		} GL.End();
		
		GL.PopMatrix();
	}
	
	public void Refresh(){
		if(diameter > 0){
			// For diameter 2, r is 1 and vertex i sits at the cosine and sine of i times the unit
			// angle on X and Z, with Y at 0; a zero or negative diameter leaves the vertices
			// unchanged.
			float r = diameter / 2;
			for(int i=0; i<_vertices.Length; ++i){
				_vertices[i].x = Mathf.Cos(_unitAngle * i) * r; 
				_vertices[i].y = 0;
				_vertices[i].z = Mathf.Sin(_unitAngle * i) * r;
			}
		}
	}
}
