/*
 * Scenes set the cached fields and then call UpdatePresence, which turns the handler's mode and
 * the current scene into a state and a details text. The abstract handler's defaults do nothing
 * and return null, -1, Disabled or empty texts, so a backend overrides only what it needs.
 * RDRichPresence owns one handler, made together with a game object that survives scene loads, and
 * passes Unity's Update and OnDestroy on to it. While no instance exists and the saved setting is
 * Disabled, Instance returns null, so callers must allow for null.
 */
using UnityEngine;
using RDLevelEditor;

// A rich presence service (Discord): shows what the player is doing.
public abstract class RDRichPresenceHandler
{
	public virtual string UserName => null;
	public virtual long UserId => -1;
	public virtual DiscordPresence Mode => DiscordPresence.Disabled;
	public virtual void Setup() { }
	public virtual void Update() { }
	public virtual void Dispose() { }
	public virtual void ClearPresence() { }
	public virtual void SetPresence(string state, string details) { }
	/// <summary>
	/// The default states fall back to an empty string, never null, so SetPresence always gets
	/// text.
	/// </summary>
	public virtual string GetGameState(string cachedLevelName) => cachedLevelName ?? "";
	public virtual string GetEditorState(string cachedSong) => cachedSong ?? "";
	public virtual string GetRWState() => "";
}

// Keeps the rich presence up to date from what the scenes report (level played, song edited, ...).
public class RDRichPresence : MonoBehaviour
{
	private static RDRichPresence _instance;
	private RDRichPresenceHandler handler;

	public string cachedLevelName;
	public LevelType cachedLevelType;
	public string cachedSong;
	public bool isCustomLevel;

	// Made on first use unless the player turned rich presence off.
	public static RDRichPresence Instance
	{
		get
		{
			// This is checked on every access, so turning the setting on later creates the object
			// on the next call; turning it off never destroys one that already exists.
			if (_instance == null && Persistence.GetDiscordPresence() != DiscordPresence.Disabled)
			{
				var go = new GameObject("RDRichPresence");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<RDRichPresence>();
				_instance.handler = new RDRichPresence_Discord();
				_instance.handler.Setup();
			}
			return _instance;
		}
	}

	/// <summary>
	/// This reads _instance directly instead of Instance, so asking for the name never creates the
	/// object or the handler.
	/// </summary>
	public static string UserName => _instance != null ? _instance.handler?.UserName : null;

	private void Update() => handler?.Update();

	private void OnDestroy() => handler?.Dispose();

	public void UpdatePresence()
	{
		if (handler == null) return;
		DiscordPresence mode = handler.Mode;
		bool inEditor = scnEditor.instance != null;
		// NoEditor clears only while the editor is open. NoCustom is handled below: in a custom
		// level it blanks the state but still sends "playingCustom".
		if (mode == DiscordPresence.Never || mode == DiscordPresence.Disabled || (inEditor && mode == DiscordPresence.NoEditor))
		{
			handler.ClearPresence();
			return;
		}
		// The editor is checked before the scene type, so it wins even when the scene is also a
		// game scene.
		if (inEditor)
			handler.SetPresence(handler.GetEditorState(cachedSong), "editing");
		else if (scnBase.instance is scnGame)
			handler.SetPresence(isCustomLevel && mode == DiscordPresence.NoCustom ? "" : handler.GetGameState(cachedLevelName),
				isCustomLevel ? "playingCustom" : "playing");
		else if (scnBase.instance is RhythmWeightlifter.scnRhythmWeightlifter)
			handler.SetPresence(handler.GetRWState(), "rhythmWeightlifter");
		else
			handler.SetPresence("", "inMenus");
	}
}
