/*
 * Base for skeleton nodes, either a robot root or a joint, each keeping a list of skins.
 * ChildNodes and ParentNode walk the transform tree past a joint's body and horn transforms.
 * Select, Cancel, AddSkin and RemoveSkin keep skin materials in step with the select flag, and
 * CombineCollider merges the skins into one mesh collider.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class SkeletonNode : CachedComponentBase {
	public abstract int ID { get; set; }
	public bool select;
	public List<SkeletonSkin> skins = new List<SkeletonSkin>();
    
	/// <summary>
	/// A robot's children are its direct child transforms; a joint's are the children of both its
	/// body and its horn; other node types get an empty array. A new array is built on each read.
	/// </summary>
	public SkeletonNode[] ChildNodes {
		get {
			List<SkeletonNode> list = new List<SkeletonNode>();
			if (this is SkeletonRobot) {
				SkeletonRobot robot = this as SkeletonRobot;
				foreach (Transform child in robot.transform) {
					SkeletonNode node = child.GetComponent<SkeletonNode>();
					if (node != null) {
						list.Add(node);
					}
				}
			} else if (this is SkeletonJoint) {
				SkeletonJoint joint = this as SkeletonJoint;
				foreach (Transform child in joint.body.transform) {
					SkeletonNode node = child.GetComponent<SkeletonNode>();
					if (node != null) {
						list.Add(node);
					}
				}
				foreach (Transform child in joint.horn.transform) {
					SkeletonNode node = child.GetComponent<SkeletonNode>();
					if (node != null) {
						list.Add(node);
					}
				}
			}
			return list.ToArray();
		}
	}

	public SkeletonNode ParentNode {
		get {
			// A node attached to a horn has the horn as parent and the body above it, so the
			// grandparent is checked first. A node with no parent has no parent node.
			if (CachedTransform.parent == null) { return null; }
			Transform grandParent = CachedTransform.parent.parent;
			SkeletonNode bodyNode = grandParent != null ? grandParent.GetComponent<SkeletonNode>() : null;
			if (bodyNode != null) {
				return bodyNode;
			} else {
				return CachedTransform.parent.GetComponent<SkeletonNode>();
			}
		}
	}

	/// <summary>
	/// Horn when the direct parent carries a ServoController, otherwise Body.
	/// </summary>
	public AttachType ParentType {
		get {
			ServoController hornNode = CachedTransform.parent.GetComponent<ServoController>();
			return hornNode == null ? AttachType.Body : AttachType.Horn;
		}
	}

	/// <summary>
	/// Only non-horn skins take the selection look; Cancel restores every skin.
	/// </summary>
	public void Select() {
		select = true;
		foreach (SkeletonSkin skin in skins) {
			if (!skin.isHorn) {
				skin.UpdateMaterial();
			}
		}
	}

	public void Cancel() {
		foreach (SkeletonSkin skin in skins) {
			skin.RestoreMaterial();
		}
		select = false;
	}

	/// <summary>
	/// Never adds a duplicate, but always sets Parent and, when the node is selected, applies the
	/// selection material.
	/// </summary>
	public void AddSkin(SkeletonSkin s) {
		if (s == null) { return; }
		if (!skins.Contains(s)) {
			skins.Add(s);
		}
		s.Parent = this;
		if (select) {
			s.UpdateMaterial();
		}
	}

	/// <summary>
	/// The material is restored only when the node is selected; Parent is left as it was.
	/// </summary>
	public void RemoveSkin(SkeletonSkin s) {
		if (s == null) { return; }
		if (skins.Contains(s)) {
			skins.Remove(s);
		}
		if (select) {
			s.RestoreMaterial();
		}
	}

	public virtual void CombineCollider() {
		MeshCollider collider = GetComponent<MeshCollider>();
		if (collider == null) {
			collider = gameObject.AddComponent<MeshCollider>();
		}
		List<CombineInstance> combineInstanceList = new List<CombineInstance>();
		foreach (var skin in skins) {
			MeshFilter smf = skin.GetComponent<MeshFilter>();
			if (smf.sharedMesh == null) { continue; }
			Mesh mesh = smf.sharedMesh;
			Matrix4x4 offset = Matrix4x4.identity;
			if (mesh.vertexCount > 600) {
				mesh = MakeCube(smf.sharedMesh.bounds.size);
				// MakeCube is centered on the origin, so the offset moves the box to the mesh's
				// bounds center; a center of (0,1,0) shifts it up by 1.
				offset = Matrix4x4.TRS(smf.sharedMesh.bounds.center, Quaternion.identity, Vector3.one);
			}
			combineInstanceList.Add(new CombineInstance() {
				mesh = mesh,
				transform = transform.worldToLocalMatrix * smf.transform.localToWorldMatrix * offset
			});
		}

		Mesh newMesh = new Mesh();
		newMesh = new Mesh();
		newMesh.CombineMeshes(combineInstanceList.ToArray(), true, true);

		collider.sharedMesh = newMesh;
	}

	/// <summary>
	/// Builds a box of the given size centered at the origin: size (2,4,6) gives corners at ±1, ±2,
	/// ±3. Each face has its own four vertices, so RecalculateNormals yields flat normals per face.
	/// </summary>
	public static Mesh MakeCube(Vector3 size) {
		Vector3 span = size / 2f;
		Mesh m = new Mesh();
		m.vertices = new Vector3[] {
			// front
			new Vector3(-span.x,  span.y, -span.z),
			new Vector3( span.x,  span.y, -span.z),
			new Vector3( span.x, -span.y, -span.z),
			new Vector3(-span.x, -span.y, -span.z),
			// top
			new Vector3(-span.x,  span.y,  span.z),
			new Vector3( span.x,  span.y,  span.z),
			new Vector3( span.x,  span.y, -span.z),
			new Vector3(-span.x,  span.y, -span.z),
			// back
			new Vector3(-span.x, -span.y, span.z),
			new Vector3( span.x, -span.y, span.z),
			new Vector3( span.x,  span.y, span.z),
			new Vector3(-span.x,  span.y, span.z),
			// bottom
			new Vector3(-span.x, -span.y, -span.z),
			new Vector3( span.x, -span.y, -span.z),
			new Vector3( span.x, -span.y,  span.z),
			new Vector3(-span.x, -span.y,  span.z),
			// left
			new Vector3(-span.x,  span.y,  span.z),
			new Vector3(-span.x,  span.y, -span.z),
			new Vector3(-span.x, -span.y, -span.z),
			new Vector3(-span.x, -span.y,  span.z),
			// right
			new Vector3( span.x,  span.y, -span.z),
			new Vector3( span.x,  span.y, span.z),
			new Vector3( span.x, -span.y,  span.z),
			new Vector3( span.x, -span.y, -span.z),
		};

		// 24 vertices / 4 per face × 2 triangles × 3 indices gives 36 indices.
		int[] tris = new int[m.vertices.Length / 4 * 2 * 3];

		int t = 0;
		for (int i = 0; i < m.vertices.Length; i += 4) {
			// Each quad i..i+3 splits into triangles (i, i+1, i+2) and (i, i+2, i+3).
			tris[t++] = i;
			tris[t++] = i + 1;
			tris[t++] = i + 2;

			tris[t++] = i;
			tris[t++] = i + 2;
			tris[t++] = i + 3;
		}
		m.triangles = tris;
		m.RecalculateNormals();

		return m;
	}
}
