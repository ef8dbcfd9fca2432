/*
 * Camera-bound settings for drawing lines: material, color and width.
 */
using UnityEngine;

[RequireComponent( typeof( Camera ) )]
public class ItemsRootFocuser : MonoBehaviour
{
	public Material glMaterial;
	public Color lineColor = Color.green;
	public float lineWidth = 2f;
}
