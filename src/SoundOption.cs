using System;

/// <summary>
/// A sound the UI audio manager plays for a kind of button; set in the inspector.
/// </summary>
[Serializable]
public class SoundOption
{
}
