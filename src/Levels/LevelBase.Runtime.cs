using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using RDLevelEditor;
using UnityEngine;

// Which of a tag's events run: all, only the sound events (played ahead to make up for the output latency), or the others.
public enum TaggedEventType { All, OnlySound, ExcludeSound }

public partial class LevelBase
{
	public List<LevelEvent_Base> levelEvents = new List<LevelEvent_Base>();
	public Dictionary<string, List<LevelEvent_Base>> taggedEvents = new Dictionary<string, List<LevelEvent_Base>>();
	public bool runningFromTag;
	public TaggedEventType runningTagEventType;

	#region Music, sounds, themes and hands

	public void PrepareMusic()
	{
		foreach (string song in songsUsed) Singleton<AudioManager>.Instance.FindOrLoadAudioClip(song);
	}

	public void PlayMusic(string song) => conductor.PlaySong(song, musicGroup, 1f, 0f, false, 1f);

	public void FadeOutMusic(float duration) => conductor.StopSong(duration);

	public void StartAmbiences(float fadeDuration)
	{
		// FindObjectsOfType returns only active environments, from every room.
		foreach (RDEnvironment environment in FindObjectsOfType<RDEnvironment>()) environment.StartAmbiences(fadeDuration);
	}

	public void StopAmbiences(float fadeDuration)
	{
		foreach (RDEnvironment environment in FindObjectsOfType<RDEnvironment>()) environment.StopAmbiences(fadeDuration);
	}

	public void NarrateDescription(string key) => Narration.Say(RDString.Get(key), NarrationCategory.Description);

	// A theme's backgrounds belong to the room prefab: nothing to load ahead.
	public void PreloadTheme(RDTheme theme) { }

	public void ShowThemeBackgrounds(RDTheme theme, float fadeInTime = 0f)
	{
		// Only room 0 shows the theme, and the fade-in acts on room 0.
		room0.ShowThemeBackgrounds(theme);
		if (fadeInTime > 0f) RDBase.Vfx.FadeIn(fadeInTime, 0);
	}

	public void AddThemeFX(RDThemeFX fx)
	{
		switch (fx)
		{
			// Unlike RDRoom.AddThemeFX, nothing here is recorded to remove later, and it only acts
			// on room 0.
			case RDThemeFX.ShakeOnHeartBeat: scrExecuteOnEveryHB.Add(BeatShake); break;
			case RDThemeFX.BassDropOnHit: scrExecuteOnHit.Add(() => RDBase.Vfx.BassDropNew(0, 1f, 0.35f, 0.5f, 14), HitType.Hit, true); break;
		}
	}

	public void BeatShake() => RDBase.Vfx.ShakeCam(2, 2, 0);

	// Hands: 0-3 the rooms' hands, 4 the hands on top; each controller has a left and a right arm.
	IEnumerable<RDArm> Arms(int hand, bool left = true, bool right = true)
	{
		scrHandController controller = game.GetHandControllerFromInt(hand);
		// The left arm comes first, so Arms(hand, !right, right).First() is always exactly the
		// requested arm.
		if (left) yield return controller.leftArm;
		if (right) yield return controller.rightArm;
	}

	IEnumerable<Entity> HandSprites(int hand) => Arms(hand).SelectMany(arm => arm.allSprites).Where(e => e != null);

	public void SetHandsAdditiveColor(int hand, Color color)
	{
		foreach (Entity sprite in HandSprites(hand)) sprite.SetAdditiveColor(color);
	}

	public void SetHandsOverlayColor(int hand, Color color)
	{
		foreach (Entity sprite in HandSprites(hand)) sprite.SetOverlayColor(color);
	}

	public void SetHandsBorderColor(int hand, float r, float g, float b, float a, int outline = 0)
	{
		// Only an outline value of 1 turns the outline on.
		foreach (Entity sprite in HandSprites(hand)) sprite.SetBorderColor(new Color(r, g, b, a), outline == 1);
	}

	public void SetAllHandsBorderColor(float r, float g, float b, float a)
	{
		// The loop includes the on-top hands.
		for (int hand = 0; hand <= scrHandController.OnTopRoomIndex; hand++) SetHandsBorderColor(hand, r, g, b, a);
	}

	public void SetHandsPlayersCanUse(int hand, bool left, bool right)
	{
		game.GetHandControllerFromInt(hand).leftArm.playerCanUse = left;
		game.GetHandControllerFromInt(hand).rightArm.playerCanUse = right;
	}

	public void SetHandsCPUCanUse(int hand, bool left, bool right)
	{
		game.GetHandControllerFromInt(hand).leftArm.cpuCanUse = left;
		game.GetHandControllerFromInt(hand).rightArm.cpuCanUse = right;
	}

	public void SetCPUHand(int hand, bool right) => Arms(hand, !right, right).First().SetToCharacter(Character.Otto);
	public void SetHandToIan(int hand, bool right) => Arms(hand, !right, right).First().SetToCharacter(Character.Ian);
	public void SetHandToPaige(int hand, bool right = true) => Arms(hand, !right, right).First().SetToCharacter(Character.Paige);

