/*
 * Edits the four corner offsets of a room's perspective, one position picker per corner, each with
 * a button that turns that corner on or off. UpdateUI reads the stored corners, marks a corner on
 * when either axis is used, and refreshes the buttons and pickers. Save clamps every picker to the
 * attribute's min and max, writes the clamped values back into the pickers, and stores both axis
 * flags from the corner's on/off state.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
	public class PropertyControl_SetRoomPerspective : PropertyControl
	{
		public PositionPicker[] positionPickers;
		public Button[] buttons;

		private string offString;
		/// <summary>
		/// On/off state per corner, indexed in step with positionPickers and buttons.
		/// </summary>
		public bool[] positionPickersUsed = new[] { true, true, true, true };
		
		public override GameObject controlObject
		{
			get { return gameObject; }
		}

		private SetRoomPerspectiveAttribute controlAttribute
		{
			get { return (SetRoomPerspectiveAttribute)propertyInfo.controlAttribute; }
		}

		public override void AddListeners(InspectorPanel.ChangeAction action)
		{
			for (var i = 0; i < positionPickers.Length; i++)
			{
				PositionPicker positionPicker = positionPickers[i];
				positionPicker.x.onEndEdit.AddListener((_) => action(null, "sndEditorValueChange"));
				positionPicker.y.onEndEdit.AddListener((_) => action(null, "sndEditorValueChange"));

				int targetIndex = i;
				Button button = buttons[i];
				button.onClick.AddListener(() =>
					{
						// Flips the corner, refreshes its label and picker visibility, then fires
						// the change action.
						positionPickersUsed[targetIndex] = !positionPickersUsed[targetIndex];
						UpdatePositionPickers();
						action(null, null);
					});

				Text buttonText = button.GetComponent<Text>();
				buttonText.text = RDString.Get("editor.SetRoomPerspective." + button.gameObject.name);
				RDStringToUIText.Apply(buttonText, true);
				// Tells each picker which corner it edits, in the same order as the pickers array.
				positionPicker.perspectiveCorner = i;
			}

			// Suffix added to a disabled corner's label, built after localization.
			offString = " " + RDString.Get("editor.off");
		}

		public override void Setup()
		{

		}

		public override void UpdateUI(LevelEvent_Base levelEvent)
		{
			var corners = (GetEventValue(levelEvent) as IEnumerable<Float2>).ToArray();
			for (int i = 0; i < corners.Length; i++)
			{
				var corner = corners[i];
				// A corner counts as on if either axis is used; Save later writes both flags to
				// the same value.
				positionPickersUsed[i] = corner.xUsed || corner.yUsed;
			}

			UpdatePositionPickers();

			for (var i = 0; i < positionPickers.Length; i++)
			{
				positionPickers[i].percent = corners[i];
			}
		}

		public override void Save(LevelEvent_Base levelEvent)
		{
			var rp = (SetRoomPerspectiveAttribute)propertyInfo.controlAttribute;
			Float2[] corners = new Float2[positionPickers.Length];

			for (int i = 0; i < positionPickers.Length; i++)
			{
				var corner = positionPickers[i].percent;
				// Clamps each axis into the attribute's range, and the clamped value is shown back
				// in the picker.
				corner.x = Mathf.Clamp(corner.x, rp.min, rp.max);
				corner.y = Mathf.Clamp(corner.y, rp.min, rp.max);
				corners[i] = corner;
				positionPickers[i].percent = corners[i];
				corners[i].xUsed = corners[i].yUsed = positionPickersUsed[i];
			}

			SetEventValue(levelEvent, corners);
		}

		private void UpdatePositionPickers()
		{
			for (int i = 0; i < buttons.Length; i++)
			{
				bool used = positionPickersUsed[i];
				Text buttonText = buttons[i].GetComponent<Text>();
				// Strips any earlier suffix before adding it again, so repeated refreshes never
				// stack " off" labels.
				buttonText.text = buttonText.text.Replace(offString, "") + (used ? "" : offString);
				buttonText.color = used ? Color.white : Color.gray;
				// Keeps the hover-exit color in line with the on/off color, so the label returns
				// to white or gray after a hover.
				buttonText.GetComponent<RDColorHoverEventTrigger>().exitColor = buttonText.color;
				positionPickers[i].gameObject.SetActive(used);
			}
		}
	}
}
