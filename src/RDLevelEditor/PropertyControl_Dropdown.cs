/*
 * Binds a dropdown to an enum, string or int event property, keeping the option strings in values
 * so that dropdown index i maps to values[i]. AddListeners fills the options for enum properties,
 * with Ease using the fixed availableEases list. UpdateUI turns the stored value into an index,
 * Save turns the selected index back into a value, and every change plays "sndListClick".
 */
using System;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
	public class PropertyControl_Dropdown : PropertyControl
	{
		public Dropdown dropdown;

		public override GameObject controlObject => dropdown.gameObject;

		DropdownAttribute controlAttribute => (DropdownAttribute) propertyInfo.controlAttribute;

		public string[] dropdownOptions => values;

		string[] values;

		Type enumType => ((EnumPropertyInfo) propertyInfo.NullableUnderlying)?.enumType;

		bool isEase => enumType == typeof(Ease);

		public override void AddListeners(InspectorPanel.ChangeAction action)
		{
			if (propertyInfo.NullableUnderlying is EnumPropertyInfo)
			{
				// String and int properties get no options here; their values come only from a
				// separate SetDropdownOptions call.
				if (isEase) RDEditorUtils.AddOptionsWithEnumArray(dropdown, RDEditorConstants.availableEases, true);
				else SetDropdownOptions(controlAttribute.options ?? Enum.GetNames(enumType));
			}

			dropdown.onValueChanged.AddListener(_ => action(null, "sndListClick"));
		}

		public override void Setup() {}

		public override void UpdateUI(LevelEvent_Base levelEvent)
		{
			object obj = GetEventValue(levelEvent);
			// Ease uses availableEases order and never fills values; other enums and strings
			// search values by text, so a value missing from the list yields -1. For ints the
			// index is the value itself: 2 selects the third option.
			dropdown.value = propertyInfo.NullableUnderlying switch
			{
				EnumPropertyInfo _  when isEase => Array.IndexOf(RDEditorConstants.availableEases, (Ease) obj),
				EnumPropertyInfo _              => Array.IndexOf(values, obj.ToString()),
				StringPropertyInfo _            => Array.IndexOf(values, obj.ToString()),
				IntPropertyInfo _               => Convert.ToInt32(obj),
				_                               => throw new NotImplementedException()
			};
		}

		public override void Save(LevelEvent_Base levelEvent)
		{
			var value = propertyInfo.NullableUnderlying switch
			{
				EnumPropertyInfo _   when isEase => RDEditorConstants.availableEases[dropdown.value],
				EnumPropertyInfo _               => Enum.Parse(enumType, values[dropdown.value], true),
				StringPropertyInfo _             => values[dropdown.value],
				IntPropertyInfo _                => dropdown.value,
				_                                => throw new NotImplementedException()
			};
			SetEventValue(levelEvent, value);
		}
		
		/// <summary>
		/// Localized labels are looked up as enum.&lt;enum type name&gt;.&lt;value&gt;, and with
		/// localize false the raw strings are shown. The options are cleared first, so each call
		/// replaces the list.
		/// </summary>
		public void SetDropdownOptions(string[] options, bool localize = true)
		{
			values = options;
			var optionList = localize ?
							 options.Cast<object>().Select(value => localize ? RDString.Get($"enum.{enumType.Name}.{value}") : value.ToString()).ToList() : 
							 values.Cast<string>().ToList();

			dropdown.ClearOptions();
			dropdown.AddOptions(optionList);
		}
		/// <summary>
		/// OfType&lt;object&gt; drops null elements before ToString, so values can end up shorter
		/// than options.
		/// </summary>
		public void SetDropdownOptions<T>(T[] options, bool localize = true) => SetDropdownOptions(options.OfType<object>().Select(x => x.ToString()).ToArray(), localize);
	}
}
