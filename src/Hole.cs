/*
 * Marks a keyed attachment point under a fixer, with its owning object.
 */
using UnityEngine;

public class Hole : CachedComponentBase {
	public string key;

    [HideInInspector]
    public GameObject owner;

	void Awake() {
	}

	void Start () {
	
	}
	
	void Update () {
	
	}
}
