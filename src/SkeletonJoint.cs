/*
 * Scene node for one joint made of a body and a horn: ID and goal position read and write the
 * body's CtrlTable, and center and range come from MotorDataHelper keyed by the body's Part.
 * CombineCollider builds two mesh colliders, one on the joint for body-attached skins and one on
 * the horn for horn-attached skins.
 */
using UnityEngine;
using System.Collections.Generic;

public class SkeletonJoint : SkeletonNode {
    public Transform bilboardPoint;
    
	public CtrlTable body;
	public ServoController horn;
	
	/// <summary>
	/// MirrorID defaults to -1; assembly and saved positions start at 512 and are only held here,
	/// never written to the CtrlTable.
	/// </summary>
	int _mirrorID = -1;
	int _assemblyPosition = 512;
	int _savedPosition = 512;
	
	Part _part;
	
	public override int ID {
		get { return body.ReadItemValue(body.IdAddress); }
		set { body.WriteItemValue(body.IdAddress, value); }
	}
	
	public int MirrorID {
		get {  return _mirrorID; }
		set { _mirrorID = value; }
	}
	
	public int GoalPosition {
		get {  return body.ReadItemValue(body.GoalPositionAddress); }
		set { body.WriteItemValue(body.GoalPositionAddress, value); }
	}
	
	public int AssemblyPosition {
		get {  return _assemblyPosition; }
		set { _assemblyPosition = value; }
	}
	
	public int SavedPosition {
		get {  return _savedPosition; }
		set { _savedPosition = value; }
	}
	
	public int CenterPosition {
		get { return SingletonBase<MotorDataHelper>.Instance.GetCenterValue(PartComponent.key); }
	}
	
	public int MaxPosition {
		get { return SingletonBase<MotorDataHelper>.Instance.GetRangeValue(PartComponent.key); }
	}
	
	public bool FixedBody {
		get { return horn.fixedBody; }
		set { horn.fixedBody = value; }
	}
	
	/// <summary>
	/// The Part is looked up on the body on first read and cached.
	/// </summary>
	public Part PartComponent {
		get {
			if (_part == null) {
				_part = body.GetComponent<Part>();
			}
			return _part;
		}
	}
	
	public override void CombineCollider() {
		MeshCollider bodyCollider = GetComponent<MeshCollider>();
		if (bodyCollider == null) {
			bodyCollider = gameObject.AddComponent<MeshCollider>();
		}
		
		MeshCollider hornCollider = horn.GetComponent<MeshCollider>();
		if (hornCollider == null) {
			hornCollider = horn.gameObject.AddComponent<MeshCollider>();
		}
		
		List<CombineInstance> bodyCombineInstanceList = new List<CombineInstance>();
		List<CombineInstance> hornCombineInstanceList = new List<CombineInstance>();
		foreach (var skin in skins) {
			MeshFilter smf = skin.GetComponent<MeshFilter>();
			
			if (smf.sharedMesh == null) { continue; }
			
			Mesh mesh = smf.sharedMesh;
			// Meshes over 600 vertices are replaced by a box the size of their bounds to keep the
			// collider light.
			if (mesh.vertexCount > 600) {
				mesh = MakeCube(smf.sharedMesh.bounds.size);
			}
			
			// Each skin goes to the collider of the side it hangs from; its matrix maps skin space
			// into that collider's local space.
			if (skin.ParentType == AttachType.Body) {
				bodyCombineInstanceList.Add(new CombineInstance() {
					mesh = mesh,
					transform = bodyCollider.transform.worldToLocalMatrix * smf.transform.localToWorldMatrix
				});
			} else if (skin.ParentType == AttachType.Horn) {
				hornCombineInstanceList.Add(new CombineInstance() {
					mesh = mesh,
					transform = hornCollider.transform.worldToLocalMatrix * smf.transform.localToWorldMatrix
				});
			}
		}
		
		Mesh newMesh = new Mesh();
		newMesh = new Mesh();
		newMesh.CombineMeshes(bodyCombineInstanceList.ToArray(), true, true);
		
		bodyCollider.sharedMesh = newMesh;
		
		Mesh newMesh2 = new Mesh();
		newMesh2 = new Mesh();
		newMesh2.CombineMeshes(hornCombineInstanceList.ToArray(), true, true);
		
		hornCollider.sharedMesh = newMesh2;
	}
}
