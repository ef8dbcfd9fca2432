/*
 * Fetches the T component from the given GameObject on first read and reuses it afterwards.
 */
using UnityEngine;

public class CachedComponent<T> where T : Component {
	T _cachedField;
	GameObject _go;
	
	public CachedComponent(GameObject go) {
		_go = go;
	}
	
	public T Component {
		get {
			if (_cachedField == null) {
				_cachedField = _go.GetComponent<T>();
			}
			return _cachedField;
		}
	}

}
