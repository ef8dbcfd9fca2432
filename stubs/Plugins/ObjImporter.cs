// Stand-in for the OBJ importer script ObjImporter: reads a Wavefront OBJ file into a mesh.
// Faces may have any number of corners (they are split into triangles) and any of the forms
// v, v/vt, v//vn, v/vt/vn, with negative (relative) indices. Every distinct corner becomes one
// vertex. x is negated and the winding reversed, undoing what ObjExporter does.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

public class ObjImporter
{
	public static Mesh ImportFile(string filePath)
	{
		List<Vector3> positions = new List<Vector3>();
		List<Vector2> uvs = new List<Vector2>();
		List<Vector3> normals = new List<Vector3>();

		List<Vector3> vertices = new List<Vector3>();
		List<Vector2> vertexUVs = new List<Vector2>();
		List<Vector3> vertexNormals = new List<Vector3>();
		List<int> triangles = new List<int>();
		Dictionary<string, int> corners = new Dictionary<string, int>();
		string name = Path.GetFileNameWithoutExtension(filePath);
		bool named = false;

		foreach (string rawLine in File.ReadAllLines(filePath))
		{
			string line = rawLine.Trim();
			int comment = line.IndexOf('#');
			if (comment >= 0)
				line = line.Substring(0, comment).Trim();
			if (line.Length == 0)
				continue;

			string[] p = line.Split(new char[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);

			switch (p[0])
			{
			case "v":
				positions.Add(new Vector3(-F(p[1]), F(p[2]), F(p[3])));
				break;
			case "vt":
				uvs.Add(new Vector2(F(p[1]), p.Length > 2 ? F(p[2]) : 0f));
				break;
			case "vn":
				normals.Add(new Vector3(-F(p[1]), F(p[2]), F(p[3])));
				break;
			case "g":
			case "o":
				if (!named && p.Length > 1)
				{
					name = line.Substring(p[0].Length).Trim();
					named = true;
				}
				break;
			case "f":
				int[] face = new int[p.Length - 1];
				// New corners are numbered in the engine's winding (0, n-1, ..., 1), so a mesh read
				// back keeps the vertex order it was written with.
				for (int k = 0; k < face.Length; ++k)
				{
					int c = k == 0 ? 0 : face.Length - k;
					string corner = p[c + 1];
					int index;
					if (!corners.TryGetValue(corner, out index))
					{
						index = vertices.Count;
						corners.Add(corner, index);

						string[] refs = corner.Split('/');
						vertices.Add(positions[Index(refs[0], positions.Count)]);
						if (refs.Length > 1 && refs[1].Length > 0)
							vertexUVs.Add(uvs[Index(refs[1], uvs.Count)]);
						if (refs.Length > 2 && refs[2].Length > 0)
							vertexNormals.Add(normals[Index(refs[2], normals.Count)]);
					}
					face[c] = index;
				}
				// A fan of triangles, each with reversed winding: 0, i+1, i.
				for (int i = 1; i + 1 < face.Length; ++i)
				{
					triangles.Add(face[0]);
					triangles.Add(face[i + 1]);
					triangles.Add(face[i]);
				}
				break;
			}
		}

		Mesh mesh = new Mesh();
		mesh.name = name;
		mesh.vertices = vertices.ToArray();
		if (vertexUVs.Count == vertices.Count)
			mesh.uv = vertexUVs.ToArray();
		if (vertexNormals.Count == vertices.Count)
			mesh.normals = vertexNormals.ToArray();
		mesh.triangles = triangles.ToArray();
		if (vertexNormals.Count != vertices.Count)
			mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		return mesh;
	}

	/// <summary>
	/// A 1-based OBJ index (negative: counted back from the last one read) as a 0-based index.
	/// </summary>
	static int Index(string s, int count)
	{
		int i = int.Parse(s, CultureInfo.InvariantCulture);
		return i < 0 ? count + i : i - 1;
	}

	static float F(string s)
	{
		return float.Parse(s, CultureInfo.InvariantCulture);
	}
}
