/*
 * Configures one text field for an int, float, float expression or string property. AddListeners
 * sets the layout, content type, limits and optional method autocomplete from the attribute;
 * UpdateUI shows the value as text; Save parses, clamps and writes it back. Float expressions swap
 * in the ExpInputField, and every later step works on whichever field was chosen.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
	public class PropertyControl_InputField : PropertyControl
	{
		public InputField inputField;
		public ExpInputField expInputField;
		public Text unit;

		public override GameObject controlObject => inputField.gameObject;

		InputFieldAttribute controlAttribute => (InputFieldAttribute) propertyInfo.controlAttribute;

		MethodAutocompleteUI autocompleteUI;

		public override void AddListeners(InspectorPanel.ChangeAction action)
		{
			// use ExpInputField if FloatExpression
			inputField = propertyInfo.NullableUnderlying is FloatExpressionPropertyInfo ? expInputField : inputField;
			inputField.gameObject.SetActive(true);

			// loc unit
			string unitText = propertyInfo is StringPropertyInfo ? null : controlAttribute.unit;
			TextAnchor textAlignment = propertyInfo is StringPropertyInfo ? TextAnchor.UpperLeft : TextAnchor.MiddleRight;
			// String fields are at least 16 high and top-left aligned; other types keep the
			// attribute height and align right.
			int inputFieldHeight = propertyInfo is StringPropertyInfo ? Math.Max(16, controlAttribute.inputFieldHeight) : controlAttribute.inputFieldHeight;
			
			// control width - full size control if no unit
			float controlWidth = (controlAttribute.multiline ? Property.propertySize : Property.controlSize) / (unitText == null ? 1f : 2f);
			var inputFieldRT = inputField.GetComponent<RectTransform>();
			inputFieldRT.sizeDelta = new Vector2(controlWidth, inputFieldRT.sizeDelta.y);

			if (unitText != null)
			{
				// The unit is used as the key editor.<unit>; when no entry is found, the raw unit
				// text is shown.
				string unitLocalizedText = RDString.GetWithCheck($"editor.{unitText}", out bool found);
				if (found) unitText = unitLocalizedText;
				unit.text = unitText;
				RDStringToUIText.Apply(unit);
				unit.gameObject.SetActive(true);
				
				// setup field taking half the _remaining space (control width - width occupied by property title)
				var unitRT = unit.GetComponent<RectTransform>();
				// With a unit the width is halved: if the base size were 200, the field gets 100,
				// and the unit label gets width 96 at x 104.
				unitRT.sizeDelta = new Vector2(controlWidth - 4, unitRT.sizeDelta.y);
				unitRT.anchoredPosition = new Vector2(controlWidth + 4, 0);
			}

			inputField.contentType = propertyInfo.NullableUnderlying switch
			{
				IntPropertyInfo _             => InputField.ContentType.IntegerNumber,
				FloatPropertyInfo _           => InputField.ContentType.DecimalNumber,
				FloatExpressionPropertyInfo _ => InputField.ContentType.DecimalNumber,
				StringPropertyInfo _          => InputField.ContentType.Standard,
				_                             => throw new ArgumentOutOfRangeException()
			};
			inputField.lineType = controlAttribute.lineType;
			inputField.textComponent.alignment = textAlignment;
			inputField.characterLimit = controlAttribute.characterLimit;

			if (propertyInfo is StringPropertyInfo)
			{
				inputFieldRT = inputField.textComponent.GetComponent<RectTransform>();
				// Text padding shrinks from 4 to 2 pixels on each side when reduced pixel font
				// usage is on.
				inputFieldRT.offsetMin = Persistence.GetReducePixelFontUsage() ? new Vector2(2, 2) : new Vector2(4, 4);
				inputFieldRT.offsetMax = Persistence.GetReducePixelFontUsage() ? new Vector2(-2, -2) : new Vector2(-4, -4);
			}
			
			this.SetPropertyControlHeight(inputFieldHeight);
				
			if (controlAttribute.autocomplete)
			{
				autocompleteUI = FindObjectOfType<MethodAutocompleteUI>(true);
				inputField.onValueChanged.AddListener(s =>
				{
					// Save sets inputField.text itself, which fires this listener; the flag keeps
					// that write from starting a search.
					if (alreadyUpdating) return;
					autocompleteUI.Search(inputField, s);
				});
			}
			inputField.onEndEdit.AddListener(_ =>
			{
				action(DisableAutocomplete, "sndEditorValueChange");
			});

		}

		void DisableAutocomplete()
		{
			// The popup is kept while the pointer is over it; otherwise it is hidden 0.15 s later.
			if (controlAttribute.autocomplete && autocompleteUI != null && !autocompleteUI.isHovering)
			{
				DOVirtual.DelayedCall(.15f, () => autocompleteUI.HidePopup());
			}
		}

		public override void Setup() {}

		public override void UpdateUI(LevelEvent_Base levelEvent)
		{
			object obj = GetEventValue(levelEvent);
			inputField.text = obj?.ToString();
		}

		bool alreadyUpdating;
		public override void Save(LevelEvent_Base levelEvent)
		{
			alreadyUpdating = true;
			// Unparseable int or float text keeps the event's current value, and parsed numbers
			// are clamped, so with a range of 0..10, typing 15 stores 10. The text is then
			// rewritten so the field shows what was saved.
			object value = propertyInfo.NullableUnderlying switch
			{
				IntPropertyInfo intPropertyInfo         => int.TryParse(inputField.text, out int intValue) ? Mathf.Clamp(intValue, intPropertyInfo.min, intPropertyInfo.max) : GetEventValue(levelEvent),
				FloatPropertyInfo floatPropertyInfo     => float.TryParse(inputField.text, out float floatValue) ? Mathf.Clamp(floatValue, floatPropertyInfo.min, floatPropertyInfo.max) : GetEventValue(levelEvent),
				FloatExpressionPropertyInfo exprPropInfo => exprPropInfo.Clamp(FloatExpression.FromString(inputField.text)),
				StringPropertyInfo _                    => inputField.text,
				_                                       => throw new ArgumentOutOfRangeException()
			};
			inputField.text = value?.ToString();
			SetEventValue(levelEvent, value);
			alreadyUpdating = false;
		}

		void OnDisable()
		{
			// Hides the popup whenever the control is disabled; autocompleteUI is set only when
			// the attribute enables autocomplete.
			autocompleteUI?.HidePopup();
		}
	}
}
