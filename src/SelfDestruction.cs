using UnityEngine;

/// <summary>
/// Deletes its object on the next update, in the editor outside play mode too, where Destroy
/// cannot be used.
/// </summary>
[ExecuteInEditMode]
public class SelfDestruction : MonoBehaviour
{
	void Update()
	{
		DestroyImmediate( gameObject );
	}
}
