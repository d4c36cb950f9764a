// Stand-in for UI Accessibility Plugin (UAP_AccessibilityManager, UAP_AudioQueue) and its Windows SAPI bridge (WindowsTTS): there is no speech engine here; nothing is spoken and the speaker is always idle.
public class UAP_AudioQueue
{
	[System.Flags]
	public enum EInterrupt
	{
		Nothing = 0,
		Navigation = 1,
		Narration = 2,
		Notification = 4,
		Instructions = 8,
		All = Navigation | Narration | Notification | Instructions,
	}
}

public static class UAP_AccessibilityManager
{
	static bool enabled;

	public static void EnableAccessibility(bool enable, bool readNotification) => enabled = enable;
	public static bool IsEnabled() => enabled;
	public static void PauseAccessibility(bool pause, bool forceRepeatActiveItem) { }
	public static void EnableMagicGestures(bool enable) { }
	public static void Say(string text, bool canBeInterrupted, bool allowVoiceOver, UAP_AudioQueue.EInterrupt interrupts) { }
	public static bool IsSpeaking() => false;
	public static void StopSpeaking() { }
	public static void SetSpeechRate(int rate) { }
	public static void SetSpeechVolume(int volume) { }
}

public static class WindowsTTS
{
	public static void ToggleSAPI(bool enable) { }
}
