/*
 * Has no behaviour of its own; UIFlowDiagram activates its GameObject when the diagram opens.
 */
using UnityEngine;

public class UIDiagramStart : MonoBehaviour {
	void Start () {
	
	}
	
	void Update () {
	
	}
}
