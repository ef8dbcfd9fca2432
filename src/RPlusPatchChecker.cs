/*
 * Singleton holding fixed folder names and a version location, two DarkLauncher references, and
 * public isDone, isAvailable and message holders created along with the instance.
 */
using UnityEngine;

public class RPlusPatchChecker : SingletonBase<RPlusPatchChecker> {
	//----------------------------------------------------
	// Consts
	//----------------------------------------------------
	const string versionWebPath = "http://updates.example/r+motion_platform/version/";
	const string checkerFolder = "Checker";
	const string patcherFolder = "Patcher";

	//----------------------------------------------------
	// Values
	//----------------------------------------------------
	public DarkLauncher.DarkLauncher checker;
	public DarkLauncher.DarkLauncher patcher;
	
	/// <summary>
	/// Both flags and the message are created at construction, so readers find them non-null unless
	/// code reassigns these public fields.
	/// </summary>
	public CoroutineBool isDone = new CoroutineBool();
	public CoroutineBool isAvailable = new CoroutineBool();

	public CoroutineString message = new CoroutineString();

	//----------------------------------------------------
	// Methods
	//----------------------------------------------------
	public void CheckUpdate() {
	}
}
