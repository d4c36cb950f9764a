/// <summary>
/// Speech backend that forwards each narration request to UAP_AccessibilityManager. Enabling
/// accessibility passes the same flag as both arguments, then pauses accessibility again on builds
/// that are desktop and not mobile. The SAPI toggle and the magic-gesture setting (on only when not
/// desktop) run just on the first call per instance, guarded by startup, so later calls do nothing
/// whatever flag they pass. Speech rate and volume are passed through unchanged.
/// </summary>
public class NarrationHandler_Default : NarrationHandler
{
    private bool startup;
    public override bool IsEnabled { get { return UAP_AccessibilityManager.IsEnabled(); } }
    public override bool IsSpeaking { get { return UAP_AccessibilityManager.IsSpeaking(); } }

    protected override void InternalSay(string textToSay)
    {
        UAP_AccessibilityManager.Say(textToSay, true, true, UAP_AudioQueue.EInterrupt.Nothing | UAP_AudioQueue.EInterrupt.Navigation | UAP_AudioQueue.EInterrupt.All | UAP_AudioQueue.EInterrupt.Notification);
    }

    protected override void InternalStop()
    {
        UAP_AccessibilityManager.StopSpeaking();
    }

    protected override void InternalEnableAccessability(bool enable)
    {
        UAP_AccessibilityManager.EnableAccessibility(enable, enable);
        if (scnBase.isDesktop && !scnBase.isMobile)
        {
            UAP_AccessibilityManager.PauseAccessibility(true, false);
        }
    }

    protected override void InternalToggleSAPI(bool enable)
    {
        if (!startup)
        {
            WindowsTTS.ToggleSAPI(enable);
            UAP_AccessibilityManager.EnableMagicGestures(!scnBase.isDesktop);
            startup = true;
        }
    }

    protected override void InternalSetSpeed(int speed)
    {
        UAP_AccessibilityManager.SetSpeechRate(speed);
    }

    protected override void InternalSetVolume(int volume)
    {
        UAP_AccessibilityManager.SetSpeechVolume(volume);
    }
}
