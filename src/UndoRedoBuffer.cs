using System.Collections;

/// <summary>
/// 데이터 관리를 위한 리스트, 리스트 내 Item을 뺀다고 해도 다른 데이터는 자리이동이 없다.
/// </summary>
public class UndoRedoBuffer {
	//----------------------------------------------------
	// Fields
	//----------------------------------------------------
	protected ArrayList _buffer = new ArrayList();
	/// <summary>
	/// -1 means empty; otherwise this is the index of the current state. Undo needs an index above
	/// 0, so the first entry is a base state that cannot be undone.
	/// </summary>
	int _idx = -1;
	
	//----------------------------------------------------
	// Properties
	//----------------------------------------------------
	public bool CanUndo { get { return _Idx > 0; } }
	public bool CanRedo { get { return _Idx < _LastIndex; } }
	public int Count { get { return _buffer.Count; } }
	protected int _LastIndex { get { return Count - 1; } }
	protected int _Idx {
		get { return _idx; }
		set { _idx = value; }
	}

	//----------------------------------------------------
	// Methods
	//----------------------------------------------------
	public object Undo() {
		// Callers must check CanUndo first. At index 0, the lookup at -1 throws.
		_Idx--;
		return _buffer[_Idx];
	}

	public object Redo() {
		_Idx++;
		return _buffer[_Idx];
	}

	public void Clear() {
		_buffer.Clear();
		_Idx = -1;
	}

	/// <summary>
	/// Adding anywhere but the end first discards the redo entries. For example, 5 entries at index
	/// 2 drop entries 3 and 4, and the new entry becomes index 3.
	/// </summary>
	public void Add( object data ) {
		// List의 끝이 아닌 곳에서 Add를 했다면 List의 끝까지 모든 요소를 지운다.
		while( _Idx < _LastIndex ) {
			_buffer.RemoveAt( _Idx + 1 );
		}

		_buffer.Add( data );
		// The index now points at the entry just added.
		_Idx++;
	}
}
