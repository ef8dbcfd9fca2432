/*
 * Named set of bindings; GUIMainBase.OnKey sends each matching unit's functionName to its target.
 */
using UnityEngine;

[System.Serializable]
public class Shortcut : MonoBehaviour
{
	[System.Serializable]
	public class Unit
	{
		public KeyCode key;
		public KeyOption keyOption;
		public KeyCombine combineOption;
		public string functionName;
		public GameObject target;
	}

	[SerializeField]
	public string shortcutName;
	[SerializeField]
	public Unit[] units;
}
