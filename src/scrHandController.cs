/*
 * Positions and animates one room's left and right arms: it slides them in or out, raises and
 * lowers them, and presses their buttons for CPU-owned rows. UpdateHandsPositions toggles each arm
 * according to a HandUpdateType, sets slidingIn, and schedules one delayed Settle that clears the
 * flag and may shake the HUD camera; a newer call kills any pending Settle. Show raises or lowers
 * both arms, then after a lowering depresses them and either deactivates the object or reapplies
 * the arms' last actions through OnTopHandForceUpdate. Room 4 is the on-top controller: it gets no
 * X offset, draws its hands in front and never aligns to a room.
 */
using DG.Tweening;
using RDLevelEditor;
using UnityEngine;
using Random = UnityEngine.Random;

public class scrHandController : RDBase
{
	[System.NonSerialized]
	public bool slidingIn;

	[System.NonSerialized]
	public float currentVisibleY;

	public const int OnTopRoomIndex = 4;

	public RDArm leftArm;

	public RDArm rightArm;

	public int room;

	[System.NonSerialized]
	public bool startingAnimation = true;

	[System.NonSerialized]
	public bool rightArmIsCPU;

	[System.NonSerialized]
	public bool shouldShow = true;

	[System.NonSerialized]
	public HandAction lastHandAction = HandAction.Lower;

	[System.NonSerialized]
	public scrExecuteOnUpdate alignWithRoomComp;

	/// <summary>
	/// Holds the pending Settle callback so a repeated UpdateHandsPositions can kill it, and only
	/// the latest slide settles.
	/// </summary>
	private Tween settleDelayedCall;

	public const float DefaultVisibleY = 50f;

	public const float HiddenY = 0f;

	public const float MoveTime = 0.75f;

	public const float MoveCrotchets = 4f;

	public const float ChangeYDuration = 0.25f;

	public bool moveButtonsWithArms
	{
		set
		{
			leftArm.moveButtonWithArm = value;
			rightArm.moveButtonWithArm = value;
		}
	}

	private void Awake()
	{
		rightArm.SetSkin(Persistence.p1Skin);
		if (GC.twoPlayerMode)
		{
			leftArm.SetSkin(Persistence.p2Skin);
		}
		currentVisibleY = 50f;
		// Rooms 0 to 3 are spaced 3000 units apart on X, so room 2 sits at x = 6000; room 4 and
		// negative rooms keep their X.
		if (room >= 0 && room < 4)
		{
			base.transform.localPosition = base.transform.localPosition.WithX(3000 * room);
		}
		// Only the on-top controller draws its hands in front of the others.
		SetHandsInFront(room == 4);
	}

	public void HideInstant()
	{
		if (base.gameObject.activeSelf)
		{
			this.DOKill();
			leftArm.HideInstant();
			rightArm.HideInstant();
		}
	}

	public void SlideIn(float moveTimeMultiplier = 1f)
	{
		if (base.gameObject.activeSelf)
		{
			// One-player mode slides in only the right hand; two-player mode slides in both.
			HandUpdateType handType = ((!GC.twoPlayerMode) ? HandUpdateType.RightHand : HandUpdateType.BothHands);
			UpdateHandsPositions(handType, moveTimeMultiplier);
		}
	}

	public void ShowHandButtons()
	{
		if (base.gameObject.activeSelf)
		{
			leftArm.button.gameObject.SetActive(GC.twoPlayerMode);
			rightArm.button.gameObject.SetActive(true);
			leftArm.ShowHandButtons(GC.twoPlayerMode ? leftArm.twoPlayerX : leftArm.hiddenX);
			rightArm.ShowHandButtons(GC.twoPlayerMode ? rightArm.twoPlayerX : rightArm.onePlayerX);
		}
	}

