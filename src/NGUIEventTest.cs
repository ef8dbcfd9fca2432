/*
 * Writes each target's name, activeInHierarchy and activeSelf to the log every frame, so both
 * targets must be assigned before play.
 */
using UnityEngine;

public class NGUIEventTest : MonoBehaviour {
	//--------------------------------------------------
	// Fields
	//
	public GameObject target1;
	public GameObject target2;
	
	//--------------------------------------------------
	// Methods
	//
	void Update() {
		Debug.Log( target1.name + ":" + target1.activeInHierarchy + " : " + target1.activeSelf );
		Debug.Log( target2.name + ":" + target2.activeInHierarchy + " : " + target2.activeSelf );
	}
}
