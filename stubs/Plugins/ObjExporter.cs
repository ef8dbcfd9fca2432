// Stand-in for the OBJ exporter script ObjExporter: writes a mesh out as Wavefront OBJ text.
// OBJ is right-handed and the engine left-handed, so x is negated and the triangles' winding
// reversed on the way out (ObjImporter undoes both).
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

public class ObjExporter
{
	public static void MeshToFile(MeshFilter mf, string filename)
	{
		File.WriteAllText(filename, MeshToString(mf));
	}

	static string MeshToString(MeshFilter mf)
	{
		Mesh m = mf.sharedMesh;
		StringBuilder sb = new StringBuilder();

		sb.Append("g ").Append(mf.name).Append('\n');

		foreach (Vector3 v in m.vertices)
			sb.Append("v ").Append(F(-v.x)).Append(' ').Append(F(v.y)).Append(' ').Append(F(v.z)).Append('\n');

		Vector2[] uv = m.uv;
		foreach (Vector2 t in uv)
			sb.Append("vt ").Append(F(t.x)).Append(' ').Append(F(t.y)).Append('\n');

		Vector3[] normals = m.normals;
		foreach (Vector3 n in normals)
			sb.Append("vn ").Append(F(-n.x)).Append(' ').Append(F(n.y)).Append(' ').Append(F(n.z)).Append('\n');

		bool hasUV = uv.Length > 0;
		bool hasNormals = normals.Length > 0;
		int[] triangles = m.triangles;

		for (int i = 0; i + 2 < triangles.Length; i += 3)
		{
			sb.Append('f');
			// Reversed winding: 0, 2, 1.
			Corner(sb, triangles[i] + 1, hasUV, hasNormals);
			Corner(sb, triangles[i + 2] + 1, hasUV, hasNormals);
			Corner(sb, triangles[i + 1] + 1, hasUV, hasNormals);
			sb.Append('\n');
		}
		return sb.ToString();
	}

	static void Corner(StringBuilder sb, int index, bool hasUV, bool hasNormals)
	{
		string i = index.ToString(CultureInfo.InvariantCulture);
		sb.Append(' ').Append(i);
		if (hasUV && hasNormals)
			sb.Append('/').Append(i).Append('/').Append(i);
		else if (hasUV)
			sb.Append('/').Append(i);
		else if (hasNormals)
			sb.Append("//").Append(i);
	}

	static string F(float f)
	{
		return f.ToString("R", CultureInfo.InvariantCulture);
	}
}