	public void UpdateHandsPositions(HandUpdateType handType, float moveTimeMultiplier = 1f, bool shakeOnSettle = true)
	{
		// The base move time is scaled, so a multiplier of 2 gives 1.5 seconds.
		float num = 0.75f * moveTimeMultiplier;
		switch (handType)
		{
		case HandUpdateType.BothHands:
			leftArm.Toggle(HandAction.Show, num, true);
			rightArm.Toggle(HandAction.Show, num, true);
			break;
		case HandUpdateType.RightHand:
			leftArm.Toggle(HandAction.Hide, num);
			rightArm.Toggle(HandAction.Show, num);
			break;
		case HandUpdateType.LeftHand:
			leftArm.Toggle(HandAction.Show, num);
			rightArm.Toggle(HandAction.Hide, num);
			break;
		case HandUpdateType.LeftHandShort:
			leftArm.Toggle(HandAction.Show, num, true);
			rightArm.Toggle(HandAction.Hide, num);
			break;
		default:
			leftArm.Toggle(HandAction.Hide, num);
			rightArm.Toggle(HandAction.Show, num, true);
			break;
		}
		slidingIn = true;
		if (settleDelayedCall != null)
		{
			settleDelayedCall.Kill();
		}
		// Settle fires 0.38 s before the move ends, clamped at zero: the default 0.75 s move
		// settles after 0.37 s, and a 0.3 s move settles at once. The false argument keeps the
		// delay on scaled time.
		settleDelayedCall = DOVirtual.DelayedCall(System.Math.Max(num - 0.38f, 0f), delegate
		{
			Settle(shakeOnSettle);
		}, false);
	}

	private void OnDisable()
	{
	}

	public void Show(bool show, bool instant = false, bool deactivateAfterHiding = false, bool updateHandsAfterHiding = false, bool fromCutscene = false)
	{
		// A show request is refused when shouldShow is false; a hide request is not affected by
		// it.
		if (!base.gameObject.activeSelf || (show && !shouldShow))
		{
			return;
		}
		float num = (instant ? 0f : 0.25f);
		if (show)
		{
			// The raise is skipped when the world y already equals currentVisibleY.
			if (base.transform.position.y != currentVisibleY)
			{
				leftArm.Toggle(HandAction.Raise, num);
				rightArm.Toggle(HandAction.Raise, num);
				lastHandAction = HandAction.Raise;
			}
		}
		else
		{
			// The lowering is skipped when y is already at HiddenY (0).
			if (!(base.transform.position.y != 0f))
			{
				return;
			}
			leftArm.Toggle(HandAction.Lower, num);
			rightArm.Toggle(HandAction.Lower, num);
			// A lowering triggered from a cutscene leaves lastHandAction unchanged, so the earlier
			// state is remembered.
			if (!fromCutscene)
			{
				lastHandAction = HandAction.Lower;
			}
			// The depress and follow-up wait for the lowering time; deactivateAfterHiding takes
			// priority over updateHandsAfterHiding.
			DOVirtual.DelayedCall(num, delegate
			{
				leftArm.Depress();
				rightArm.Depress();
				if (deactivateAfterHiding)
				{
					base.gameObject.SetActive(false);
				}
				else if (updateHandsAfterHiding)
				{
					OnTopHandForceUpdate();
				}
			}).Done();
		}
	}

	public void cpuHandPress(Character cpuRowOwner = Character.Otto)
	{
		if (!base.gameObject.activeSelf)
		{
			return;
		}

		void TryPressArm(RDArm arm)
		{
			// An arm is pressed only if the CPU may use it, it has a real owner other than Otto,
			// and that owner matches the row. The default Otto argument therefore matches no arm.
			if (!arm.cpuCanUse || arm.cpuOwner == Character.Otto || arm.cpuOwner != cpuRowOwner)
			{
				return;
			}
			float num = 0.1f;
			// Paige holds the press for 0.3 s instead of 0.1 s.
			if (arm.cpuOwner == Character.Paige)
			{
				num = 0.3f;
			}
			arm.Press();
			DOVirtual.DelayedCall(num, delegate
			{
				arm.Depress();
			});
		}

		TryPressArm(leftArm);
		TryPressArm(rightArm);
	}

	public void OnTopHandForceUpdate()
	{
		startingAnimation = false;
		base.transform.localPosition = base.transform.localPosition.WithZ(-80f);
		// Each controller from room 0 up to and including this one reapplies its arms' last
		// action; for room 4 this covers rooms 0 through 4.
		for (int i = 0; i <= room; i++)
		{
			scrHandController handControllerFromInt = game.GetHandControllerFromInt(i);
			handControllerFromInt.leftArm.ToggleLast();
			handControllerFromInt.rightArm.ToggleLast();
		}
	}

