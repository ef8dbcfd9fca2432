/*
 * Singleton holding the shared materials, shaders and default colors for drawing skeleton bodies,
 * horns, selection and lines.
 */
using UnityEngine;

public class SkeletonResource : SingletonBase<SkeletonResource> {
	public Material bodyMaterial;
	public Material hornMaterial;
	
	public Material selectMaterial;
	
	public Material lineMaterial;
	
	public Shader selectShader;
	public Shader clearShader;
	
	public Color bodyColor = Color.red;
	public Color hornColor = Color.blue;
	public Color lineColor = Color.green;
}
