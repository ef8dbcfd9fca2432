/*
 * Holds the identifying text fields shared by part components, plus a static cache that loads each
 * mesh resource path once and returns the stored mesh on later requests.
 */
using UnityEngine;
using System.Collections.Generic;

public class BaseComponent : CachedComponentBase {
	public string key;
	public string name;
	public string series;
	
	public string author;
	public string category;
	
	public int guid = -1;
	
	public static Dictionary<string, Mesh> cachedMeshes = new Dictionary<string, Mesh>();
	
	public static Mesh GetMesh( string resourcePath ){
		if (cachedMeshes.ContainsKey(resourcePath)){
			return cachedMeshes[resourcePath];
		}

		Mesh m = (Mesh)Resources.Load( resourcePath, typeof(Mesh) );
		cachedMeshes.Add(resourcePath, m);
		return m;
	}
}
