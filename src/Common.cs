/*
 * Shared static helpers: lazily built line materials and comma-separated text forms of vectors,
 * quaternions and the top three matrix rows for XML storage. Also extracts rotation and
 * translation from a transform matrix. Each To/From string pair uses the same element order and
 * the invariant culture, so text written by one parses back with the other.
 */
using UnityEngine;
using System.Globalization;

public class Common
{
	//<++++++++++++++++++++++++++++++++++++++++++++++>//
	// fields                                         //
	//<++++++++++++++++++++++++++++++++++++++++++++++>//
	
	public static int GUID;
	
	public static int numCircleSegment = 12;
	
	private static Material _lineMaterial;
	
	
	//<++++++++++++++++++++++++++++++++++++++++++++++>//
	// methods                                        //
	//<++++++++++++++++++++++++++++++++++++++++++++++>//
	
	public static Material GetLineMaterial()
	{
		// Built once and reused. HideAndDontSave keeps the material and its shader out of saved
		// scenes and stops them being unloaded with a scene.
		if(_lineMaterial == null)
		{
			_lineMaterial = new Material ("Shader \"Lines/Colored Blended\" {" +
			  "SubShader { Pass {   BindChannels { Bind \"Color\",color }   Blend SrcAlpha OneMinusSrcAlpha   ZWrite Off Cull Off Fog { Mode Off }} } }");
			
			_lineMaterial.hideFlags = HideFlags.HideAndDontSave;
			_lineMaterial.shader.hideFlags = HideFlags.HideAndDontSave;
		}
		return _lineMaterial;
	}
	
	public static Material GetColoredLineMaterial(Color color)
	{
		// A new material is made on each call, with the colour written into the shader source as
		// the default _Color.
		return new Material ("Shader \"Lines/Background\" { Properties { _Color (\"Main Color\", Color) = (" +
		color.r.ToString(CultureInfo.InvariantCulture) + "," + color.g.ToString(CultureInfo.InvariantCulture) + "," + color.b.ToString(CultureInfo.InvariantCulture) + "," + color.a.ToString(CultureInfo.InvariantCulture) + ") } SubShader { Pass { ZWrite on  Blend SrcAlpha OneMinusSrcAlpha Colormask RGBA Lighting Off Offset 1, 1 Color[_Color] }}}");
		
	}
	
	public static string MatrixToString(Matrix4x4 mat)
	{
		// Numbers are written and read in the invariant culture, so the decimal point never clashes
		// with the commas between them.
		string mString = mat[0, 0].ToString(CultureInfo.InvariantCulture);
		mString += "," + mat[0, 1].ToString(CultureInfo.InvariantCulture);
		mString += "," + mat[0, 2].ToString(CultureInfo.InvariantCulture);
		mString += "," + mat[0, 3].ToString(CultureInfo.InvariantCulture);
		mString += "," + mat[1, 0].ToString(CultureInfo.InvariantCulture);
		mString += "," + mat[1, 1].ToString(CultureInfo.InvariantCulture);
		mString += "," + mat[1, 2].ToString(CultureInfo.InvariantCulture);
		mString += "," + mat[1, 3].ToString(CultureInfo.InvariantCulture);
		mString += "," + mat[2, 0].ToString(CultureInfo.InvariantCulture);
		mString += "," + mat[2, 1].ToString(CultureInfo.InvariantCulture);
		mString += "," + mat[2, 2].ToString(CultureInfo.InvariantCulture);
		// Only rows 0 to 2 are written, as twelve values in row order; row 3 is left out.
		mString += "," + mat[2, 3].ToString(CultureInfo.InvariantCulture);
		
		return mString;
	}
	
	public static Matrix4x4 StringToMatrix(string T)
	{
		// Expects at least twelve pieces, in the order MatrixToString wrote them. Fewer pieces
		// throw IndexOutOfRangeException, and bad numbers throw FormatException.
		string[] mString = Tool.SplitComma(T);
		// new Matrix4x4() is all zeros, so row 3 stays zero, including the [3,3] element.
		Matrix4x4 M = new Matrix4x4();
		M[0, 0] = float.Parse(mString[0], CultureInfo.InvariantCulture);
		M[0, 1] = float.Parse(mString[1], CultureInfo.InvariantCulture);
		M[0, 2] = float.Parse(mString[2], CultureInfo.InvariantCulture);
		M[0, 3] = float.Parse(mString[3], CultureInfo.InvariantCulture);
		M[1, 0] = float.Parse(mString[4], CultureInfo.InvariantCulture);
		M[1, 1] = float.Parse(mString[5], CultureInfo.InvariantCulture);
		M[1, 2] = float.Parse(mString[6], CultureInfo.InvariantCulture);
		M[1, 3] = float.Parse(mString[7], CultureInfo.InvariantCulture);
		M[2, 0] = float.Parse(mString[8], CultureInfo.InvariantCulture);
		M[2, 1] = float.Parse(mString[9], CultureInfo.InvariantCulture);
		M[2, 2] = float.Parse(mString[10], CultureInfo.InvariantCulture);
		M[2, 3] = float.Parse(mString[11], CultureInfo.InvariantCulture);
		
		return M;
	}
	
