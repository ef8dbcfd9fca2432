/*
 * Keeps an ordered list of reference items with no repeats, where index 0 is the current item.
 * Each insert path removes any existing copy first. Next and Prev rotate the list in place, so the
 * items stay the same while the front changes.
 */
using System.Collections.Generic;

public class DontOverlapStack<T> where T : class { // where : Add reference type constraint
	//----------------------------------------------------
	// Fields
	//----------------------------------------------------
	List<T> data = new List<T>();

	//----------------------------------------------------
	// Properties
	//----------------------------------------------------
	public T Current {
		get
		{
			if( data.Count == 0 )
				return null;

			return data[0];
		}
		set
		{
			// Removing first keeps each item at most once, so assigning an item already held only
			// moves it to the front.
			if( data.Contains( value ) )
				data.Remove( value );

			data.Insert( 0, value );
		}
	}

	//----------------------------------------------------
	// Methods
	//----------------------------------------------------
	public bool Next() {
		// Rotates left, so [A,B,C] becomes [B,C,A]; with one item or none it returns false.
		if( data.Count > 1 ) {
			T current = data[0];

			data.Remove( current );
			data.Add( current );
			return true;
		}
		
		return false;
	}

	public bool Prev() {
		if( data.Count > 1 ) {
			T current = data[data.Count - 1];
			
			data.Remove( current );
			data.Insert( 0, current );
			return true;
		}

		return false;
	}

	public bool RemoveCurrent() {
		return data.Remove( Current );
	}

	public void MoveFirst( T target ) {
		if( data.Contains( target ) )
			data.Remove( target );
		
		data.Insert( 0, target );
	}

	public void MoveLast( T target ) {
		if( data.Contains( target ) )
			data.Remove( target );
		
		data.Add( target );
	}

	public void Remove( T target ) {
		data.Remove( target );
	}
}
