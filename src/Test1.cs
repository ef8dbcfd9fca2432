/*
 * On key 1 it writes the focused object's MeshFilter to Test.mc under the data path. On key 2 it
 * builds a new object with a mesh read from that file, so key 1 must be used first.
 */
using UnityEngine;

public class Test1 : MonoBehaviour {
	void Update() {
		if( Input.GetKeyUp( KeyCode.Alpha1 ) ) {
			if( SingletonBase<Root3D>.Instance.object3DObserver.FocusedObject != null ) {
				var mesh = SingletonBase<Root3D>.Instance.object3DObserver.FocusedObject.GetComponent<MeshFilter>();
			
				Debug.Log( mesh );
				
				ObjExporter.MeshToFile( mesh, Application.dataPath + "/Test.mc" );
			}
		}
		
		if( Input.GetKeyUp( KeyCode.Alpha2 ) ) {
			GameObject go = new GameObject("1");
			MeshFilter mesh = go.AddComponent<MeshFilter>();
			go.AddComponent<MeshRenderer>();
			mesh.mesh = ObjImporter.ImportFile( Application.dataPath + "/Test.mc" );
		}
	}
}
