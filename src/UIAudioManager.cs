using UnityEngine;

/// <summary>
/// Plays the UI sounds: the scene's one audio manager (UIMotionAudio in the motion editor) is
/// reached through the static PlaySound calls. A button with a negative audioIndex gets the sound
/// _GetSound chooses for its kind; other buttons get sounds[audioIndex]; the log plays the notice
/// and warning sounds.
/// </summary>
public class UIAudioManager : MonoBehaviour
{
	public enum SoundType
	{
		CommonButton,
		Notice,
		Warning
	}

	private static UIAudioManager _instance;

	public SoundOption commonButtonSound;
	public SoundOption noticeSound;
	public SoundOption warningSound;

	/// <summary>
	/// Sounds picked by a button's audioIndex.
	/// </summary>
	public SoundOption[] sounds;

	protected virtual void Awake()
	{
		_instance = this;
	}

	protected virtual void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	public static void PlaySound(SoundType type)
	{
		if (_instance == null)
			return;

		switch (type)
		{
		case SoundType.CommonButton:
			_instance._Play(_instance.commonButtonSound);
			break;
		case SoundType.Notice:
			_instance._Play(_instance.noticeSound);
			break;
		case SoundType.Warning:
			_instance._Play(_instance.warningSound);
			break;
		}
	}

	public static void PlaySound(UIButtonBase button)
	{
		if (_instance == null)
			return;

		_instance._Play(_instance._GetSound(button));
	}

	public static void PlaySound(int index)
	{
		if (_instance == null)
			return;

		_instance._Play(_instance.sounds[index]);
	}

	/// <summary>
	/// The sound for a kind of button, or null when this manager has none for it (a subclass may
	/// then choose one).
	/// </summary>
	protected virtual SoundOption _GetSound(UIButtonBase button)
	{
		if (button is UICommonButton || button is UIToggleButton || button is UITabButton2 || button is UIListItem3)
		{
			return commonButtonSound;
		}
		return null;
	}

	/// <summary>
	/// A null sound plays nothing. SoundOption holds no clip and the engine stand-in has no audio
	/// output, so choosing the sound is where this ends here.
	/// </summary>
	private void _Play(SoundOption sound)
	{
	}
}