	#endregion

	#region Assets

	// A level's own prefab (Resources/LevelAssets/<path>), placed in the first room; a blank object stands in when it is missing.
	public GameObject LoadLevelAsset(string path) => Place(Resources.Load<GameObject>("LevelAssets/" + path), path);

	public T LoadLevelAsset<T>() where T : Component
	{
		GameObject asset = LoadLevelAsset(typeof(T).Name + "/" + typeof(T).Name);
		T component = asset.GetComponent<T>();
		return component != null ? component : asset.AddComponent<T>();
	}

	// A prefab several levels share (Resources/Prefabs/<path>).
	public GameObject LoadPublicPrefab(string path) => Place(Resources.Load<GameObject>("Prefabs/" + path), path);

	GameObject Place(GameObject prefab, string path)
	{
		Transform parent = room0 != null ? room0.transform : null;
		GameObject made = prefab != null ? Instantiate(prefab, parent) : new GameObject(path.Split('/').Last());
		if (prefab == null) made.transform.SetParent(parent, false);
		return made;
	}

	public static List<CustomAnimationData.JsonError> LoadCustomCharacter(Dictionary<string, CustomAnimationData> characters, string name, string json,
		Texture2D texture, Texture2D outline = null, Texture2D glow = null, Texture2D freeze = null)
	{
		CustomAnimationData character = new CustomAnimationData { name = name };
		character.Setup(json, texture, outline, glow, freeze);
		// A character with JSON errors is not stored. A good one replaces any character of the
		// same name, and the errors are returned either way.
		if (character.jsonErrors.Count == 0) characters[name] = character;
		return character.jsonErrors;
	}

	// Old editors wrote the flip screen event's flags as C# prints booleans (True, False), which JSON does not read.
	public static string FlipScreenFix(string rdlevelText) =>
		Regex.Replace(rdlevelText, "(\"flip[XY]\"\\s*:\\s*)(True|False)", m => m.Groups[1].Value + m.Groups[2].Value.ToLowerInvariant());

	#endregion

	#region Game over

	// The game over talk: the variant of the bar the player died at (the last bar info at or before it, else the exception),
	// picked by how many times the player died in this level.
	public void PlayGameOverDialogue(List<GameOverBarInfo> bars, GameOverBarInfo exceptionBar, string knot = "GameOver")
	{
		int diedAt = scnGame.lastBarDiedAt;
		GameOverBarInfo info = bars.Where(b => b.bar <= diedAt).OrderBy(b => b.bar).LastOrDefault();
		// A bar info with no variants falls back to the exception bar.
		if (info.deathVariantInfo == null) info = exceptionBar;
		int deaths = RDStartup.levelDeathsAtBars.TryGetValue(GetType(), out Dictionary<int, int> atBars) ? atBars.Values.Sum() : 1;
		// With 3 variants, the first death picks index 0 and a fifth death picks index 2.
		int variant = info.deathVariantInfo[Mathf.Clamp(deaths - 1, 0, info.deathVariantInfo.Length - 1)];
		ink.Run(knot, null, new Dictionary<string, object> { ["bar"] = info.bar, ["variant"] = variant });
	}

	#endregion

	#region Tags

	IEnumerable<string> TagsMatching(Dictionary<string, List<LevelEvent_Base>> source, bool all, string[] parts) =>
		source.Keys.Where(tag => all ? parts.All(tag.Contains) : parts.Any(tag.Contains));

	bool IsSoundEvent(LevelEvent_Base ev) => ev is LevelEvent_PlaySound || ev is LevelEvent_SayReadyGetSetGo;

	// Runs tagged events now (or at a beat of the bar): their own Run sees runningFromTag and plays at once.
	void RunTagged(IEnumerable<LevelEvent_Base> events, TaggedEventType type, float beat = -1f)
	{
		// The list is fixed now, so tag changes before a delayed beat do not alter it.
		List<LevelEvent_Base> toRun = events.Where(e => e.active && e.tagActive
			&& (type == TaggedEventType.All || IsSoundEvent(e) == (type == TaggedEventType.OnlySound))).ToList();
		void Run()
		{
			// The outer flags are restored, even when an event throws, so an event that runs
			// another tag returns to the outer tag's state.
			bool wasRunning = runningFromTag;
			TaggedEventType wasType = runningTagEventType;
			runningFromTag = true;
			runningTagEventType = type;
			try { foreach (LevelEvent_Base ev in toRun) ev.Run(); }
			finally { runningFromTag = wasRunning; runningTagEventType = wasType; }
		}
		if (beat >= 0f) scrExecuteOnCertainBeat.Add(Run, beat);
		else Run();
	}

