/*
 * Billboard that pins a UILabel over a 3D transform, with all placement inherited.
 */
using UnityEngine;

public class UI3DLabel: UI3DBilboardBase
{
	public UILabel label;
	
}
