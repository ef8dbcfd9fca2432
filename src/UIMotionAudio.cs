/*
 * Chooses a button's sound: the base choice comes first, and only when that is null do timeline
 * backgrounds and timeline items get fallbacks.
 */
using UnityEngine;

public class UIMotionAudio : UIAudioManager {
	public SoundOption timelineBackgroundSound;

	protected override SoundOption _GetSound(UIButtonBase button) {
		var sound = base._GetSound(button);

		if (sound == null) {
			if (button is UITimelineBackground) {
				sound = timelineBackgroundSound;
			}
			else if (button is UITimelineItem) {
				sound = commonButtonSound;
			}
		}
		
		return sound;
	}
}
