using System.Collections.Generic;
using System.Diagnostics;
using DG.Tweening;
using RDLevelEditor;
using UnityEngine;
using UnityEngine.Audio;

namespace RDTools
{
	// Helpers that read the game's own state: progress, players, sounds, mixer, rooms.
	public static partial class RDUtils
	{
		public static Rank GetRank(Level level) => Persistence.GetLevelRank(level);

		public static bool Passed(Level level) => GetRank(level).passed;

		public static bool Locked(this Level level) => Persistence.GetStateFromLevel(level) == LevelState.NotAvailable;

		// Accessibility options apply to story levels, and to every level when the player asks for it.
		public static bool IsInAccessibilityScope()
			=> Persistence.GetAccessibilityScope() == AccessibilityScope.AllLevels
			|| (scnEditor.instance == null && scnGame.levelToLoadSource != LevelSource.ExternalPath);

		// In two-player mode a player's sounds come from that player's side; otherwise the pan given stays.
		public static float OverridePanFor2P(RDPlayer player, float pan)
			=> GC.twoPlayerMode && (player == RDPlayer.P1 || player == RDPlayer.P2) ? RDInput.GetPlayerSoundPan(player) : pan;

		public static float OverridePanFor2P(Row row, float pan) => OverridePanFor2P(row.GetCurrentPlayer(), pan);

		// Seconds from the start of the sound file to its beat, at the given pitch.
		public static float GetOffsetForSoundType(GameSoundType type, float pitch = 1f)
		{
			var offset = RDSongOffsets.instance.Get(RDGameSounds.Get(type).filename);
			return offset == null ? 0f : offset.offset / pitch;
		}

		// The character's default beat sound ("sndShaker"), or "Shaker" without the prefix; empty when it has none.
		public static string GetDefaultPulseSoundForCharacter(Character character, bool withoutSndPrefix)
		{
			if (!GC.defaultCharacterPulseSounds.TryGetValue(character, out string sound) || string.IsNullOrEmpty(sound)) return "";
			return withoutSndPrefix && sound.StartsWith("snd") ? sound.Substring(3) : sound;
		}

		// The typing blip of a character's dialogue ("sndSpeechPaige"); Ian's when no character speaks.
		public static AudioClip GetSpeechTickerSoundForCharacter(Character character = Character.None, string fallbackSound = null)
		{
			AudioManager audio = Singleton<AudioManager>.Instance;
			AudioClip clip = character == Character.None ? null : audio.FindOrLoadAudioClip("sndSpeech" + character);
			return clip != null ? clip : audio.FindOrLoadAudioClip(fallbackSound ?? "sndSpeechIan");
		}

		public static AudioMixerGroup GetMixerGroup(this string group) => Singleton<AudioManager>.Instance.GetMixerGroup(group);

		// Exposed mixer volumes take a 0..1 gain and are stored in decibels.
		public static void SetMixerVolume(string parameter, float volume)
			=> SetMixerParameter(parameter, volume <= 0.0001f ? -80f : 20f * Mathf.Log10(volume));

		public static void SetMixerParameter(string parameter, float value) => Singleton<AudioManager>.Instance.Mixer.SetFloat(parameter, value);

		public static void ShakeWithDuration(RDCamera camera, float seconds, int amplitude)
		{
			camera.ClearSmoothShake();
			camera.smoothShake = camera.transform.DOShakePosition(seconds, new Vector3(amplitude, amplitude, 0f), 30, 90f, false, true);
		}

		// The tutorial levels' look in the first room: notes in one colour over a background of another.
		public static void ShowTutorialTheme(Color notesColor, Color backgroundColor)
		{
			RDRoom room = RDBase.Vfx.rooms[0];
			room.ShowThemeBackgrounds(RDTheme.Tutorial);
			room.camera.backgroundColor = backgroundColor;
			room.tutorialBg.GetComponent<RDTutorial>().SetNotesColor(notesColor);
		}

		static readonly Dictionary<MeasuredOperation, Stopwatch> measurements = new Dictionary<MeasuredOperation, Stopwatch>();

		// Logs how long the rest of the frame takes from here (the operation runs to the end of the frame).
		public static void StartMeasuringTime(MeasuredOperation operation)
		{
			if (measurements.ContainsKey(operation)) return;
			Stopwatch watch = Stopwatch.StartNew();
			measurements[operation] = watch;
			DOVirtual.DelayedCall(0f, () =>
			{
				measurements.Remove(operation);
				UnityEngine.Debug.Log($"{operation}: {watch.Elapsed.TotalMilliseconds:0.0} ms");
			}, true);
		}
	}
}
