/*
 * Level event that, on its bar, shows, hides, raises or lowers hands in each selected room. For
 * each room, Run picks that room's hand controller, records the action and applies the
 * visible-area alignment. It then toggles one arm or both. The EnableIf methods mark when
 * forceRaise and extent apply, which matches how Run uses them.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using RDTools;

namespace RDLevelEditor
{
	[LevelEventInfo(LevelEventExecutionTime.OnBar, 0, RoomsUsage.ManyRoomsAndOnTop, true, true, true, false, -10, false)]
	public class LevelEvent_ShowHands : LevelEvent_Base
	{
		[JsonProperty("", "", null, "", false, true, null, null)]
		[Hand]
		public Hand hand { get; set; } = Hand.Right;

		[JsonProperty("", "", null, "", false, true, null, null)]
		[Dropdown(null, true)]
		public HandAction action { get; set; }

		[JsonProperty("", "", null, "", false, true, "EnableExtentIf", null)]
		[ToggleGroup(false, null, null, null, true, 14)]
		public HandExtent extent { get; set; }

		[JsonProperty("", "", "editor.ShowHands.transition", "", false, true, null, null)]
		[ToggleGroup(false, null, "editor.ShowHands.instant", null, true, 14)]
		public bool instant { get; set; }

		[JsonProperty("", "", null, "", false, true, "EnableForceRaiseIf", null)]
		[Checkbox]
		public bool forceRaise { get; set; } = true;

		[JsonProperty("align", "", null, "", false, true, null, null)]
		[ToggleGroup(false, null, null, null, true, 14)]
		public bool alignVisibleArea { get; set; }

		public bool EnableForceRaiseIf() => action == HandAction.Show || action == HandAction.Hide;

		public bool EnableExtentIf() => action == HandAction.Show && hand != Hand.Both;

		public override void Run()
		{
			RunOnBeat(delegate
			{
				// Show and Hide move over 0.75, and Raise and Lower over 0.25; instant sets the
				// duration to zero.
				float handMovementDuration = (action == HandAction.Show || action == HandAction.Hide) ? 0.75f : 0.25f;
				if (instant)
				{
					handMovementDuration = 0f;
				}

				int[] array = rooms;
				for (int index = 0; index < array.Length; index++)
				{
					int roomIndex = array[index];
					scrHandController handController;

					// Rooms 0 to 3 have their own controllers, and any other index uses the on-top
					// controller.
					switch (roomIndex)
					{
						case 0:
							handController = game.handController0;
							break;
						case 1:
							handController = game.handController1;
							break;
						case 2:
							handController = game.handController2;
							break;
						case 3:
							handController = game.handController3;
							break;
						default:
							handController = game.handControllerOnTop;
							break;
					}

					handController.lastHandAction = action;
					handController.ToggleAlignWithRoomComp(alignVisibleArea);

					bool isLeftHand = handController.DoesEnumTargetLeftHand(hand);
					RDArm activeArm = isLeftHand ? handController.leftArm : handController.rightArm;
					RDArm inactiveArm = isLeftHand ? handController.rightArm : handController.leftArm;

					// Both arms move together when hand is Both, or when showing one hand while
					// the other is already shown. In that branch the third Toggle argument is
					// always true and extent is not read.
					if (hand == Hand.Both || (action == HandAction.Show && inactiveArm.currentAction == HandAction.Show))
					{
						handController.leftArm.Toggle(action, handMovementDuration, true, forceRaise);
						handController.rightArm.Toggle(action, handMovementDuration, true, forceRaise);
					}
					else
					{
						// Only a Show with Short extent passes true; Raise with Short, for
						// example, passes false.
						bool isShort = action == HandAction.Show && extent == HandExtent.Short;
						activeArm.Toggle(action, handMovementDuration, isShort, forceRaise);
					}
				}
			}, false, null, -1f, false, false, false);
		}

		public override string GetTooltipText()
		{
			List<string> list = new List<string>
			{
				RDString.GetEnumValue<Hand>(this.hand),
				RDString.GetEnumValue<HandAction>(this.action)
			};
			return string.Join('\n', list);
		}
	}
}
