// Stand-in for UnityEngine.UI.Toggle, ToggleGroup, Slider, Scrollbar and Dropdown: each holds its value, keeps it valid and raises its change event.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[System.Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		internal static readonly List<Toggle> enabledToggles = new List<Toggle>();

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

		internal void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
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

	public class Slider : Selectable
	{
		[System.Serializable]
		public class SliderEvent : UnityEvent<float> { }

		public SliderEvent onValueChanged = new SliderEvent();
		[SerializeField] float m_MinValue, m_MaxValue = 1f, m_Value;
		[SerializeField] bool m_WholeNumbers;

		public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, true); } }
		public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, true); } }
		public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value, true); } }
		public float value { get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; set => Set(value, true); }
		public void SetValueWithoutNotify(float input) => Set(input, false);

		// The value stays within min..max (whole when asked); the event fires only on a change.
		void Set(float input, bool sendCallback)
		{
			float v = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
			if (m_WholeNumbers) v = Mathf.Round(v);
			if (v == m_Value) return;
			m_Value = v;
			if (sendCallback) onValueChanged.Invoke(v);
		}

		// Pressing sets the value where the pointer is across the slider's rect, left to right.
		void UpdateDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
			var rect = (RectTransform)transform;
			if (rect.rect.width <= 0f) return;
			Canvas c = GetComponentInParent<Canvas>();
			RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, eventData.position, c != null ? c.ScreenCamera : null, out Vector2 local);
			value = Mathf.Lerp(m_MinValue, m_MaxValue, Mathf.Clamp01((local.x - rect.rect.xMin) / rect.rect.width));
		}

		/// <summary>
		/// Only the press sets the value in this stub, always left to right, because there is no
		/// OnDrag; Unity's Slider also follows the pointer while it is dragged and honours its
		/// direction setting.
		/// </summary>
		public override void OnPointerDown(PointerEventData eventData)
		{
			base.OnPointerDown(eventData);
			UpdateDrag(eventData);
		}
	}

	/// <summary>
	/// This stub takes no pointer input, so clicking or dragging the bar never moves its value,
	/// unlike Unity's Scrollbar.
	/// </summary>
	public class Scrollbar : Selectable
	{
		[System.Serializable]
		public class ScrollEvent : UnityEvent<float> { }

		public ScrollEvent onValueChanged = new ScrollEvent();
		[SerializeField] float m_Value, m_Size = 0.2f;

		public float size { get => m_Size; set => m_Size = Mathf.Clamp01(value); }
		public float value
		{
			get => m_Value;
			set
			{
				float v = Mathf.Clamp01(value);
				if (v == m_Value) return;
				m_Value = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	public class Dropdown : Selectable
	{
		[System.Serializable]
		public class OptionData
		{
			public string text;
			public OptionData() { }
			public OptionData(string text) => this.text = text;
		}

		[System.Serializable]
		public class DropdownEvent : UnityEvent<int> { }

		public RectTransform template;
		public Text captionText;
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
			// An out-of-range value shows an empty caption here, whereas Unity clamps it and shows
			// that option's text.
			OptionData data = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value] : null;
			if (captionText != null) captionText.text = data?.text ?? "";
		}

		public void AddOptions(List<OptionData> options) { m_Options.AddRange(options); RefreshShownValue(); }
		public void AddOptions(List<string> options) => AddOptions(options.Select(s => new OptionData(s)).ToList());

		public void ClearOptions()
		{
			m_Options.Clear();
			m_Value = 0;
			RefreshShownValue();
		}

		/// <summary>
		/// Hide only clears a flag in this stub: clicking never opens an option list, while Unity
		/// builds one from the template.
		/// </summary>
		public void Hide() => expanded = false;
	}
}
