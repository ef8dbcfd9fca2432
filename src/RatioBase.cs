using UnityEngine;

/// <summary>
/// RPlus.Const.changingResolutionTime의 변화에 따라 OnChangeResolution에서 Relative Function을 처리합니다.
/// Poll을 통해 Resolution을 체크하며, OnEnable을 통해서도 체크합니다.
/// 
/// RelativeBase는 CalculatedSize를 계산하는 함수가 포함됩니다. RelativeBase를 상속받아 대부분의 기능들을 수행합니다.
/// </summary>
public abstract class RatioBase : MonoBehaviour {
	//----------------------------------------------------
	// Fields
	//----------------------------------------------------
	protected float _prevRatio = 0.0f;
	/// <summary>
	/// Set by the ratio poll and cleared by OnChangeResolution, so each change runs the update
	/// once.
	/// </summary>
	bool _doUpdate = false;

	[SerializeField]
	protected float _ratio = 1.0f;
	float _changingResolutionTime = -1.0f;

	//----------------------------------------------------
	// Update / OnChangeResolution
	//----------------------------------------------------
	public virtual void OnChangeResolution() {
		// Recording the shared stamp lets OnEnable rerun only if the resolution changed while this
		// object was disabled.
		_changingResolutionTime = RPlus.Const.changingResolutionTime;
		_doUpdate = false;
	}

	protected void OnEnable() {
		if( RPlus.Const.changingResolutionTime != _changingResolutionTime ) {
			OnChangeResolution();
		}
	}

	protected virtual void Update() {
		if( enabled == false )
			return;
		
		_PollRatioValue();

		if( _doUpdate ) {
			OnChangeResolution();
		}
	}

	private void _PollRatioValue() {
		// NaN never equals itself, so without this check every frame would count as a change.
		if( float.IsNaN( _ratio ) ) {
			return;
		}

		// _prevRatio starts at 0, so any non-zero ratio triggers an update on the first Update.
		if( _ratio != _prevRatio ) {
			_prevRatio = _ratio;
			_doUpdate = true;
		}
	}
}
