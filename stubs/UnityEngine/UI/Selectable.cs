// Stand-in for UnityEngine.UI.Selectable, Button, ColorBlock and Navigation: interactable controls, selection through the event system, directional navigation.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public struct ColorBlock
	{
		public Color normalColor, highlightedColor, selectedColor, disabledColor;

		public static ColorBlock defaultColorBlock => new ColorBlock
		{
			normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f),
			selectedColor = new Color(0.96f, 0.96f, 0.96f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
		};
	}

	public struct Navigation
	{
		[System.Flags]
		public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

		public Mode mode;

		public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
	}

	[RequireComponent(typeof(RectTransform))]
	public class Selectable : UIBehaviour, IPointerDownHandler, ISelectHandler, IDeselectHandler
	{
		static readonly List<Selectable> enabledSelectables = new List<Selectable>();

		[SerializeField] bool m_Interactable = true;
		[SerializeField] Graphic m_TargetGraphic;
		/// <summary>
		/// The colours are only stored: this stub never tints targetGraphic, whereas Unity applies
		/// the colour transition as the control is highlighted, selected or disabled.
		/// </summary>
		[SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;
		[SerializeField] Navigation m_Navigation = Navigation.defaultNavigation;
		protected bool hasSelection;

		public bool interactable
		{
			get => m_Interactable;
			set
			{
				m_Interactable = value;
				if (!value && hasSelection && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
					EventSystem.current.SetSelectedGameObject(null);
			}
		}
		public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }
		public ColorBlock colors { get => m_Colors; set => m_Colors = value; }
		public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }

		protected override void OnEnable() { base.OnEnable(); enabledSelectables.Add(this); }
		protected override void OnDisable() { enabledSelectables.Remove(this); hasSelection = false; base.OnDisable(); }

		// Canvas groups above the control can switch it off too.
		public virtual bool IsInteractable() => m_Interactable && CanvasGroup.Allows(this, false);

		public virtual void Select()
		{
			EventSystem es = EventSystem.current;
			if (es == null || es.alreadySelecting) return;
			es.SetSelectedGameObject(gameObject);
		}

		public virtual void OnSelect(BaseEventData eventData) => hasSelection = true;
		public virtual void OnDeselect(BaseEventData eventData) => hasSelection = false;

		// A left press selects the control (when it can be navigated to).
		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null)
				EventSystem.current.SetSelectedGameObject(gameObject, eventData);
		}
		public virtual Selectable FindSelectableOnUp() => Find(Vector3.up);
		public virtual Selectable FindSelectableOnDown() => Find(Vector3.down);

		/// <summary>
		/// Explicit mode (4) shares no bit with Vertical, so it yields null here, unlike Unity,
		/// which returns the control set for that direction.
		/// </summary>
		Selectable Find(Vector3 localDir) => (m_Navigation.mode & Navigation.Mode.Vertical) != 0 ? FindSelectable(transform.rotation * localDir) : null;

		// The nearest navigable control lying in the direction, favouring those straight ahead.
		Selectable FindSelectable(Vector3 dir)
		{
			dir = dir.normalized;
			Selectable best = null;
			float bestScore = 0f;
			foreach (Selectable s in enabledSelectables)
			{
				if (s == this || !s.IsInteractable() || s.navigation.mode == Navigation.Mode.None) continue;
				// Distance is taken between transform positions, whereas Unity measures from the
				// edge of this control's rect to the other control's rect centre.
				Vector3 d = s.transform.position - transform.position;
				float along = Vector3.Dot(dir, d);
				if (along <= 0f) continue;
				float score = along / d.sqrMagnitude;
				if (score > bestScore) { bestScore = score; best = s; }
			}
			return best;
		}
	}

	public class Button : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[System.Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

		void Press()
		{
			if (IsActive() && IsInteractable()) m_OnClick.Invoke();
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left) Press();
		}

		public virtual void OnSubmit(BaseEventData eventData) => Press();
	}
}
