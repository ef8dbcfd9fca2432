/*
 * Represents a skin mesh attached to a skeleton node, tracking its parent node and whether it sits
 * on a body or horn, and swapping materials for selection and attach-type highlighting.
 * SaveMaterial copies the renderer's materials into mats, which IsSelect false and RestoreMaterial
 * put back, so SaveMaterial must run first. UpdateMaterial paints every slot, and each Port child,
 * with the body or horn material. MoveSkin reparents this transform under its parent's skin
 * container and creates that container when it is missing.
 */
using UnityEngine;

public class SkeletonSkin : MonoBehaviour {
	public bool isHorn;
	private SkeletonNode _parent;
	public SkeletonNode Parent {
		get { return _parent; }
		set {
			// While isHorn is true, the Parent and ParentType setters leave the stored values
			// unchanged.
			if(isHorn == false) {
				_parent = value;
			}
		}
	}
	private AttachType _parentType;
	public AttachType ParentType {
		get { return _parentType; }
		set {
			if(isHorn == false) {
				_parentType = value;
			}
		}
	}

	public int ParentID {
		get {
			// 255 is returned when there is no parent.
			int returnValue = 255;
			if(Parent != null) {
				returnValue = Parent.ID;
			}
			return returnValue;
		}
	}
	private bool _selectable;
	public bool Selectable {
		get { return _selectable; }
		set {
			// Disabling the collider keeps the skin out of raycasts and out of MouseSelector
			// rectangle picks, which skip disabled colliders.
			collider.enabled = value;
			_selectable = value;
		}
	}
	private bool _isSelect;
	public bool IsSelect {
		get { return _isSelect; }
		set {
			if(renderer != null) {
				if(value == true) {
					// Selecting replaces all slots with the single select material; deselecting
					// puts mats back.
					renderer.sharedMaterial = SingletonBase<SkeletonResource>.Instance.selectMaterial;
				} else {
					renderer.sharedMaterials = mats;
				}
			}
			_isSelect = value;
		}
	}
	public Material[] mats;
	public void SaveMaterial() {
		if(renderer == null) {
			return;
		}
		Material[] buffer = renderer.sharedMaterials;
		if(buffer != null) {
			mats = buffer;
		}
	}

	public void UpdateMaterial() {
		// Attach types other than Body and Horn leave the renderer as it is, but the Port children
		// are still recolored below.
		switch(ParentType) {
		case AttachType.Body:
			{
				if(renderer.sharedMaterials.Length != 1) {
					Material[] bodyMats = new Material[renderer.sharedMaterials.Length];
					for(int i = 0; i < bodyMats.Length; i++) {
						bodyMats[i] = SingletonBase<SkeletonResource>.Instance.bodyMaterial;
					}
					renderer.sharedMaterials = bodyMats;
				} else {
					renderer.sharedMaterial = SingletonBase<SkeletonResource>.Instance.bodyMaterial;
				}

			}break;
			
		case AttachType.Horn:
			{
				if(renderer.sharedMaterials.Length != 1) {
					Material[] hornMats = new Material[renderer.sharedMaterials.Length];
					for(int i = 0; i < hornMats.Length; i++) {
						hornMats[i] = SingletonBase<SkeletonResource>.Instance.hornMaterial;
					}
					renderer.sharedMaterials = hornMats;
				} else {
					renderer.sharedMaterial = SingletonBase<SkeletonResource>.Instance.hornMaterial;
				}
			}break;
		}
		ChangeChildrenMaterial();
	}
	public void RestoreMaterial() {
		if(mats != null) {
			renderer.sharedMaterials = mats;
		}
		ChangeChildrenMaterial(true);
		// Reapplying IsSelect keeps a selected skin highlighted after the restore.
		IsSelect = _isSelect;
	}
	private void ChangeChildrenMaterial(bool isRestore = false) {
		Port[] obstacleArray = GetComponentsInChildren<Port>();
		foreach(Port p in obstacleArray) {
			if(isRestore) {
				p.renderer.sharedMaterial = p.normalMaterial;
			} else {
				// Any attach type other than Body gives the Ports the horn material.
				p.renderer.sharedMaterial = ParentType == AttachType.Body ? SingletonBase<SkeletonResource>.Instance.bodyMaterial : SingletonBase<SkeletonResource>.Instance.hornMaterial;
			}
		}
		
	}
	public void MoveSkin() {
		if(Parent == null) {
			return;
		}
		Transform parent = null;
		if(Parent is SkeletonRobot) {
			parent = (Parent as SkeletonRobot).skin;
		} else if(Parent is SkeletonJoint) {
			SkeletonJoint j = Parent as SkeletonJoint;
			Transform p = ParentType == AttachType.Body ? j.body.transform : j.horn.transform;
			// The container is the child named "skin" under the joint's body or horn, depending on
			// ParentType.
			parent = p.FindChild("skin");
			if(parent == null) {
				// A new container sits exactly on p with identity rotation and unit scale, so the
				// skin keeps its offset relative to p.
				parent = new GameObject("skin") {
					transform = {
						parent = p,
						localPosition = Vector3.zero,
						localRotation = Quaternion.identity,
						localScale = Vector3.one
					}
				}.transform;
			}
		}
		// If Parent is neither a robot nor a joint, parent stays null and the skin moves to the
		// scene root.
		transform.parent = parent;
	}
}
