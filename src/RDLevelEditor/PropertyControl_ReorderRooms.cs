/*
 * Lets the user reorder four room or window buttons by dragging, and stores the result as an array
 * of room indexes. AddListeners labels each button, hooks a pointer-down handler that starts a
 * drag, and keeps the change callback. UpdateUI lays the buttons out in the stored order. Update
 * moves the dragged button with the mouse, re-sorts the shared ordered list and animates the
 * others into place. On release it snaps the button to its slot and fires the change callback, and
 * Save reads the order back from the button names.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
	public class PropertyControl_ReorderRooms : PropertyControl
	{
		public RectTransform container;
		public RectTransform[] roomButtons;
		public Text front, back;

		/// <summary>
		/// Vertical distance between slots; slot i sits at anchored y = i * -12, so slot 3 is at
		/// -36.
		/// </summary>
		private const float offsetY = -12f;
		private const float animationDuration = 0.1f;
		/// <summary>
		/// Current display order, top to bottom; filled from roomButtons in AddListeners and
		/// indexed 0–3 by UpdateUI, Update and Save.
		/// </summary>
		private List<RectTransform> ordered = new List<RectTransform>();
		/// <summary>
		/// Distance from the button's pivot to the cursor at press time, so the button does not
		/// jump to center on the cursor.
		/// </summary>
		private float initialDragOffset;
		private RectTransform buttonBeingDragged;
		private float yPrev;
		private Action registerForChange;

		public override GameObject controlObject
		{
			get { return container.gameObject; }
		}

		private ReorderRoomsAttribute controlAttribute
		{
			get { return (ReorderRoomsAttribute)propertyInfo.controlAttribute; }
		}

		public override void AddListeners(InspectorPanel.ChangeAction action)
		{
			for (int i = 0; i < roomButtons.Length; i++)
			{
				RectTransform button = roomButtons[i];
				Text text = button.GetComponentInChildren<Text>();
				text.text = string.Format("{0} {1}", RDString.Get(controlAttribute.isWindow ? "editor.window" : "editor.room"), i + 1);
				RDStringToUIText.Apply(text, true);

				button.gameObject
					.AddComponent<RDEventTrigger>()
					.onPointerDown = (e) =>
					{
						buttonBeingDragged = button;
						// Records the grab point and brings the button to the top of the draw
						// order so it renders over its neighbours while dragged.
						initialDragOffset = Input.mousePosition.y - button.transform.position.y;
						button.SetAsLastSibling();
					};
			}

			ordered = new List<RectTransform>(roomButtons);

			// Wrapped so Update can fire the inspector change action on mouse release without
			// holding the delegate type itself.
			registerForChange = () =>
			{
				action(null, null);
			};
		}

		public override void Setup()
		{

		}

		public override void UpdateUI(LevelEvent_Base levelEvent)
		{
			int[] roomsIndexes = (GetEventValue(levelEvent) as IEnumerable<int>).ToArray();
			for (int i = 0; i < 4; i++)
			{
				// Stored value i is the index of the button shown in slot i; e.g. {2,0,1,3} puts
				// roomButtons[2] at the top.
				ordered[i] = roomButtons[roomsIndexes[i]];
				ordered[i].AnchorPosY(i * offsetY);
			}
		}

		public override void Save(LevelEvent_Base levelEvent)
		{
			int[] roomIndexes = new int[4];

			for (int i = 0; i < 4; i++)
			{
				// Expects each button's GameObject name to parse as an integer room index; that
				// number is what gets saved.
				roomIndexes[i] = int.Parse(ordered[i].name);
			}

			SetEventValue(levelEvent, roomIndexes);
		}

		private void Update()
		{
			if (buttonBeingDragged == null) return;

			RectTransform target = buttonBeingDragged;
			float newY = Input.mousePosition.y - initialDragOffset;

			// Reordering only runs on frames where the cursor moved; the release check below runs
			// regardless.
			if (yPrev != newY)
			{
				yPrev = newY;

				target.position = target.position.WithY(newY);

				// Keeps the button inside the container; if the container were 48 tall and the
				// button 12, y stays within -36..0.
				float min = -(container.sizeDelta.y - target.sizeDelta.y);
				float max = 0;
				float clamped = Mathf.Clamp(target.anchoredPosition.y, min, max);

				target.AnchorPosY(clamped);

				// Nearest slot for the current position, e.g. y = -26 gives 26/12 ≈ 2.17, rounded
				// to slot 2.
				int indexWillHave = Mathf.RoundToInt(target.anchoredPosition.y / offsetY);

				ordered.Remove(target);
				ordered.Insert(indexWillHave, target);

				int i = 0;

				foreach (RectTransform button in ordered)
				{
					if (button != target)
					{
						button.DOKill();
						// SetUpdate(true) makes the tween ignore Time.timeScale; each other button
						// eases to the slot matching its new list position.
						button.DOAnchorPosY(i * offsetY, animationDuration).SetEase(Ease.OutSine).SetUpdate(true);
					}
					i++;
				}
			}

			if (Input.GetMouseButtonUp(0))
			{
				target.DOKill();

				// Snaps to the closest slot multiple of -12, matching the index chosen while
				// dragging.
				float yTarget = Mathf.Round(target.anchoredPosition.y / offsetY) * offsetY;

				target.DOAnchorPosY(yTarget, animationDuration).SetEase(Ease.OutSine).SetUpdate(true);
				buttonBeingDragged = null;
				registerForChange();
			}
		}
	}
}