	public void UnsetLastArmActions()
	{
		leftArm.UnsetLast();
		rightArm.UnsetLast();
	}

	public void cpuHandHoldDown(Character cpuRowOwner = Character.Otto)
	{
		if (!base.gameObject.activeSelf)
		{
			return;
		}

		// Uses the same matching rule as cpuHandPress, but the arm stays pressed until
		// cpuHandRelease.
		void TryPressArm(RDArm arm)
		{
			if (arm.cpuCanUse && arm.cpuOwner != Character.Otto && arm.cpuOwner == cpuRowOwner)
			{
				arm.Press();
			}
		}

		TryPressArm(leftArm);
		TryPressArm(rightArm);
	}

	public void cpuHandRelease(Character cpuRowOwner = Character.Otto)
	{
		// Unlike press and hold, the release does not check whether the object is active.
		void TryDepressArm(RDArm arm)
		{
			if (arm.cpuCanUse && arm.cpuOwner != Character.Otto && arm.cpuOwner == cpuRowOwner)
			{
				arm.Depress();
			}
		}

		TryDepressArm(leftArm);
		TryDepressArm(rightArm);
	}

	public void SetHandsInFront(bool inFront, bool beforeGameStart = false)
	{
		leftArm.SetHandsInFront(inFront, beforeGameStart);
		rightArm.SetHandsInFront(inFront, beforeGameStart);
	}

	private void Settle(bool shake)
	{
		if (base.gameObject.activeSelf)
		{
			slidingIn = false;
			if (shake && gm.hudCamera != null && base.gameObject.activeSelf)
			{
				RDUtils.Shake(gm.hudCamera, 10, 2);
			}
		}
	}

	public void ToggleAlignWithRoomComp(bool enableAlign)
	{
		// The on-top controller never aligns with a room.
		if (room == 4)
		{
			return;
		}
		// The per-frame updater is built once on first use; later calls only enable or disable it.
		if (alignWithRoomComp == null)
		{
			Material quadMaterial = game.rooms[room].renderQuad.GetComponent<Renderer>().material;
			RDCamera cam = Vfx.GetCamera(room);
			// The flip filter is fetched or added so its flipY can be read every frame.
			CameraFilterPack_FlipScreen flipComp = RDUtils.GetOrAddComponent<CameraFilterPack_FlipScreen>(cam);
			alignWithRoomComp = scrExecuteOnUpdate.Add(delegate
			{
				// The hand follows the room's render quad. With pivot Y scale 1, zoom 1 and _PosY
				// 0, newY is 0 and local y is -50, the same value restored when alignment is
				// turned off.
				float num = game.rooms[room].renderQuadPivot.localScale.y * (1f / cam.zoom);
				float num2 = 99f;
				float num3 = quadMaterial.GetFloat("_PosY") * RDBase.Vfx.RDHeight * (float)(flipComp.flipY ? (-1) : 1);
				float newY = num2 * (1f - num) + num3;
				transform.localPosition = transform.localPosition.WithY(-50f + newY);
			}, true);
		}
		alignWithRoomComp.enabled = enableAlign;
		if (!enableAlign)
		{
			base.transform.localPosition = base.transform.localPosition.WithY(-50f);
		}
	}

	public bool DoesEnumTargetLeftHand(Hand handType)
	{
		// Both counts as the left hand.
		if (handType == Hand.Both)
		{
			return true;
		}
		switch (handType)
		{
		case Hand.Left:
			return true;
		case Hand.Right:
			return false;
		case Hand.p1:
			// p1 maps to the left hand only in two-player mode with swapped inputs; p2 maps to the
			// left hand in every other case.
			return GC.twoPlayerMode && game.currentLevel.arePlayerInputsSwapped;
		case Hand.p2:
			return !GC.twoPlayerMode || !game.currentLevel.arePlayerInputsSwapped;
		default:
			return false;
		}
	}

	public bool DoesEnumTargetRightHand(Hand handType)
	{
		if (handType == Hand.Both)
		{
			return true;
		}
		// Apart from Both, the right hand is the complement of the left, so unlisted values target
		// the right hand.
		return !DoesEnumTargetLeftHand(handType);
	}
}
