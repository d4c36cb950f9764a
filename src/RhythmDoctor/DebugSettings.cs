/*
 * Holds debug and player options as private serialized fields, each behind a property whose setter
 * stores the new value and then calls Save. A few setters also apply the option right away:
 * PaigeStays to Persistence, PauseOnFocusLost to Application.runInBackground, and
 * UnlimitedFramerate to Application.targetFrameRate. One shared instance is exposed through the
 * static instance field.
 */
using UnityEngine;

namespace RhythmDoctor
{
	public class DebugSettings
	{
		public bool Debug
		{
			get
			{
				return debug;
			}
			set
			{
				debug = value;
				Save(true);
			}
		}

		public bool NoPro
		{
			get
			{
				return noPro;
			}
			set
			{
				noPro = value;
				Save(true);
			}
		}

		public bool Auto
		{
			get
			{
				return auto;
			}
			set
			{
				auto = value;
				Save(true);
			}
		}

		public bool BeatSounds
		{
			get
			{
				return beatSounds;
			}
			set
			{
				beatSounds = value;
				Save(true);
			}
		}

		public bool ForceNoSteamworks
		{
			get
			{
				return forceNoSteamworks;
			}
			set
			{
				forceNoSteamworks = value;
				Save(true);
			}
		}

		public bool EmulateMobile
		{
			get
			{
				return emulateMobile;
			}
			set
			{
				emulateMobile = value;
				Save(true);
			}
		}

		public bool InstantDialogue
		{
			get
			{
				return instantDialogue;
			}
			set
			{
				instantDialogue = value;
				Save(true);
			}
		}

		public bool SkipMenuTransitions
		{
			get
			{
				return skipMenuTransitions;
			}
			set
			{
				skipMenuTransitions = value;
				Save(true);
			}
		}

		public bool PaigeStays
		{
			get
			{
				return paigeStays;
			}
			set
			{
				// The ending flag is passed to Persistence before the local field changes.
				Persistence.SetPaigeEnding(value);
				paigeStays = value;
				Save(true);
			}
		}

		public bool DebugAmbience
		{
			get
			{
				return debugAmbience;
			}
			set
			{
				debugAmbience = value;
				Save(true);
			}
		}

		public bool RunningOnSteamDeck
		{
			get
			{
				return runningOnSteamDeck;
			}
			set
			{
				runningOnSteamDeck = value;
				Save(true);
			}
		}

		public bool GiveAchievements
		{
			get
			{
				return giveAchievements;
			}
			set
			{
				giveAchievements = value;
				Save(true);
			}
		}

		public WindowMovement WindowMovement
		{
			get
			{
				return windowMovement;
			}
			set
			{
				windowMovement = value;
				Save(true);
			}
		}

		public SystemLanguage Language
		{
			get
			{
				return language;
			}
			set
			{
				language = value;
				Save(true);
			}
		}

		public bool PauseOnFocusLost
		{
			get
			{
				return pauseOnFocusLost;
			}
			set
			{
				// The value is inverted: pausing when focus is lost means the app must not run in
				// the background, so true sets runInBackground to false.
				Application.runInBackground = !value;
				pauseOnFocusLost = value;
				Save(true);
			}
		}

		public bool UnlimitedFramerate
		{
			get
			{
				return unlimitedFramerate;
			}
			set
			{
				// Unlimited sets a target of 10000 frames per second; otherwise the rate is capped
				// at 120.
				Application.targetFrameRate = (value ? 10000 : 120);
				unlimitedFramerate = value;
				Save(true);
			}
		}

		private void Save(bool saveAsText)
		{
		}

		/// <summary>
		/// Created once when the type initializes, so it starts with the field defaults below and
		/// no setter side effects run.
		/// </summary>
		public static readonly DebugSettings instance = new DebugSettings();

		[SerializeField]
		private bool debug;

		[SerializeField]
		private bool noPro;

		[SerializeField]
		private bool auto;

		/// <summary>
		/// Beat sounds start on, unlike most other flags here.
		/// </summary>
		[SerializeField]
		private bool beatSounds = true;

		[SerializeField]
		private bool forceNoSteamworks;

		[SerializeField]
		private bool emulateMobile;

		[SerializeField]
		private bool instantDialogue;

		[SerializeField]
		private bool skipMenuTransitions;

		[SerializeField]
		private bool paigeStays;

		[SerializeField]
		private bool debugAmbience;

		[SerializeField]
		private bool runningOnSteamDeck;

		[SerializeField]
		private bool giveAchievements;

		[SerializeField]
		private WindowMovement windowMovement;

		/// <summary>
		/// English is the default language.
		/// </summary>
		[SerializeField]
		private SystemLanguage language = SystemLanguage.English;

		/// <summary>
		/// Starts true, but the initializer does not touch Application.runInBackground; only the
		/// property setter does.
		/// </summary>
		[SerializeField]
		private bool pauseOnFocusLost = true;

		[SerializeField]
		private bool unlimitedFramerate;
	}
}
