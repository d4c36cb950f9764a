/*
 * Watches every frame for a sixteen-step left/right input sequence. When it completes, it either
 * starts the Lesmis level in dog mode from level select or toggles dog mode in the weightlifter
 * scene. The nested CheatCode tracks progress through a key or action sequence, advancing on each
 * matching press and starting over on any wrong one.
 */
using RhythmWeightlifter;
using UnityEngine;

public class RDCheatCode : RDBase
{
	void Start()
	{
		//Rhythm Code: Right, Left, Right, Right, Left, Right, Left, Left, Right, Left, Right, Right, Left, Right, Left, Left
		
		const RDInputAction L	= RDInputAction.Left;
		const RDInputAction R	= RDInputAction.Right;

		RDInputAction[] rhythmCode = { R, L, R, R, L, R, L, L, R, L, R, R, L, R, L, L };
		
		levelLounge = new CheatCode(rhythmCode);
	}

	/// <summary>
	/// CheckCheatCode has to be called once per frame because it reads this frame's button-down
	/// state, and it returns true only on the frame the last step matches.
	/// </summary>
	void LateUpdate()
	{
		if (levelLounge.CheckCheatCode())
		{
			printe("Go to Rhythm Dogtor");
			if (scnCurrent is scnLevelSelect scnLS)
			{
				// The level loads only when Lesmis is not NotAvailable; in any other scene, or
				// while it is locked, a completed code only prints its message.
				if (Persistence.GetStateFromLevel(Level.Lesmis) != LevelState.NotAvailable)
				{
					scnGame.loadDogMode = true;
					Persistence.UnlockAchievement(Achievement.RhythmDogtor, true);
					scnGame.levelSpeed = 1;
					scnLS.GoToLevelSequence(Level.Lesmis.ToString());
				}
			}
			else if (scnCurrent is scnRhythmWeightlifter scnRW)
			{
				scnRW.DogMode = !scnRW.DogMode;
			}

		}
	}
	
	public class CheatCode
	{
		public CheatCode(KeyCode[] _cheatCode)
		{
			keys = _cheatCode;
			actions = new RDInputAction[] { };
			usingKeys = true;

			currentIndex = 0;
		}

		public CheatCode(RDInputAction[] _cheatCode)
		{
			actions = _cheatCode;
			keys = new KeyCode[] { };
			usingKeys = false;

			currentIndex = 0;
		}

		private readonly KeyCode[] keys;

		private readonly RDInputAction[] actions;

		private readonly bool usingKeys;

		public int currentIndex;

		/// <summary>
		/// Action mode wins when both arrays are non-empty, and each constructor leaves the other
		/// array empty.
		/// </summary>
		private int length => actions.Length != 0 ? actions.Length : keys.Length;

		private bool completed => currentIndex == length;

		public bool CheckCheatCode()
		{
			// The reset runs on the call after a success, so the code can be entered again.
			if (completed)
			{
				currentIndex = 0;
			}

			bool isDown = false;
			// Key sequences wait for Unity's anyKeyDown and action sequences for Rewired's
			// any-button-down, so frames without a fresh press leave progress unchanged.
			if (actions.Length == 0 ? Input.anyKeyDown : Rewired.ReInput.controllers.GetAnyButtonDown())
			{
				if (usingKeys)
					isDown = Input.GetKeyDown(keys[currentIndex]);
				else
					isDown = ActionPressed(actions[currentIndex]);

				if (isDown)
				{
					currentIndex += 1;
				}
				else
				{
					// A wrong press is not rechecked against the first step, so it cannot also
					// begin a new attempt.
					currentIndex = 0;
				}
			}

			return completed;
		}

		private bool ActionPressed(RDInputAction inputAction)
		{
			switch (inputAction)
			{
				case RDInputAction.Cancel	: return RDInput.cancelPress;
				case RDInputAction.Main		: return RDInput.anyPlayerPress;
				case RDInputAction.Down		: return RDInput.downPress;
				case RDInputAction.Left		: return RDInput.leftPress;
				case RDInputAction.Right	: return RDInput.rightPress;
				case RDInputAction.Up		: return RDInput.upPress;
				case RDInputAction.Quit		: return RDInput.quitPressed;
				case RDInputAction.Restart	: return RDInput.restartPressed;
				case RDInputAction.Skip		: return RDInput.skipPressed;
				// Unlisted actions never match, so a sequence that contains one can never
				// complete.
				default:
					Debug.Log($"Cheatcode action not found: {inputAction}");
					return false;
			}
		}
	}

	private CheatCode levelLounge;
}