	public static string VectorToString(Vector3 vector)
	{
		string vString = vector.x.ToString(CultureInfo.InvariantCulture);
		vString += "," + vector.y.ToString(CultureInfo.InvariantCulture);
		vString += "," + vector.z.ToString(CultureInfo.InvariantCulture);
		
		return vString;
	}
	
	public static Vector3 StringToVector(string pos)
	{
		// Expects the pieces in x, y, z order, as VectorToString writes them.
		string[] vString = Tool.SplitComma(pos);
		return new Vector3(float.Parse(vString[0], CultureInfo.InvariantCulture),
						   float.Parse(vString[1], CultureInfo.InvariantCulture),
						   float.Parse(vString[2], CultureInfo.InvariantCulture));
	}
	
	public static string QuaternionToString(Quaternion quaternion)
	{
		string qString = quaternion.x.ToString(CultureInfo.InvariantCulture);
		qString += "," + quaternion.y.ToString(CultureInfo.InvariantCulture);
		qString += "," + quaternion.z.ToString(CultureInfo.InvariantCulture);
		qString += "," + quaternion.w.ToString(CultureInfo.InvariantCulture);
		
		return qString;
	}
	
	public static Quaternion StringToQuaternion(string q)
	{
		// Expects the pieces in x, y, z, w order, as QuaternionToString writes them.
		string[] qString = Tool.SplitComma(q);
		return new Quaternion(float.Parse(qString[0], CultureInfo.InvariantCulture),
							  float.Parse(qString[1], CultureInfo.InvariantCulture),
							  float.Parse(qString[2], CultureInfo.InvariantCulture),
							  float.Parse(qString[3], CultureInfo.InvariantCulture));
	}
	
	public static Quaternion QuaternionFromMatrix(Matrix4x4 m)
	{
		Quaternion q = new Quaternion();
		// The branch depends on the trace when it is positive, and otherwise on the largest
		// diagonal element, which keeps the divisor s away from zero. Example: the identity matrix
		// has trace 3, so s = sqrt(4) * 2 = 4, w = 1, and x, y and z are 0.
		float trace = m[0,0] + m[1,1] + m[2,2];
		if( trace > 0 ) { 
			float s = Mathf.Sqrt(trace + 1.0f) * 2f;
			q.w = 0.25f * s;
			q.x = (m[2,1] - m[1,2]) / s;
			q.y = (m[0,2] - m[2,0]) / s; 
			q.z = (m[1,0] - m[0,1]) / s; 
		} else if ((m[0,0] > m[1,1]) && (m[0,0] > m[2,2])) {
			float s = Mathf.Sqrt(1.0f + m[0,0] - m[1,1] - m[2,2]) * 2f;
			q.w = (m[2,1] - m[1,2]) / s;
			q.x = 0.25f * s;
			q.y = (m[0,1] + m[1,0]) / s; 
			q.z = (m[0,2] + m[2,0]) / s; 
		} else if (m[1,1] > m[2,2]) {
			float s = Mathf.Sqrt(1.0f + m[1,1] - m[0,0] - m[2,2]) * 2f;
			q.w = (m[0,2] - m[2,0]) / s;
			q.x = (m[0,1] + m[1,0]) / s; 
			q.y = 0.25f * s;
			q.z = (m[1,2] + m[2,1]) / s; 
		} else {
			float s = Mathf.Sqrt(1.0f + m[2,2] - m[0,0] - m[1,1]) * 2f;
			q.w = (m[1,0] - m[0,1]) / s;
			q.x = (m[0,2] + m[2,0]) / s;
			q.y = (m[1,2] + m[2,1]) / s;
			q.z = 0.25f * s;
		}
		return q;
	}
	
	public static Vector3 VectorFromMatrix(Matrix4x4 m)
	{
		// The translation is read from the fourth column, where a Unity transform matrix keeps it.
		Vector3 v = new Vector3(m[0,3], m[1,3], m[2,3]);
		return v;
	}
}
