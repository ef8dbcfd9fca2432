using UnityEngine;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// 모션 편집기에서 사용되는 로봇의 skeleton 표현 타입.
/// </summary>
public class MotionObject
{
#region Constructors
	/// <summary>
	/// Brings skeletonData in line with the design's joints, then builds Base from the design
	/// prefab and Extension from the joints. skeletonData is changed in place.
	/// </summary>
	public	MotionObject(MotionRobotDesign design, ref List<Motion2.Joint> skeletonData)
	{
		if (design != null)
		{
			OldSkeletonRobot	oldSkeleton = design.prefab.GetComponent<OldSkeletonRobot>();
			
			if (oldSkeleton != null)
			{
				// joint가 없으므로 생성
				if (skeletonData.Count == 0 || skeletonData.Count < oldSkeleton.jointData.Count)
				{
					// An empty or shorter list is rebuilt from scratch, so any edits stored in the
					// list are lost.
					skeletonData.Clear();
					
					for (int i = 0; i < oldSkeleton.jointData.Count; i++)
						skeletonData.Add(new Motion2.Joint(oldSkeleton.jointData[i]));
				}
				else
				{
					for (int i = 0; i < oldSkeleton.jointData.Count; i++)
					{
						// joint 유무 판별.
						Motion2.Joint	match = skeletonData.Find(j1 => j1.id == oldSkeleton.jointData[i].id);
						
						// 새로운 joint가 추가되었다면 추가.
						if (match == null)
							skeletonData.Add(new Motion2.Joint(oldSkeleton.jointData[i]));
					}
				
					// sorting
					skeletonData.Sort((j1, j2) =>
					{
						// id 오름 차순
						int	temp = j1.id.CompareTo(j2.id);
					
						// main first
						if (temp == 0)
							temp = ((j2.id == j2.id2) ? 1 : 0) - ((j1.id == j1.id2) ? 1 : 0);
				
						return temp;
					});
				
					for (int i = 0; i < skeletonData.Count; i++)
					{
						Motion2.Joint	target = skeletonData[i];
						Motion2.Joint	match = oldSkeleton.jointData.Find(j1 => j1.id == target.id);
				
						// Mirror ids are always taken from the design; a joint not in the design
						// gets -1.
						target.mirrorID = (match == null) ? -1 : match.mirrorID;	
					}
				}
			}
		}
	
		this.Base = (design == null) ? null : _MakeDesignSkeleton(design);
		this.Extension = _MakeDefaultSkeleton(skeletonData);
	}

	/// <summary>
	/// Same merge as above, using joints loaded from skeleton XML. Base is the new SkeletonRobot
	/// object itself.
	/// </summary>
	public	MotionObject(XmlElement skeletonXml, ref List<Motion2.Joint> skeletonData)
	{
		// init skeletonRobot
		GameObject		animator = new GameObject("SkeletonRobot");
		
		animator.transform.localScale = Vector3.one;
		animator.transform.localPosition = Vector3.zero;
		animator.transform.localRotation = Quaternion.identity;
		
		SkeletonRobot	skeletonRobot = animator.AddComponent<SkeletonRobot>();
		
		// The robot must be loaded and its horns and gait set up before its joints are read below.
		skeletonRobot.LoadSknInMotionEditor(skeletonXml);
		skeletonRobot.HornAssignment2();
		skeletonRobot.RefreshGait();	
		
		// joint가 없으므로 생성
		if (skeletonData.Count == 0 || skeletonData.Count < skeletonRobot.joints.Count)
		{
			skeletonData.Clear();
			
			for (int i = 0; i < skeletonRobot.joints.Count; i++)
				skeletonData.Add(new Motion2.Joint(skeletonRobot.joints[i]));
		}
		else
		{
			for (int i = 0; i < skeletonRobot.joints.Count; i++)
			{
				// joint 유무 판별.
				Motion2.Joint	match = skeletonData.Find(j1=> j1.id == skeletonRobot.joints[i].ID);
				
				// 새로운 joint가 추가되었다면 추가.
				if (match == null)
					skeletonData.Add(new Motion2.Joint(skeletonRobot.joints[i]));
			}
			
			// sorting.
			skeletonData.Sort((j1, j2) =>
			{
				// id 오름 차순
				int	temp = j1.id.CompareTo(j2.id);
				
				// main first
				if (temp == 0)
					temp = ((j2.id == j2.id2) ? 1 : 0) - ((j1.id == j1.id2) ? 1 : 0);
				
				return temp;
			});
			
			for (int i = 0; i < skeletonData.Count; i++)
			{
				Motion2.Joint	target = skeletonData[i];
				SkeletonJoint	match = skeletonRobot.joints.Find(j1 => j1.ID == target.id);
				
				target.mirrorID = (match == null) ? -1 : match.MirrorID;	
			}
		}
	
		this.Base = animator;
		this.Extension = _MakeDefaultSkeleton(skeletonData);
	}
#endregion		
	
#region Fields
	/// <summary>
	/// Index 0 is Base and index 1 is Extension.
	/// </summary>
	private GameObject[]	_models = new GameObject[2];		
#endregion	
	
#region Properties
	public GameObject	Base
	{
		get{return _models[0];}
		set{_models[0] = value;}
	}
	
	public GameObject Extension
	{
		get{return _models[1];}
		set{_models[1] = value;}
	}
	
