using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs steps one after another in one coroutine on the given behaviour: actions run at once,
/// routines (and delays) are waited for before the next step.
/// e.g. new CoroutineRunner(this).Add(routine).AddDelay(0.1f).Add(action).RunCoroutine();
/// </summary>
public class CoroutineRunner
{
	private MonoBehaviour _owner;
	private List<object> _steps = new List<object>();

	public CoroutineRunner( MonoBehaviour owner )
	{
		_owner = owner;
	}

	public CoroutineRunner Add( IEnumerator routine )
	{
		_steps.Add( routine );
		return this;
	}

	public CoroutineRunner Add( Action action )
	{
		_steps.Add( action );
		return this;
	}

	public CoroutineRunner AddDelay( float seconds )
	{
		return Add( _Delay( seconds ) );
	}

	public CoroutineRunner AddLoadLevel( int level )
	{
		return Add( delegate() { Application.LoadLevel( level ); } );
	}

	public void RunCoroutine()
	{
		_owner.StartCoroutine( _Run( _steps.ToArray() ) );
	}

	private IEnumerator _Run( object[] steps )
	{
		for( int i = 0; i < steps.Length; ++i )
		{
			Action action = steps[ i ] as Action;
			if( action != null )
				action();
			else
				yield return _owner.StartCoroutine( ( IEnumerator )steps[ i ] );
		}
	}

	private static IEnumerator _Delay( float seconds )
	{
		yield return new WaitForSeconds( seconds );
	}
}
