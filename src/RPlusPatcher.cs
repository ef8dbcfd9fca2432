/*
 * PatchInfo plainly holds patch and download status and progress, state, version and release note;
 * the RPlusPatcher singleton exposes a Succeed flag only it can set.
 */
using UnityEngine;

public class PatchInfo {
	public string patchPath;
	public string patchStatus;
	public float patchProgress = 0.0f;
	
	public string downloadStatus;
	public float downloadProgress = 0.0f;
	
	public string currentState;
	
	public string globalVersion;
	public string releaseNote;
}

public class RPlusPatcher : SingletonBase<RPlusPatcher> {
	//----------------------------------------------------
	// Fields
	//----------------------------------------------------
	public bool Succeed { get; private set; }
}
