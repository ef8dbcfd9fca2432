/*
 * Holds one value in a shared object with a public data field, so every holder of the same
 * instance sees one result; each subclass fixes the type and its starting value.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class CoroutineData< T >
{
	public T data;

	protected CoroutineData()
	{
	}

	/// <summary>
	/// Sealed, so every subclass prints its value; data must not be null when this is called.
	/// </summary>
	public sealed override string ToString()
	{
		return data.ToString();
	}
}

public class CoroutineBool : CoroutineData< bool >
{
	public CoroutineBool()
	{
		data = false;
	}
}

public class CoroutineInt : CoroutineData< int >
{
	public CoroutineInt()
	{
		data = 0;
	}
}

public class CoroutineString : CoroutineData< string >
{
	public CoroutineString()
	{
		data = null;
	}
}

public class CoroutineCommResult : CoroutineData< COMM_RESULT >
{
	public CoroutineCommResult()
	{
		data = COMM_RESULT.UNKNOWN;
	}
}

public class CoroutinePingList : CoroutineData< List<PingInfo> >
{
	public CoroutinePingList()
	{
		data = new List<PingInfo>();
	}
}

public class CoroutineByteArray : CoroutineData< byte[] >
{
	/// <summary>
	/// Leaves data null until it is set.
	/// </summary>
	public CoroutineByteArray()
	{
	}

	public CoroutineByteArray( int count )
	{
		data = new byte[ count ];
	}

	/// <summary>
	/// Stores the given array itself, so the caller and the holder share it.
	/// </summary>
	public CoroutineByteArray( byte[] data )
	{
		this.data = data;
	}
}

public class CoroutineIntArray : CoroutineData< int[] >
{
	public CoroutineIntArray( int count )
	{
		data = new int[ count ];
	}

	public CoroutineIntArray( int[] data )
	{
		this.data = data;
	}
}

public class CoroutineStringArray : CoroutineData< string[] >
{
	public CoroutineStringArray()
	{
		data = null;
	}
}