	// The events of a tag (or of every tag holding it when containing, or of one such tag at random when random).
	public void RunEventsWithTag(string tag, float beat = -1f, bool random = false, bool containing = false, TaggedEventType type = TaggedEventType.All, bool onlyForCurRow = false)
	{
		// Random or containing matches tags by substring; otherwise the tag must match exactly.
		// Random with no match runs nothing.
		List<string> tags = containing || random ? TagsMatching(taggedEvents, onlyForCurRow, new[] { tag }).ToList() : new List<string> { tag };
		if (random && tags.Count > 0) tags = new List<string> { tags[UnityEngine.Random.Range(0, tags.Count)] };
		// An unknown tag runs nothing.
		RunTagged(tags.SelectMany(t => taggedEvents.TryGetValue(t, out List<LevelEvent_Base> list) ? list : new List<LevelEvent_Base>()), type, beat);
	}

	public void RunTagWithType(string tag, TaggedEventType type) => RunEventsWithTag(tag, -1f, false, false, type);

	public void RunRandomTagWithType(string tag, TaggedEventType type) => RunEventsWithTag(tag, -1f, true, true, type);

	// Every tag holding all the parts (onlyForCurRow) or any of them, e.g. "[onHit]" and "[row2]" for a hit on row 2.
	public void RunTagContaining(bool onlyForCurRow, params string[] parts) => RunTagContainingGeneric(taggedEvents, onlyForCurRow, parts);

	public void RunTagContaining(bool onlyForCurRow, TaggedEventType type, params string[] parts) =>
		RunTagged(TagsMatching(taggedEvents, onlyForCurRow || parts.Length == 1, parts).SelectMany(t => taggedEvents[t]), type);

	public void RunTagContainingGeneric(Dictionary<string, List<LevelEvent_Base>> source, bool onlyForCurRow, params string[] parts) =>
		RunTagged(TagsMatching(source, onlyForCurRow || parts.Length == 1, parts).SelectMany(t => source[t]), TaggedEventType.All);

	void SetTagsActive(IEnumerable<string> tags, bool active)
	{
		foreach (string tag in tags.ToList())
			if (taggedEvents.TryGetValue(tag, out List<LevelEvent_Base> list)) list.ForEach(e => e.tagActive = active);
	}

	public void EnableTag(string tag) => SetTagsActive(new[] { tag }, true);
	public void DisableTag(string tag) => SetTagsActive(new[] { tag }, false);
	/// <summary>
	/// Substring match, so "[row" reaches "[row1]", "[row2]" and so on.
	/// </summary>
	public void EnableTagsContaining(string part) => SetTagsActive(TagsMatching(taggedEvents, true, new[] { part }), true);
	public void DisableTagsContaining(string part) => SetTagsActive(TagsMatching(taggedEvents, true, new[] { part }), false);

	#endregion

	#region Variables and expressions

	// A public field or property of the level by name (the variables i0-i9, f0-f9, b0-b9, or anything like numMistakes).
	public object GetVariable(string name)
	{
		name = name.Trim();
		// Fields come before properties and indexers are skipped. Names are case-sensitive.
		if (GetType().GetField(name) is FieldInfo field) return field.GetValue(this);
		if (GetType().GetProperty(name) is PropertyInfo property && property.GetIndexParameters().Length == 0) return property.GetValue(this);
		throw new ArgumentException("No level variable " + name);
	}

	// An expression over the level's variables: numbers, true/false, + - * / %, comparisons (== != < > <= >=), && || ! and brackets.
	public object EvalStringWithVariables(string expression)
	{
		// Every word is looked up, so a word that is not a variable throws. In "1e5" the "e5" is
		// read as a variable name.
		string withValues = Regex.Replace(expression, "[A-Za-z_][A-Za-z0-9_]*", m =>
		{
			string word = m.Value;
			if (word == "true" || word == "false") return word;
			object value = GetVariable(word);
			// Numbers are written in the invariant culture, so 2.5 never becomes "2,5".
			return value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
		});
		// "==" and "!=" are listed before "!" so that "!=" is not read as NOT followed by "=".
		string translated = Regex.Replace(withValues, "==|!=|&&|\\|\\||!", m => m.Value switch
		{
			"==" => "=", "!=" => "<>", "&&" => " AND ", "||" => " OR ", _ => " NOT "
		});
		object result = new DataTable { Locale = CultureInfo.InvariantCulture }.Compute(translated, null);
		// Non-bool results come back as float: with i0 = 2, "i0 + 1" gives 3.
		return result is bool ? result : (object)Convert.ToSingle(result, CultureInfo.InvariantCulture);
	}

	// Text with {expressions} replaced by their values, e.g. "Hits: {i0 + 1}".
	public string EvaluateCurlyBracketsInString(string text) =>
		Regex.Replace(text, "\\{([^{}]*)\\}", m =>
		{
			// Braces cannot nest: in "{a{b}}" only "{b}" is evaluated.
			object value = EvalStringWithVariables(m.Groups[1].Value);
			return value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
		});

	#endregion
}
