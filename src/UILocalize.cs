using UnityEngine;

/// <summary>
/// Shows the current language's text for key on the label of its object. With no key, the
/// label's own text is taken as the key (ResetKey forgets the key, so the next Localize takes
/// whatever text was set meanwhile).
/// </summary>
public class UILocalize : MonoBehaviour
{
	public string key;

	private UILabel _label;
	private bool _started = false;
	private string _localizedLanguageCode;

	protected UILabel label
	{
		get
		{
			if( _label == null )
				_label = GetComponent<UILabel>();
			return _label;
		}
	}

	protected void Start()
	{
		_started = true;
		Localize();
	}

	/// <summary>
	/// Catches a language change made while this object was inactive.
	/// </summary>
	protected void OnEnable()
	{
		if( _started && _localizedLanguageCode != SingletonBase<Localization>.Instance.currentLanguageCode )
			Localize();
	}

	public virtual void Localize()
	{
		if( label == null )
			return;

		if( string.IsNullOrEmpty( key ) )
			_ChangeKey( label.text );

		Localization localization = SingletonBase<Localization>.Instance;
		label.text = localization.Get( key );
		_localizedLanguageCode = localization.currentLanguageCode;
	}

	public void ResetKey()
	{
		key = string.Empty;
	}

	protected virtual void _ChangeKey( string text )
	{
		key = text;
	}
}
