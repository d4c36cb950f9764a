/*
 * Draws one row of a game-sound editor owned by a PropertyControl_SetGameSound: a label, an
 * optional on/off button and an embedded sound input. AddListeners must run before UpdateUI
 * because it sets offString, which UpdateControlUsed strips and appends. Toggling the label flips
 * the sound's used flag and sends the new data to the owner with this row's index. The static
 * helpers pick the mixer group and decide whether an offset field applies.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
	public class PropertyControl_GameSound : MonoBehaviour
	{
		public RectTransform           rectTransform;
		public Text                    label;
		public Button                  labelButton;
		public PropertyControl_SoundInput soundInput;
		
		string offString;

		public void AddListeners(PropertyControl_SetGameSound propertyControl, InspectorPanel.ChangeAction action, int index)
		{
			offString = RDString.colon + RDString.Get("editor.off");

			labelButton.gameObject.GetComponent<RDColorHoverEventTrigger>().enterColor = RDConstants.data.colorPalette[0];
			labelButton.onClick.AddListener(() =>
			{
				// soundData is replaced via WithNewUsed and then handed to the owner, so the owner
				// sees the flipped flag before the change action runs.
				soundInput.soundData = soundInput.soundData.WithNewUsed(!soundInput.soundData.used);
				propertyControl.UpdateSound(soundInput.soundData, index);
				action(null, soundInput.soundData.used ? "sndButtonClick" : "sndButtonClickOn");
			});

			soundInput.AddListeners(propertyControl, action, false);
		}

		public void UpdateUI(SoundDataStruct soundData, GameSoundType soundType, string labelText, bool isGroup, int index, int gameSoundHeight)
		{
			label.text = labelText;
			soundInput.soundData = soundData;
			string fallbackFilename = null;
			// An empty filename shows the default sound's file instead; for a group, the row's own
			// type is the entry at index in gameSoundGroups[soundType].
			if (soundData.filename.IsNullOrEmpty())
			{
				var actualSoundType = isGroup ? RDEditorConstants.gameSoundGroups[soundType][index] : soundType;
				fallbackFilename = RDGameSounds.defaultSounds[actualSoundType].filename;
			}
			soundInput.SetOverrideSoundFilename(fallbackFilename);
			soundInput.SetMixerPath(GetMixerPath(soundType));
			soundInput.SetShowOffset(SoundUsesOffset(soundData, soundType));
			// Only grouped rows get the on/off label button.
			labelButton.gameObject.SetActive(isGroup);
			rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, gameSoundHeight);
			UpdateControlUsed();

			soundInput.UpdateUI(null);
		}

		public void Save() => soundInput.Save();

		void UpdateControlUsed()
		{
			soundInput.gameObject.SetActive(soundInput.soundData.used);
			// Any earlier off suffix is removed first, so repeated updates add it at most once.
			label.text = label.text.Replace(offString, "") + (soundInput.soundData.used ? "" : offString);
			label.color = soundInput.soundData.used ? Color.white : Color.gray;
			label.GetComponent<RDColorHoverEventTrigger>().exitColor = label.color;
		}

		/// <summary>
		/// Offsets apply only to named external clips, and never to hand pops or mistake sounds.
		/// </summary>
		public static bool SoundUsesOffset(SoundDataStruct sound, GameSoundType soundType)
			=> !sound.filename.IsNullOrEmpty() &&
			   sound.IsExternalClip() &&
			   soundType != GameSoundType.Hand1PopSound &&
			   soundType != GameSoundType.Hand2PopSound &&
			   soundType != GameSoundType.SmallMistake &&
			   soundType != GameSoundType.BigMistake;

		/// <summary>
		/// Maps each sound type to a mixer path name; types not listed fall back to
		/// GameplaySoundsParent.
		/// </summary>
		public static string GetMixerPath(GameSoundType soundType) => soundType switch
		{
			GameSoundType.SmallMistake                                                  => "MistakesParent",
			GameSoundType.BigMistake                                                    => "MistakesParent",
			GameSoundType.Hand1PopSound                                                 => "PlayerOneHandPops",
			GameSoundType.Hand2PopSound                                                 => "PlayerTwoHandPops",
			GameSoundType.HeartExplosion                                                => "HeartExplosion00",
			GameSoundType.HeartExplosion2                                               => "HeartExplosion01",
			GameSoundType.HeartExplosion3                                               => "HeartExplosion02",
			GameSoundType.ClapSoundHold                                                 => "PlayerOneClapHoldStart",
			GameSoundType.ClapSoundHoldP2                                               => "PlayerTwoClapHoldStart",
			GameSoundType.PulseSoundHold                                                => "BeatsoundsParent",
			GameSoundType.PulseSoundHoldP2                                              => "BeatsoundsParent",
			GameSoundType.FreezeshotSound or GameSoundType.BurnshotSound or
			GameSoundType.Skipshot or GameSoundType.HoldshotSound                       => "SpecialOneshotCues",
			_                                                                           => "GameplaySoundsParent"
		};
	}
}