	public GameObject[]	Models
	{
		get{return _models;}
	}
#endregion	
	
#region Methods
	/// <summary>
	/// Drops the references only; the GameObjects are not destroyed.
	/// </summary>
	public void	Clear()
	{
		_models[0] = null;
		_models[1] = null;
	}
	
	// computer가 low spec인 경우, 로봇 design의 메쉬가 모바일 기준으로 생성됨.
	public static void	LowQuality(GameObject target, int vertexThreshold,
			float sizeThreshold, Mesh mesh3D, Mesh mesh2D)
	{
		MeshFilter[]	filters = target.GetComponentsInChildren<MeshFilter>();
		
		foreach (MeshFilter f in filters)
		{
			// mobile 기준 vertext면 500. 500이상인 경우만 동작. 그 이하면 동작안함.
			if (f.sharedMesh.vertexCount > vertexThreshold)	
			{
				// mesh bouding extents 최대 치를 스케일로 계산
				Vector3		meshScale = f.sharedMesh.bounds.extents * 1.02f;

				if (meshScale.x < sizeThreshold &&
					meshScale.y >= sizeThreshold && meshScale.z >= sizeThreshold ||
					(meshScale.x >= sizeThreshold && meshScale.y < sizeThreshold &&
					 meshScale.z >= sizeThreshold) ||
					(meshScale.x >= sizeThreshold && meshScale.y >= sizeThreshold &&
					 meshScale.z < sizeThreshold))
				{
					f.sharedMesh = mesh2D;
				}
				else
				{
					f.sharedMesh = mesh3D;
				}
				
				// Reading f.mesh gives a per-renderer copy, so the scaling does not change the
				// shared mesh3D or mesh2D.
				Mesh	clone = f.mesh;
				Vector3[]	vertices = clone.vertices;
				
				// 3D cube를 3D(or plate) mesh로 scaling한 뒤, pivot을 업데이트해줌.
				for (int i = 0; i < vertices.Length; i++)
				{
					vertices[i].x *= meshScale.x;
					vertices[i].y *= meshScale.y;
					vertices[i].z *= meshScale.z;
				}
			
				clone.vertices = vertices;
				clone.RecalculateBounds();
				
			
				// Mobile 버전은 submesh의 개수보다 material 개수가 같거나 작기 때문
				// 그 차이 때문에 material 개수 에러가 남.
			
				Renderer r = f.renderer;
			
				// unknown 2 submesh count 메쉬가 있고, unknown material이 있다.
				if (r != null && r.sharedMaterials.Length > 1)
					r.sharedMaterials = new Material[1]{r.sharedMaterial};
			}
		}
		
		// Frees the original meshes that are no longer referenced.
		Resources.UnloadUnusedAssets();
	}
#endregion	
	
#region Privates
	private static GameObject	_MakeDesignSkeleton(MotionRobotDesign design)
	{
		GameObject	temp = Object.Instantiate(design.prefab) as GameObject;
		
		// port 제거
		Port[]	ports = temp.GetComponentsInChildren<Port>();
		
		foreach (Port p in ports)
			GameObject.Destroy(p.gameObject);
		
		// horn을 조립해야 하는데.  임시로	 skeleton robot file에 저장되어 있는 hole 정보를 이용.
		string			hornName = "AX Horn Screw";
		string			endHornName = "S-B";
	
		Fixer[]	fixers = temp.GetComponentsInChildren<Fixer>();
	
		foreach (Fixer f in fixers)
			if (f.name != hornName && f.name != endHornName)
				GameObject.Destroy(f.gameObject);

		LowQuality(temp, GUIMain.Main.unitThreshold, 3f,
			GUIMain.Main.mesh3D, GUIMain.Main.mesh2D);
	
		return temp;
	}

	private static GameObject	_MakeDefaultSkeleton(List<Motion2.Joint> skeletonData)
	{
		GameObject	temp = new GameObject("Default 3D Model");
	
		for (int i = 0, count = skeletonData.Count; i < count; i++)
		{
			Motion2.Joint	joint = skeletonData[i];
			// Every joint's partName must exist in the design database; a missing design or
			// CtrlTable would make the lines below fail.
			MotionMotorDesign	design = SingletonBase<DesignDatabase>.Instance.FindMotorDesign(joint.partName);
			
			GameObject		model = GameObject.Instantiate(design.prefab) as GameObject;
			
			// Example: id 7 with part XL gives "ID:007 -XL".
			model.name = string.Format("ID:{0:000} -{1}", joint.id, joint.partName);
			
			// for cotrol table error
			CtrlTable	ctrlItem = model.GetComponentInChildren<CtrlTable>();

			ctrlItem.WriteItemValue(ctrlItem.IdAddress, joint.id);
			
			Transform	tr = model.transform;
			
			tr.parent = temp.transform;
			// mobile과 pc의 시점 차이 예외처리. pc는 절두체를 쓰기 
			// 때문에 simulator model을 껏다 켜게 되면, 각도 변경.
			tr.localRotation = PlatformPluginsManager.IsMobile ?
					Quaternion.Euler(0f, 0f, 0f) : Quaternion.Euler(-5f, 5f, 0f);
			// All motors sit at the origin of the parent object.
			tr.localPosition = Vector3.zero;
		}

		LowQuality(temp, GUIMain.Main.unitThreshold, 3f,
			GUIMain.Main.mesh3D, GUIMain.Main.mesh2D);
	
		return temp;
	}
#endregion	
}
