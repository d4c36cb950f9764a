/*
 * Wraps the Discord Game SDK as a rich presence handler that reconnects on its own. Setup makes
 * the first attempt to create the client. If creation fails, or if pumping callbacks throws,
 * Dispose drops the client and sets a retry time 5 s later in unscaled time, which Update checks
 * while there is no client. While a client exists, Update runs its callbacks, and those callbacks
 * fill UserName and UserId. SetPresence localizes the details, shortens both strings and sends an
 * activity, and the Get…State methods build the text that callers pass in.
 */
using Discord;
using RDTools;
using UnityEngine;

public class RDRichPresence_Discord : RDRichPresenceHandler
{
    private Discord.Discord discord;
    /// <summary>
    /// Stays -1 until the first current-user update arrives.
    /// </summary>
    private long currentUserID = -1;
    private string currentUsername;
    private float nextReconnectTime;
    private const float reconnectInterval = 5f;
    public override string UserName => currentUsername;
    public override long UserId => currentUserID;
    public override DiscordPresence Mode => Persistence.GetDiscordPresence();

    public override void Setup()
    {
        TryInitDiscord();
    }

    private void TryInitDiscord()
    {
        const long id = 0L;
        const uint steamId = 0u;
        try
        {
            // If construction throws, discord stays null and Dispose sets the time of the next
            // attempt.
            discord = new Discord.Discord(id, (ulong)CreateFlags.NoRequireDiscord);
        }
        catch (System.Exception ex)
        {
            RDBaseDll.printes($"Discord is not initialized: {ex}");
            Dispose();
        }
        if (discord != null)
        {
            try
            {
                // A failure to register Steam is only logged and does not stop the rest of
                // initialization.
                discord.GetActivityManager().RegisterSteam(steamId);
            }
            catch (ResultException ex)
            {
                RDBaseDll.printes("Discord: failed to register steam launch method: " + ex.Message);
            }
            // The handler fires only after RunCallbacks runs in Update. A new handler is attached
            // on each successful initialization.
            discord.GetUserManager().OnCurrentUserUpdate += delegate
            {
                User currentUser = discord.GetUserManager().GetCurrentUser();
                currentUsername = currentUser.Username;
                currentUserID = currentUser.Id;
            };
        }
    }

    private void ScheduleReconnect()
    {
        nextReconnectTime = Time.unscaledTime + reconnectInterval;
    }

    public override void Dispose()
    {
        if (discord != null)
        {
            discord.Dispose();
            discord = null;
        }
        // A retry is scheduled even on an explicit Dispose, so Update will try to create the
        // client again 5 s later.
        ScheduleReconnect();
    }

    public override void Update()
    {
        if (discord == null)
        {
            if (Time.unscaledTime >= nextReconnectTime)
            {
                TryInitDiscord();
            }
            return;
        }
        try
        {
            discord.RunCallbacks();
        }
        catch (System.Exception)
        {
            // Any exception from the callbacks discards the client, and reconnection is left to
            // the timer.
            Dispose();
        }
    }

    public override void ClearPresence()
    {
        discord?.GetActivityManager().ClearActivity(delegate
        {
        });
    }

    public override void SetPresence(string state, string details)
    {
        if (discord == null)
        {
            return;
        }
        // Non-empty details act as the suffix of a localization key under "discord.".
        if (!RDUtils.IsNullOrEmpty(details))
        {
            details = RDString.Get("discord." + details);
        }
        // Both strings are cut down to at most 127 through RDUtils.TruncateAnyEncoding before they
        // are sent.
        state = RDUtils.TruncateAnyEncoding(state, 127);
        details = RDUtils.TruncateAnyEncoding(details, 127);
        Activity activity = default(Activity);
        activity.State = state;
        activity.Details = details;
        activity.Assets.LargeImage = "rhythm_doctor_icon_for_fb_png";
        activity.Assets.LargeText = "Samurai.";
        Activity activity2 = activity;
        discord?.GetActivityManager().UpdateActivity(activity2, delegate
        {
        });
    }

    public override string GetRWState()
    {
        // The saved score for "RhythmWeightlifter" replaces the [score] placeholder in the
        // localized text.
        return RDString.Get("rhythmWeightlifter.score").Replace("[score]", Persistence.GetLevelScore("RhythmWeightlifter").ToString());
    }

    public override string GetGameState(string cachedLevelName)
    {
        if (!string.IsNullOrEmpty(cachedLevelName))
        {
            return cachedLevelName;
        }
        return string.Empty;
    }

    public override string GetEditorState(string cachedSong)
    {
        if (!string.IsNullOrEmpty(cachedSong))
        {
            // When the song name is null or empty, the method returns an empty string instead of
            // the localized template.
            return RDString.Get("discord.editedLevel").Replace("[level]", cachedSong);
        }
        return string.Empty;
    }
}
