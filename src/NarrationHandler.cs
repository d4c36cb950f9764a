/// <summary>
/// Base for speech backends: each public method returns with no effect when Narration.IsAvailable
/// is false, and otherwise forwards to a protected abstract method that a subclass implements. Say
/// also strips rich-text color tags before the text reaches the backend. Narration reads IsSpeaking
/// to pace its queue and IsEnabled to decide whether to speak at all.
/// </summary>
public abstract class NarrationHandler
{
	#region Public Members

	public abstract bool IsEnabled { get; }
	public abstract bool IsSpeaking { get; }

	#endregion

	#region Methods

	protected abstract void InternalSay(string textToSay);
	protected abstract void InternalStop();

	protected abstract void InternalEnableAccessability(bool enable);

	protected abstract void InternalToggleSAPI(bool enable);

	protected abstract void InternalSetSpeed(int speed);
	protected abstract void InternalSetVolume(int volume);

	public void Say(string textToSay)
	{
		if (!Narration.IsAvailable) return;

		InternalSay(RDUtils.RemoveRichTextColorTags(textToSay));
	}

	public void Stop()
	{
		if (!Narration.IsAvailable) return;

		InternalStop();
	}

	public void EnableAccessability(bool enable)
	{
		if (!Narration.IsAvailable) return;

		InternalEnableAccessability(enable);
	}

	public void ToggleSAPI(bool enable)
	{
		if (!Narration.IsAvailable) return;

		InternalToggleSAPI(enable);
	}

	public void SetSpeed(int speed)
	{
		if (!Narration.IsAvailable) return;

		InternalSetSpeed(speed);
	}

	public void SetVolume(int volume)
	{
		if (!Narration.IsAvailable) return;

		InternalSetVolume(volume);
	}

	#endregion
}
