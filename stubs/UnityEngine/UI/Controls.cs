// Stand-in for UnityEngine.UI.Toggle, ToggleGroup, Slider, Scrollbar and Dropdown: each holds its value, keeps it valid and raises its change event.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
	{
		public enum ToggleTransition { None, Fade }

		[System.Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		internal static readonly List<Toggle> enabledToggles = new List<Toggle>();

		public ToggleTransition toggleTransition = ToggleTransition.Fade;
		public Graphic graphic;
		public ToggleEvent onValueChanged = new ToggleEvent();
		[SerializeField] ToggleGroup m_Group;
		[SerializeField] bool m_IsOn;

		public ToggleGroup group
		{
			get => m_Group;
			set { m_Group = value; if (m_IsOn && IsActive() && value != null && value.isActiveAndEnabled) value.NotifyToggleOn(this); }
		}

		public bool isOn { get => m_IsOn; set => Set(value, true); }
		public void SetIsOnWithoutNotify(bool value) => Set(value, false);

		protected override void OnEnable() { base.OnEnable(); enabledToggles.Add(this); group = m_Group; }
		protected override void OnDisable() { enabledToggles.Remove(this); base.OnDisable(); }

		// A toggle in an active group that forbids having none on cannot go off while it is the last one on; turning one on turns the others off.
		void Set(bool value, bool sendCallback)
		{
			if (m_IsOn == value) return;
			bool grouped = m_Group != null && m_Group.isActiveAndEnabled && IsActive();
			if (!value && grouped && !m_Group.allowSwitchOff && !m_Group.ActiveToggles().Any(t => t != this)) return;
			m_IsOn = value;
			if (value && grouped) m_Group.NotifyToggleOn(this, sendCallback);
			if (sendCallback) onValueChanged.Invoke(m_IsOn);
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left) OnSubmit(eventData);
		}

		public virtual void OnSubmit(BaseEventData eventData)
		{
			if (IsActive() && IsInteractable()) isOn = !isOn;
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		[SerializeField] bool m_AllowSwitchOff;

		public bool allowSwitchOff { get => m_AllowSwitchOff; set => m_AllowSwitchOff = value; }

		// A group that may not be all off starts with its first toggle on.
		protected override void Start()
		{
			base.Start();
			Toggle first = Toggles.FirstOrDefault();
			if (!m_AllowSwitchOff && first != null && !AnyTogglesOn()) first.isOn = true;
		}

		// The enabled toggles that name this group.
		IEnumerable<Toggle> Toggles => Toggle.enabledToggles.Where(t => t.group == this).ToArray();

		public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
		{
			foreach (Toggle t in Toggles)
				if (t != toggle)
				{
					if (sendCallback) t.isOn = false;
					else t.SetIsOnWithoutNotify(false);
				}
		}

		public bool AnyTogglesOn() => Toggles.Any(t => t.isOn);
		public IEnumerable<Toggle> ActiveToggles() => Toggles.Where(t => t.isOn);
		public Toggle GetFirstActiveToggle() => ActiveToggles().FirstOrDefault();

		public void SetAllTogglesOff(bool sendCallback = true)
		{
			bool allow = m_AllowSwitchOff;
			m_AllowSwitchOff = true;
			foreach (Toggle t in Toggles)
			{
				if (sendCallback) t.isOn = false;
				else t.SetIsOnWithoutNotify(false);
			}
			m_AllowSwitchOff = allow;
		}
	}

	public class Slider : Selectable, IDragHandler
	{
		public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

		[System.Serializable]
		public class SliderEvent : UnityEvent<float> { }

		public RectTransform fillRect, handleRect;
		public Direction direction;
		public SliderEvent onValueChanged = new SliderEvent();
		[SerializeField] float m_MinValue, m_MaxValue = 1f, m_Value;
		[SerializeField] bool m_WholeNumbers;

		public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, true); } }
		public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, true); } }
		public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value, true); } }
		public float value { get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; set => Set(value, true); }
		public void SetValueWithoutNotify(float input) => Set(input, false);

		public float normalizedValue
		{
			get => Mathf.Approximately(m_MinValue, m_MaxValue) ? 0f : Mathf.InverseLerp(m_MinValue, m_MaxValue, value);
			set => this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value);
		}

		int Axis => direction == Direction.LeftToRight || direction == Direction.RightToLeft ? 0 : 1;
		bool Reversed => direction == Direction.RightToLeft || direction == Direction.TopToBottom;

		void Set(float input, bool sendCallback)
		{
			float v = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
			if (m_WholeNumbers) v = Mathf.Round(v);
			if (v == m_Value) return;
			m_Value = v;
			UpdateVisuals();
			if (sendCallback) onValueChanged.Invoke(v);
		}

		// The fill spans from the start to the value and the handle sits at the value, by their anchors along the slider's axis.
		void UpdateVisuals()
		{
			float n = Reversed ? 1f - normalizedValue : normalizedValue;
			if (fillRect != null)
			{
				Vector2 min = fillRect.anchorMin, max = fillRect.anchorMax;
				if (Reversed) { min[Axis] = n; max[Axis] = 1f; } else { min[Axis] = 0f; max[Axis] = n; }
				fillRect.anchorMin = min; fillRect.anchorMax = max;
			}
			if (handleRect != null)
			{
				Vector2 min = handleRect.anchorMin, max = handleRect.anchorMax;
				min[Axis] = max[Axis] = n;
				handleRect.anchorMin = min; handleRect.anchorMax = max;
			}
		}

		// Pressing or dragging sets the value where the pointer is along the handle's (or fill's) track.
		void UpdateDrag(PointerEventData eventData)
		{
			var track = (handleRect != null ? handleRect.parent : fillRect != null ? fillRect.parent : transform) as RectTransform;
			if (track == null || track.rect.size[Axis] <= 0f) return;
			Canvas c = GetComponentInParent<Canvas>();
			RectTransformUtility.ScreenPointToLocalPointInRectangle(track, eventData.position, c != null ? c.ScreenCamera : null, out Vector2 local);
			float n = Mathf.Clamp01((local[Axis] - track.rect.min[Axis]) / track.rect.size[Axis]);
			normalizedValue = Reversed ? 1f - n : n;
		}

		public override void OnPointerDown(PointerEventData eventData)
		{
			base.OnPointerDown(eventData);
			if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) UpdateDrag(eventData);
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) UpdateDrag(eventData);
		}
	}

	public class Scrollbar : Selectable
	{
		public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

		[System.Serializable]
		public class ScrollEvent : UnityEvent<float> { }

		public RectTransform handleRect;
		public Direction direction;
		public ScrollEvent onValueChanged = new ScrollEvent();
		[SerializeField] float m_Value, m_Size = 0.2f;
		[SerializeField] int m_NumberOfSteps;

		public float value
		{
			get => m_NumberOfSteps > 1 ? Mathf.Round(m_Value * (m_NumberOfSteps - 1)) / (m_NumberOfSteps - 1) : m_Value;
			set => Set(value, true);
		}
		public float size { get => m_Size; set => m_Size = Mathf.Clamp01(value); }
		public int numberOfSteps { get => m_NumberOfSteps; set => m_NumberOfSteps = value; }
		public void SetValueWithoutNotify(float input) => Set(input, false);

		void Set(float input, bool sendCallback)
		{
			float old = value;
			m_Value = Mathf.Clamp01(input);
			if (old != value && sendCallback) onValueChanged.Invoke(value);
		}
	}

	public class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
	{
		[System.Serializable]
		public class OptionData
		{
			public string text;
			public Sprite image;
			public OptionData() { }
			public OptionData(string text) => this.text = text;
			public OptionData(Sprite image) => this.image = image;
			public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
		}

		[System.Serializable]
		public class DropdownEvent : UnityEvent<int> { }

		public RectTransform template;
		public Text captionText;
		public Image captionImage;
		public DropdownEvent onValueChanged = new DropdownEvent();
		[SerializeField] List<OptionData> m_Options = new List<OptionData>();
		[SerializeField] int m_Value;
		bool expanded;

		public List<OptionData> options { get => m_Options; set { m_Options = value; RefreshShownValue(); } }
		public int value { get => m_Value; set => Set(value, true); }
		public void SetValueWithoutNotify(int input) => Set(input, false);

		// The value stays within the options; nothing changes while there are none.
		void Set(int input, bool sendCallback)
		{
			if (m_Options.Count == 0) return;
			int v = Mathf.Clamp(input, 0, m_Options.Count - 1);
			if (v == m_Value) return;
			m_Value = v;
			RefreshShownValue();
			if (sendCallback) onValueChanged.Invoke(m_Value);
		}

		public void RefreshShownValue()
		{
			OptionData data = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value] : null;
			if (captionText != null) captionText.text = data?.text ?? "";
			if (captionImage != null) { captionImage.sprite = data?.image; captionImage.enabled = data?.image != null; }
		}

		public void AddOptions(List<OptionData> options) { m_Options.AddRange(options); RefreshShownValue(); }
		public void AddOptions(List<string> options) => AddOptions(options.Select(s => new OptionData(s)).ToList());
		public void AddOptions(List<Sprite> options) => AddOptions(options.Select(s => new OptionData(s)).ToList());

		public void ClearOptions()
		{
			m_Options.Clear();
			m_Value = 0;
			RefreshShownValue();
		}

		// The option list is not built (nothing is drawn): the dropdown only records whether it is open.
		public void Show() { if (IsActive() && IsInteractable()) expanded = true; }
		public void Hide() => expanded = false;

		public virtual void OnPointerClick(PointerEventData eventData) => Show();
		public virtual void OnSubmit(BaseEventData eventData) => Show();
		public virtual void OnCancel(BaseEventData eventData) => Hide();
	}
}
