/*
 * Each time refreshNow is checked in the Inspector, whether in edit or play mode, jointData is
 * rebuilt from the ID and Part name of each child CtrlTable and sorted by ID. mirrorIDs are then
 * assigned by position in that sorted list.
 */
using System.Collections.Generic;
using static Motion2;
using UnityEngine;
using Joint = Motion2.Joint;

[ExecuteInEditMode]
public class OldSkeletonRobot : MonoBehaviour {
	public bool refreshNow;
	public List<Joint> jointData;
	public List<int> mirrorIDs;
	
	void Update() {
		// Clearing the flag first makes one check trigger exactly one rebuild.
		if (refreshNow) {
			refreshNow = false;
			RefreshJointData();
		}
	}
	
	public void RefreshJointData() {
		jointData = new List<Joint>();
		CtrlTable[] components = GetComponentsInChildren<CtrlTable>();
		foreach (CtrlTable component in components) {
			int id = component.ReadItemValue(component.IdAddress);
			Part part = component.GetComponent<Part>();
			jointData.Add(new Joint(id, part.name));
		}
		
		jointData.Sort((Joint j1, Joint j2) => {
			return j1.id.CompareTo(j2.id);
		});
		
		if (mirrorIDs != null) {
			for (int i = 0; i < mirrorIDs.Count; i++) {
				jointData[i].mirrorID = mirrorIDs[i];
			}
		}
	}
}
