/*
 * Static helpers for the level editor that do four jobs: write level data as hand-built JSON text,
 * decode values from parsed JSON dictionaries and lists, fill and read Unity UI dropdowns and
 * toggle groups, and find level assets (textures, text, audio, custom characters) on disk or in
 * Resources. Every Encode*, Open* and Close* writer prefixes its output with the shared static
 * Indentation string, so callers set IndentationLevel before writing a nested block. Asset loaders
 * branch on the level source: internal and cutscene levels use Resources-style paths without
 * extensions, and other levels read files relative to the folder that GetCurrentLevelFolderPath
 * returns. The file-import helpers show editor dialogs whose callbacks may run after the method
 * has already returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DG.Tweening;
using RDLevelEditor;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public static class RDEditorUtils
    {
		/// <summary>
		/// Unit that the IndentationLevel setter repeats to build Indentation.
		/// </summary>
		private const string Tab = "\t";
		private const int BaseFontSize = 8;

		/// <summary>
		/// Shared mutable prefix. The IndentationLevel setter writes it, and every Open, Close and
		/// Encode writer reads it, so one setting applies to all output until it is changed.
		/// </summary>
		public static string Indentation = "\t";

		/// <summary>
		/// The left and right Ctrl, Shift, Command and Alt keys that ModifierKeyIsPressed polls.
		/// </summary>
		public static readonly KeyCode[] ModifierKeys = new KeyCode[8]
		{
			KeyCode.LeftControl,
			KeyCode.RightControl,
			KeyCode.LeftShift,
			KeyCode.RightShift,
			KeyCode.LeftCommand,
			KeyCode.RightCommand,
			KeyCode.LeftAlt,
			KeyCode.RightAlt
		};

		public static void NotImplemented()
		{
		}

		/// <summary>
		/// Write-only. Rebuilds Indentation as `value` tabs, so 3 gives three tabs, and zero or a
		/// negative value leaves it empty.
		/// </summary>
		public static int IndentationLevel
		{
			set
			{
				Indentation = "";
				for (int i = 0; i < value; i++)
				{
					Indentation += Tab;
				}
			}
		}

		/// <summary>
		/// Emits `"header":` and then `[` on its own line, both at the current Indentation. When
		/// isFirstMember is set, an opening `{` line for the enclosing object comes first. Close it
		/// with CloseArray at the same indentation level.
		/// </summary>
		public static string OpenArray(string header, bool isFirstMember = false)
		{
			string text = "";
			text += (isFirstMember ? "{" + Environment.NewLine : "");
			text = text + Indentation + "\"" + header + "\":" + Environment.NewLine + Indentation + "[" + Environment.NewLine;
			return text;
		}

		/// <summary>
		/// Same layout as OpenArray, but it opens an object with `{` instead of an array.
		/// </summary>
		public static string OpenDictionary(string header, bool isFirstMember = false)
		{
			string text = "";
			text += (isFirstMember ? "{" + Environment.NewLine : "");
			text = text + Indentation + "\"" + header + "\":" + Environment.NewLine + Indentation + "{" + Environment.NewLine;
			return text;
		}

		/// <summary>
		/// A bare `{` line with no indentation, for the outermost object or an anonymous entry.
		/// </summary>
		public static string OpenDictionary()
		{
			return "{" + Environment.NewLine;
		}

		/// <summary>
		/// Every member of a parent except the last needs the trailing comma, so pass isLastMember
		/// true only for the final one to keep the JSON valid.
		/// </summary>
		public static string CloseDictionary(bool isLastMember = false)
		{
			return Indentation + (isLastMember ? "}" : "},") + Environment.NewLine;
		}

		/// <summary>
		/// Array counterpart of CloseDictionary, with the same trailing-comma rule.
		/// </summary>
		public static string CloseArray(bool isLastMember = false)
		{
			return Indentation + (isLastMember ? "]" : "],") + Environment.NewLine;
		}

		/// <summary>
		/// Backslashes are doubled first, so the backslashes added afterwards for newlines and
		/// quotes are not doubled again. Both Windows and Unix line breaks become \n. Null or empty
		/// input gives "".
		/// </summary>
		public static string EscapeTextForJSON(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return "";
			}
			return text.Replace("\\", "\\\\").Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\t", Tab).Replace("\"", "\\\"");
		}

		/// <summary>
		/// T must be an enum type for Enum.GetValues to accept it.
		/// </summary>
		public static T[] GetAllValuesFromEnum<T>()
		{
			return (T[])Enum.GetValues(typeof(T));
		}

		/// <summary>
		/// Options come out in the enum's declared order; see AddOptionsWithEnumArray for the
		/// labels.
		/// </summary>
		public static void AddOptionsWithEnumValues<T>(this Dropdown dropdown, bool localize = true)
		{
			T[] allValuesFromEnum = GetAllValuesFromEnum<T>();
			AddOptionsWithEnumArray(dropdown, allValuesFromEnum, localize);
		}

		/// <summary>
		/// Overload for an enum Type known only at run time. Localized labels come from the key
		/// enum.&lt;TypeName&gt;.&lt;value&gt;.
		/// </summary>
		public static void AddOptionsWithEnumValues(this Dropdown dropdown, Type type, bool localize = true)
		{
			List<string> options = Enum.GetValues(type).Cast<object>().Select(delegate(object value)
			{
				if (!localize)
				{
					return value.ToString();
				}
				return RDString.Get($"enum.{type.Name}.{value}");
			}).ToList();
			dropdown.AddOptions(options);
		}

		/// <summary>
		/// Adds one option per value, in enumeration order, and returns a map from option position
		/// to value. Positions count from 0 for the first added value, whatever options the
		/// dropdown already holds, so the map matches dropdown.value only when the dropdown started
		/// empty.
		/// </summary>
		public static Dictionary<int, T> AddOptionsWithEnumArray<T>(this Dropdown dropdown, IEnumerable<T> values, bool localize = true)
		{
			Dictionary<int, T> dictionary = new Dictionary<int, T>();
			int num = 0;
			List<string> list = new List<string>();
			foreach (T value in values)
			{
				if (localize)
				{
					list.Add(RDString.GetEnumValue(value));
				}
				else
				{
					list.Add(value.ToString());
				}
				dictionary.Add(num, value);
				num++;
			}
			dropdown.AddOptions(list);
			return dictionary;
		}

		/// <summary>
		/// Adds one option per entry of the editor's rowsData, in that order. Each label is the row
		/// string plus the localized room label with "[index]" replaced by the 1-based room, so
		/// room 0 shows as 1.
		/// </summary>
		public static void AddOptionsWithRowsList(this Dropdown dropdown)
		{
			List<string> list = new List<string>();
			foreach (LevelEvent_MakeRow rowsDatum in scnEditor.instance.rowsData)
			{
				string text = RDString.Get("editor.roomIndex").Replace("[index]", (rowsDatum.room + 1).ToString());
				list.Add(rowsDatum.GetRowString() + " (" + text + ")");
			}
			dropdown.AddOptions(list);
		}

		/// <summary>
		/// Dropdown values below the array length map to built-in sound names. Any higher value is
		/// the trailing custom-file option that SetValueForEnumArray maintains, so the text of the
		/// last option is returned.
		/// </summary>
		public static string GetCurrentSound(this Dropdown dropdown, SoundEffect[] soundsArray)
		{
			if (dropdown.value < soundsArray.Length)
			{
				return soundsArray[dropdown.value].ToString();
			}
			return dropdown.options[dropdown.options.Count - 1].text;
		}

		/// <summary>
		/// True when the type has an entry in the gameSoundGroups table.
		/// </summary>
		public static bool SoundTypeIsGroup(GameSoundType t)
		{
			return RDEditorConstants.gameSoundGroups.ContainsKey(t);
		}

		/// <summary>
		/// Returns -1 both when s fails to parse and when it parses to the enum's default (zero)
		/// member, so a zero-valued member is never reported as found.
		/// </summary>
		public static int IndexOfStringInEnumArray<T>(T[] array, string s)
		{
			T val = RDUtils.ParseEnum(s, default(T));
			if (val.Equals(default(T)))
			{
				return -1;
			}
			return Array.IndexOf(array, val);
		}

		/// <summary>
		/// Changes nothing when exactly one toggle is active and its name already matches, which
		/// avoids redundant on/off events. Otherwise it clears the group and turns on the first
		/// direct child whose GameObject name matches without regard to case. With no match it logs
		/// a warning and falls back to child 0, so the group needs at least one child.
		/// </summary>
		public static void SetValue(this ToggleGroup toggleGroup, string value)
		{
			IEnumerable<Toggle> enumerable = toggleGroup.ActiveToggles();
			if (enumerable.Count() == 1 && enumerable.First().name.Equals(value, StringComparison.OrdinalIgnoreCase))
			{
				return;
			}
			toggleGroup.SetAllTogglesOff();
			foreach (Transform item in toggleGroup.transform)
			{
				if (item.gameObject.name.Equals(value, StringComparison.OrdinalIgnoreCase))
				{
					item.GetComponent<Toggle>().isOn = true;
					return;
				}
			}
			Debug.LogWarning("RDEditorUtils.SetValue(toggleGroup, value) didn't find value " + value + ", setting it to first value.");
			toggleGroup.transform.GetChild(0).GetComponent<Toggle>().isOn = true;
		}

		/// <summary>
		/// Walks the direct children by position. If the child at index is already on, nothing
		/// changes; otherwise the group is cleared and that child is turned on. An index outside
		/// the range of children turns on child 0 instead.
		/// </summary>
		public static void SetIndex(this ToggleGroup toggleGroup, int index)
		{
			toggleGroup.ActiveToggles();
			Toggle toggle = null;
			int num = 0;
			foreach (Transform item in toggleGroup.transform)
			{
				if (num == index)
				{
					toggle = item.GetComponent<Toggle>();
					if (!toggle.isOn)
					{
						break;
					}
					return;
				}
				num++;
			}
			toggleGroup.SetAllTogglesOff();
			if (toggle != null)
			{
				toggle.isOn = true;
			}
			else
			{
				toggleGroup.transform.GetChild(0).GetComponent<Toggle>().isOn = true;
			}
		}

		/// <summary>
		/// True when the type is listed in levelEventsThatUpdateTimeline.
		/// </summary>
		public static bool LevelEventTypeShouldUpdateTimeline(LevelEventType levelEventType)
		{
			return Array.IndexOf(RDEditorConstants.levelEventsThatUpdateTimeline, levelEventType) != -1;
		}

		/// <summary>
		/// Prefers the group's registered active toggles. If there are none, it scans every child
		/// Toggle, nested ones included, for one that is on. The returned value is the toggle's
		/// GameObject name, so object names serve as option values. At least one toggle must be on.
		/// </summary>
		public static string GetValueFromActiveToggle(this ToggleGroup toggleGroup)
		{
			IEnumerable<Toggle> enumerable = toggleGroup.ActiveToggles();
			if (enumerable.Count() > 0)
			{
				return enumerable.FirstOrDefault().name;
			}
			enumerable = toggleGroup.GetComponentsInChildren<Toggle>();
			return enumerable.FirstOrDefault((Toggle toggle) => toggle.isOn).gameObject.name;
		}

		/// <summary>
		/// Position among the direct children of the first one whose Toggle is on, or -1 when none
		/// is. Every direct child needs a Toggle component.
		/// </summary>
		public static int GetIndexFromActiveToggle(this ToggleGroup toggleGroup)
		{
			toggleGroup.ActiveToggles();
			int num = 0;
			foreach (Transform item in toggleGroup.transform)
			{
				if (item.GetComponent<Toggle>().isOn)
				{
					return num;
				}
				num++;
			}
			return -1;
		}

		/// <summary>
		/// ParseEnum falls back to defaultValue when the active toggle's name is not a member of T.
		/// </summary>
		public static T GetEnumValueFromActiveToggle<T>(this ToggleGroup toggleGroup, T defaultValue = default(T))
		{
			string valueFromActiveToggle = toggleGroup.GetValueFromActiveToggle();
			return RDUtils.ParseEnum(valueFromActiveToggle, defaultValue);
		}

		/// <summary>
		/// True only when the active toggle's object is named exactly "on"; the comparison is
		/// case-sensitive.
		/// </summary>
		public static bool GetBoolValueFromActiveToggle(this ToggleGroup toggleGroup)
		{
			return toggleGroup.GetValueFromActiveToggle() == "on";
		}

		/// <summary>
		/// Each available character is followed directly by its dialogue variants, if it has any,
		/// for example [A, A's variants…, B, C, C's variants…].
		/// </summary>
		public static List<Character> GetAvailableDialogueCharacters()
		{
			Character[] availableCharacters = RDEditorConstants.AvailableCharacters;
			Dictionary<Character, Character[]> availableDialogueCharacters = RDEditorConstants.AvailableDialogueCharacters;
			List<Character> list = new List<Character>();
			for (int i = 0; i < availableCharacters.Length; i++)
			{
				Character item = availableCharacters[i];
				list.Add(item);
				if (availableDialogueCharacters.ContainsKey(item))
				{
					list.AddRange(availableDialogueCharacters[item]);
				}
			}
			return list;
		}

		/// <summary>
		/// Every Encode* writer produces `&lt;indent&gt;"key": value` followed by ", " unless
		/// lastValue is set. None of them adds a line break, so callers handle newlines themselves.
		/// </summary>
		public static string EncodeInt(string key, int intValue, bool lastValue = false)
		{
			return EncodeKeyValue(key, intValue.ToString(), lastValue);
		}

		public static string EncodeBool(string key, bool boolValue, bool lastValue = false)
		{
			return EncodeKeyValue(key, boolValue ? "true" : "false", lastValue);
		}

		public static string EncodeFloat(string key, float floatValue, bool lastValue = false)
		{
			return EncodeKeyValue(key, floatValue.ToString(), lastValue);
		}

		/// <summary>
		/// Escapes the text before quoting it; EncodeString alone writes the text between the
		/// quotes unchanged.
		/// </summary>
		public static string EncodeUnicodeString(string key, string stringValue, bool lastValue = false)
		{
			stringValue = EscapeTextForJSON(stringValue);
			return EncodeString(key, stringValue, lastValue);
		}

		public static string EncodeString(string key, string stringValue, bool lastValue = false)
		{
			return EncodeKeyValue(key, "\"" + stringValue + "\"", lastValue);
		}

		/// <summary>
		/// Written as a two-number array [x, y].
		/// </summary>
		public static string EncodeVector2(string key, Vector2 vecValue, bool lastValue = false)
		{
			float[] array = new float[2] { vecValue.x, vecValue.y };
			return EncodeFloatArray(key, array, lastValue);
		}

		/// <summary>
		/// Example: key "rows", values {1, 2, 3}, not last → `&lt;indent&gt;"rows": [1, 2, 3], `.
		/// An empty array gives [].
		/// </summary>
		public static string EncodeIntArray(string key, int[] array, bool lastValue = false)
		{
			string text = "";
			for (int i = 0; i < array.Length; i++)
			{
				text += array[i].ToString();
				if (i != array.Length - 1)
				{
					text += ", ";
				}
			}
			return EncodeKeyValue(key, "[" + text + "]", lastValue);
		}

		public static string EncodeFloatArray(string key, float[] array, bool lastValue = false)
		{
			string text = "";
			for (int i = 0; i < array.Length; i++)
			{
				text += array[i].ToString();
				if (i != array.Length - 1)
				{
					text += ", ";
				}
			}
			return EncodeKeyValue(key, "[" + text + "]", lastValue);
		}

		/// <summary>
		/// An axis whose used flag is false is written as JSON null, so x = 3 with y unused gives
		/// [3, null]. DecodeFloat2 reads a null back as an unused axis.
		/// </summary>
		public static string EncodeFloat2(string key, Float2 float2, bool lastValue = false)
		{
			string output = (float2.xUsed ? float2.x.ToString() : "null");
			string output2 = (float2.yUsed ? float2.y.ToString() : "null");
			return EncodeKeyValue(key, "[" + output + ", " + output2 + "]", lastValue);
		}

		/// <summary>
		/// Writes an array of the same [x, y] pairs as EncodeFloat2, nulls included.
		/// </summary>
		public static string EncodeFloat2Array(string key, Float2[] array, bool lastValue = false)
		{
			string text = "";
			for (int i = 0; i < array.Length; i++)
			{
				Float2 float2 = array[i];
				string output = (float2.xUsed ? float2.x.ToString() : "null");
				string output2 = (float2.yUsed ? float2.y.ToString() : "null");
				string text2 = "[" + output + ", " + output2 + "]";
				text += text2;
				if (i != array.Length - 1)
				{
					text += ", ";
				}
			}
			return EncodeKeyValue(key, "[" + text + "]", lastValue);
		}

		/// <summary>
		/// The text of each axis comes from its own ToJsonValue.
		/// </summary>
		public static string EncodeFloatExpression2(string key, FloatExpression2 float2, bool lastValue = false)
		{
			string output = float2.x.ToJsonValue();
			string output2 = float2.y.ToJsonValue();
			return EncodeKeyValue(key, "[" + output + ", " + output2 + "]", lastValue);
		}

		public static string EncodeFloatExpression(string key, FloatExpression floatExp, bool lastValue = false)
		{
			return EncodeKeyValue(key, floatExp.ToJsonValue(), lastValue);
		}

		/// <summary>
		/// Items are quoted but not escaped.
		/// </summary>
		public static string EncodeStringArray(string key, string[] array, bool lastValue = false)
		{
			string text = "";
			for (int i = 0; i < array.Length; i++)
			{
				text = text + "\"" + array[i] + "\"";
				if (i != array.Length - 1)
				{
					text += ", ";
				}
			}
			return EncodeKeyValue(key, "[" + text + "]", lastValue);
		}

		public static string EncodeBoolArray(string key, bool[] array, bool lastValue = false)
		{
			string text = "";
			for (int i = 0; i < array.Length; i++)
			{
				text += array[i] ? "true" : "false";
				if (i != array.Length - 1)
				{
					text += ", ";
				}
			}
			return EncodeKeyValue(key, "[" + text + "]", lastValue);
		}

		/// <summary>
		/// Trims whitespace around each entry before quoting, so " modA " is written as "modA".
		/// </summary>
		public static string EncodeStringArrayForMods(string key, string[] array, bool lastValue = false)
		{
			IEnumerable<string> values = array.Select((string mod) => "\"" + mod.Trim() + "\"");
			string output = "[" + string.Join(", ", values) + "]";
			return EncodeKeyValue(key, output, lastValue);
		}

		/// <summary>
		/// Writes each value's ToString, which for enum members is the member name, inside quotes;
		/// DecodeEnumArray parses these names back.
		/// </summary>
		public static string EncodeEnumArray<T>(string key, T[] array, bool lastValue = false)
		{
			string text = "";
			for (int i = 0; i < array.Length; i++)
			{
				text = text + "\"" + array[i].ToString() + "\"";
				if (i != array.Length - 1)
				{
					text += ", ";
				}
			}
			return EncodeKeyValue(key, "[" + text + "]", lastValue);
		}

		/// <summary>
		/// Each entry is the output of SoundData.Encode wrapped in braces, which makes a JSON array
		/// of objects.
		/// </summary>
		public static string EncodeSoundArray(string key, SoundData[] array, bool lastValue = false)
		{
			string text = "";
			for (int i = 0; i < array.Length; i++)
			{
				SoundData soundData = array[i];
				text = text + "{" + soundData.Encode() + "}";
				if (i != array.Length - 1)
				{
					text += ", ";
				}
			}
			return EncodeKeyValue(key, "[" + text + "]", lastValue);
		}

		/// <summary>
		/// Example: Indentation of one tab, key "bpm", output "100", lastValue false → `\t"bpm":
		/// 100, `.
		/// </summary>
		public static string EncodeKeyValue(string key, string output, bool lastValue = false)
		{
			string text = (lastValue ? "" : ", ");
			return Indentation + "\"" + key + "\": " + output + text;
		}

		/// <summary>
		/// Hard cast: dictValue must be a boxed bool.
		/// </summary>
		public static bool DecodeBool(object dictValue)
		{
			return (bool)dictValue;
		}

		/// <summary>
		/// Convert accepts whatever numeric boxing the JSON parser produced, such as long or
		/// double.
		/// </summary>
		public static float DecodeFloat(object dictValue)
		{
			return Convert.ToSingle(dictValue);
		}

		public static int DecodeInt(object dictValue)
		{
			return Convert.ToInt32(dictValue);
		}

		/// <summary>
		/// Gives null for anything that is not a string.
		/// </summary>
		public static string DecodeString(object dictValue)
		{
			return dictValue as string;
		}

		/// <summary>
		/// Accepts a palette reference "pal&lt;n&gt;" with n from 0 to 20, or a 6- or 8-digit hex
		/// string. Palette references are returned unchanged. With hasAlpha, a 6-digit hex gets
		/// "ff" appended, so "ff0000" becomes "ff0000ff". Anything else is logged and replaced by
		/// opaque white of the matching length. An 8-digit hex is returned as is even when hasAlpha
		/// is false.
		/// </summary>
		public static string DecodeColor(object dictValue, bool hasAlpha)
		{
			string colorTemp = dictValue as string;
			string ParseError()
			{
				RDBaseDllDummy.printesw("error parsing color: " + colorTemp);
				if (!hasAlpha)
				{
					return "ffffff";
				}
				return "ffffffff";
			}
			// Replace removes every "pal", and the rest must parse as an integer in range.
			if (colorTemp.StartsWith("pal"))
			{
				string text = colorTemp.Replace("pal", "");
				int result = 0;
				if (int.TryParse(text, out result))
				{
					if (result < 0 || result >= 21)
					{
						return ParseError();
					}
					return colorTemp;
				}
				return ParseError();
			}
			if (StringIsValidHexColor(colorTemp))
			{
				if (hasAlpha && colorTemp.Length == 6)
				{
					colorTemp += "ff";
				}
				return colorTemp;
			}
			return ParseError();
		}

		/// <summary>
		/// Reads the border, borderColor, tint and tintColor keys, which must all be present. When
		/// an opacity key (borderOpacity or tintOpacity) exists, the colour is decoded without
		/// alpha and, if it comes back as 6 digits, the opacity is appended as a two-digit hex
		/// alpha. Without the key, the colour is decoded with alpha directly.
		/// </summary>
		public static void DecodeTintData(Dictionary<string, object> dict, out BorderType border, out string borderColor, out bool tint, out string tintColor)
		{
			// Turns a 0–100 opacity into the last two hex digits of white at that alpha, so 100
			// gives "FF" and 0 gives "00". ColorUtility writes uppercase hex.
			static string GetAlphaHex(int alpha)
			{
				string htmlStringRGBA = ColorUtility.ToHtmlStringRGBA(Color.white.WithAlpha((float)alpha * 0.01f));
				return htmlStringRGBA.Substring(htmlStringRGBA.Length - 2);
			}
			// An unknown or non-string border value gives BorderType.None.
			border = RDUtils.ParseEnum(dict["border"] as string, BorderType.None);
			if (dict.ContainsKey("borderOpacity"))
			{
				borderColor = DecodeColor(dict["borderColor"], hasAlpha: false);
				if (borderColor.Length == 6)
				{
					borderColor += GetAlphaHex(Convert.ToInt32(dict["borderOpacity"]));
				}
			}
			else
			{
				borderColor = DecodeColor(dict["borderColor"], hasAlpha: true);
			}
			tint = DecodeBool(dict["tint"]);
			if (dict.ContainsKey("tintOpacity"))
			{
				tintColor = DecodeColor(dict["tintColor"], hasAlpha: false);
				if (tintColor.Length == 6)
				{
					tintColor += GetAlphaHex(Convert.ToInt32(dict["tintOpacity"]));
				}
			}
			else
			{
				tintColor = DecodeColor(dict["tintColor"], hasAlpha: true);
			}
		}

		/// <summary>
		/// Non-strings and unknown names give default(T).
		/// </summary>
		public static T DecodeEnum<T>(object value)
		{
			return RDUtils.ParseEnum(value as string, default(T));
		}

		/// <summary>
		/// Unparseable text gives Ease.Unset. The three Flash eases are replaced by the Quad ease
		/// of the same direction, so decoded data never carries them.
		/// </summary>
		public static Ease DecodeEase(object value)
		{
			Ease ease = RDUtils.ParseEnum(value as string, Ease.Unset);
			return ease switch
			{
				Ease.InOutFlash => Ease.InOutQuad, 
				Ease.InFlash => Ease.InQuad, 
				Ease.OutFlash => Ease.OutQuad, 
				_ => ease, 
			};
		}

		/// <summary>
		/// Each of these array decoders needs dictValue to be a List&lt;object&gt;. The result
		/// keeps the list's length and order.
		/// </summary>
		public static T[] DecodeEnumArray<T>(object dictValue)
		{
			List<object> obj = dictValue as List<object>;
			T[] array = new T[obj.Count];
			int num = 0;
			foreach (object item in obj)
			{
				array[num] = RDUtils.ParseEnum(item as string, default(T));
				num++;
			}
			return array;
		}

		public static int[] DecodeIntArray(object dictValue)
		{
			List<object> obj = dictValue as List<object>;
			int[] array = new int[obj.Count];
			int num = 0;
			foreach (object item in obj)
			{
				array[num] = Convert.ToInt32(item);
				num++;
			}
			return array;
		}

		/// <summary>
		/// Each item must be a string or null, or the cast fails.
		/// </summary>
		public static string[] DecodeStringArray(object listValue)
		{
			List<object> obj = listValue as List<object>;
			string[] array = new string[obj.Count];
			int num = 0;
			foreach (object item in obj)
			{
				array[num] = (string)item;
				num++;
			}
			return array;
		}

		/// <summary>
		/// Parses each item's text, so both boxed booleans and "true" or "True" strings work.
		/// </summary>
		public static bool[] DecodeBoolArray(object listValue)
		{
			List<object> obj = listValue as List<object>;
			bool[] array = new bool[obj.Count];
			int num = 0;
			foreach (object item in obj)
			{
				array[num] = bool.Parse(item.ToString());
				num++;
			}
			return array;
		}

		public static float[] DecodeFloatArray(object dictValue)
		{
			List<object> obj = dictValue as List<object>;
			float[] array = new float[obj.Count];
			int num = 0;
			foreach (object item in obj)
			{
				array[num] = Convert.ToSingle(item);
				num++;
			}
			return array;
		}

		/// <summary>
		/// Needs a list with at least two entries. A null entry marks that axis unused and leaves
		/// its value at 0.
		/// </summary>
		public static Float2 DecodeFloat2(object dictValue)
		{
			List<object> list = dictValue as List<object>;
			Float2 result = default(Float2);
			result.xUsed = true;
			if (list[0] == null)
			{
				result.xUsed = false;
			}
			else
			{
				result.x = Convert.ToSingle(list[0]);
			}
			result.yUsed = true;
			if (list[1] == null)
			{
				result.yUsed = false;
			}
			else
			{
				result.y = Convert.ToSingle(list[1]);
			}
			return result;
		}

		public static Float2[] DecodeFloat2Array(object dictValue)
		{
			List<object> list = dictValue as List<object>;
			Float2[] array = new Float2[list.Count];
			for (int i = 0; i < list.Count; i++)
			{
				array[i] = DecodeFloat2(list[i]);
			}
			return array;
		}

		/// <summary>
		/// Expects a two-entry list holding x and then y.
		/// </summary>
		public static FloatExpression2 DecodeFloatExpression2(object dictValue)
		{
			List<object> obj = dictValue as List<object>;
			return new FloatExpression2(FloatExpression.FromJsonObject(obj[0]), FloatExpression.FromJsonObject(obj[1]));
		}

		public static FloatExpression DecodeFloatExpression(object dictValue)
		{
			return FloatExpression.FromJsonObject(dictValue);
		}

		/// <summary>
		/// Each list entry must be a dictionary. Every SoundData is built with the same fixed
		/// constructor strings and then filled in by its own Decode.
		/// </summary>
		public static SoundData[] DecodeSoundArray(object dictValue)
		{
			List<object> list = dictValue as List<object>;
			SoundData[] array = new SoundData[list.Count];
			for (int i = 0; i < list.Count; i++)
			{
				Dictionary<string, object> dictionary = list[i] as Dictionary<string, object>;
				SoundData soundData = new SoundData("", "filename", "volume", "pitch", "pan", "offset", "groupSubtype", "used");
				soundData.Decode(dictionary);
				array[i] = soundData;
			}
			return array;
		}

		/// <summary>
		/// Inserts a space before each interior capital run, so "MakeRow" becomes "Make Row". \B
		/// stops a leading capital from getting a space.
		/// </summary>
		public static string CamelCaseToReadableName(string camelCase)
		{
			return Regex.Replace(camelCase, "(\\B[A-Z]+?(?=[A-Z][^A-Z])|\\B[A-Z]+?(?=[^A-Z]))", " $1");
		}

		/// <summary>
		/// Internal and cutscene levels load from Resources. The path is the directory of the
		/// current level path, plus the optional subfolder, plus the image name without extension,
		/// since Resources.Load takes paths without extensions. Other sources read from disk
		/// through the texture cache in GetCustomTextureWithName.
		/// </summary>
		public static Texture2D LoadLevelTexture(LevelSource levelSource, string image, string subFolder = "", bool fromCustomCharactersFolder = false, bool isAlpha8 = false)
		{
			switch (levelSource)
			{
			case LevelSource.InternalPath:
			case LevelSource.CutscenesPath:
			{
				string directoryName = Path.GetDirectoryName(scnGame.currentLevelPath);
				if (!string.IsNullOrEmpty(subFolder))
				{
					directoryName = directoryName + "/" + subFolder;
				}
				string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(image);
				return Resources.Load<Texture2D>(directoryName + "/" + fileNameWithoutExtension);
			}
			default:
				return GetCustomTextureWithName(image, subFolder, fromCustomCharactersFolder, isAlpha8);
			}
		}

		/// <summary>
		/// Uses the same split as LoadLevelTexture. Missing text returns string.Empty in both
		/// branches, never null. External files come from the custom characters folder when
		/// fromCustomCharactersFolder is set, and from the current level folder otherwise.
		/// </summary>
		public static string LoadLevelText(LevelSource levelSource, string textFilename, string subFolder = "", bool fromCustomCharactersFolder = false)
		{
			switch (levelSource)
			{
			case LevelSource.InternalPath:
			case LevelSource.CutscenesPath:
			{
				string directoryName = Path.GetDirectoryName(scnGame.currentLevelPath);
				if (!string.IsNullOrEmpty(subFolder))
				{
					directoryName = directoryName + "/" + subFolder;
				}
				string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(textFilename);
				TextAsset textAsset = Resources.Load<TextAsset>(directoryName + "/" + fileNameWithoutExtension);
				if (!(textAsset == null))
				{
					return textAsset.text;
				}
				return string.Empty;
			}
			default:
			{
				string text = (fromCustomCharactersFolder ? LevelValidation.CustomCharactersPath : GetCurrentLevelFolderPath());
				string text2 = (string.IsNullOrEmpty(subFolder) ? (text + Path.DirectorySeparatorChar + textFilename) : (text + Path.DirectorySeparatorChar + subFolder + Path.DirectorySeparatorChar + textFilename));
				string result = string.Empty;
				if (File.Exists(text2))
				{
					result = File.ReadAllText(text2);
				}
				return result;
			}
			}
		}

		/// <summary>
		/// Outside the editor, uses the directory of scnGame.currentLevelPath. In the editor, uses
		/// the opened file's directory, or "" while the level is unsaved; callers then build paths
		/// that start with a directory separator.
		/// </summary>
		public static string GetCurrentLevelFolderPath()
		{
			scnEditor instance = scnEditor.instance;
			if (instance == null)
			{
				return Path.GetDirectoryName(scnGame.currentLevelPath);
			}
			if (!string.IsNullOrEmpty(instance.openedFilePath))
			{
				return Path.GetDirectoryName(instance.openedFilePath);
			}
			return "";
		}

		/// <summary>
		/// Coroutine that yields its results as RDAudioLoadResult objects, so callers scan the
		/// yielded values for that type. A name without an audio extension is a built-in sound,
		/// found through the folder in the sound data table. With an extension, internal levels
		/// load a Resources-style path without the extension, and other levels load the file
		/// asynchronously. On failure it logs a warning and yields one ErrorFileNotFound; with
		/// suppressWarning set, nothing at all is yielded on failure.
		/// </summary>
		public static IEnumerator AudioClipFromFilename(string filename, bool suppressWarning = false, string subFolder = "")
		{
			bool hasExtension = RDUtils.HasAudioFileExtension(filename);
			bool audioClipLoaded = false;
			if (!hasExtension)
			{
				string text = RDConstants.data.soundData.Get(filename).folder + "/" + filename;
				AudioClip audioClip = Singleton<AudioManager>.Instance.FindOrLoadAudioClip(text);
				if (audioClip != null)
				{
					yield return new RDAudioLoadResult(RDAudioLoadType.SuccessInternalClipLoaded, audioClip);
					audioClipLoaded = true;
				}
			}
			else
			{
				bool isInternalLevel = false;
				if (scnGame.instance != null)
				{
					LevelSource levelSource = scnGame.levelToLoadSource;
					isInternalLevel = levelSource == LevelSource.InternalPath || levelSource == LevelSource.CutscenesPath;
				}
				if (isInternalLevel)
				{
					filename = Path.GetFileNameWithoutExtension(filename);
					string text2 = ((!string.IsNullOrEmpty(subFolder)) ? (GetCurrentLevelFolderPath() + Path.DirectorySeparatorChar + subFolder + Path.DirectorySeparatorChar + filename) : (GetCurrentLevelFolderPath() + Path.DirectorySeparatorChar + filename));
					AudioClip audioClip2 = Singleton<AudioManager>.Instance.FindOrLoadAudioClip(text2);
					if (audioClip2 != null)
					{
						yield return new RDAudioLoadResult(RDAudioLoadType.SuccessInternalClipLoaded, audioClip2);
						audioClipLoaded = true;
					}
				}
				else
				{
					string text3 = ((!string.IsNullOrEmpty(subFolder)) ? (GetCurrentLevelFolderPath() + Path.DirectorySeparatorChar + subFolder + Path.DirectorySeparatorChar + filename) : (GetCurrentLevelFolderPath() + Path.DirectorySeparatorChar + filename));
					if (RDFile.Exists(text3))
					{
						// CoroutineWithData needs a MonoBehaviour host: the editor when it exists,
						// otherwise the game scene.
						CoroutineWithData loadAudio = new CoroutineWithData(scnEditor.instance == null ? ((MonoBehaviour)scnGame.instance) : ((MonoBehaviour)scnEditor.instance), Singleton<AudioManager>.Instance.FindOrLoadAudioClipExternal(text3));
						// Waits for loading to finish before reading the result. The inner
						// coroutine object is yielded before the result, so callers must skip
						// values that are not results.
						yield return loadAudio.coroutine;
						yield return (RDAudioLoadResult)loadAudio.result;
						audioClipLoaded = true;
					}
				}
			}
			if (!audioClipLoaded && !suppressWarning)
			{
				Debug.LogWarning("AudioClip doesn't exist: " + filename);
				yield return new RDAudioLoadResult(RDAudioLoadType.ErrorFileNotFound, null);
			}
		}

		/// <summary>
		/// Synchronous counterpart of AudioClipFromFilename that only reports where a clip would
		/// come from. For built-in names it tries the "snd"-prefixed form first: "ClapHit" checks
		/// "sndClapHit" and then "ClapHit", while a name that already starts with "snd" is checked
		/// once. External files are judged by existence alone, without loading.
		/// </summary>
		public static RDAudioLoadType FindClip(string filename, bool suppressWarning = false, string subFolder = "")
		{
			bool flag = RDUtils.HasAudioFileExtension(filename);
			if (!flag)
			{
				string text = "snd";
				if (filename.StartsWith(text))
				{
					string text2 = RDConstants.data.soundData.Get(filename).folder + "/" + filename;
					if (Singleton<AudioManager>.Instance.FindOrLoadAudioClip(text2) != null)
					{
						return RDAudioLoadType.SuccessInternalClipLoaded;
					}
				}
				else
				{
					string text3 = text + filename;
					string text4 = RDConstants.data.soundData.Get(text3).folder + "/" + text3;
					if (Singleton<AudioManager>.Instance.FindOrLoadAudioClip(text4) != null)
					{
						return RDAudioLoadType.SuccessInternalClipLoaded;
					}
					text4 = RDConstants.data.soundData.Get(filename).folder + "/" + filename;
					if (Singleton<AudioManager>.Instance.FindOrLoadAudioClip(text4) != null)
					{
						return RDAudioLoadType.SuccessInternalClipLoaded;
					}
				}
			}
			else
			{
				bool isInternalLevel = false;
				if (scnGame.instance != null)
				{
					LevelSource levelSource = scnGame.levelToLoadSource;
					isInternalLevel = levelSource == LevelSource.InternalPath || levelSource == LevelSource.CutscenesPath;
				}
				if (isInternalLevel)
				{
					filename = Path.GetFileNameWithoutExtension(filename);
					string text5 = ((!string.IsNullOrEmpty(subFolder)) ? (GetCurrentLevelFolderPath() + Path.DirectorySeparatorChar + subFolder + Path.DirectorySeparatorChar + filename) : (GetCurrentLevelFolderPath() + Path.DirectorySeparatorChar + filename));
					if (Singleton<AudioManager>.Instance.FindOrLoadAudioClip(text5) != null)
					{
						return RDAudioLoadType.SuccessInternalClipLoaded;
					}
				}
				else
				{
					scnEditor instance = scnEditor.instance;
					// Same folder rule as GetCurrentLevelFolderPath, written inline.
					string text6 = ((!(instance == null)) ? (string.IsNullOrEmpty(instance.openedFilePath) ? "" : Path.GetDirectoryName(instance.openedFilePath)) : Path.GetDirectoryName(scnGame.currentLevelPath));
					string text7 = ((!string.IsNullOrEmpty(subFolder)) ? (text6 + Path.DirectorySeparatorChar + subFolder + Path.DirectorySeparatorChar + filename) : (text6 + Path.DirectorySeparatorChar + filename));
					if (RDFile.Exists(text7))
					{
						return RDAudioLoadType.SuccessExternalClipLoaded;
					}
				}
			}
			if (!suppressWarning)
			{
				Debug.LogWarning("RDEditorUtils - Audio not found: " + filename);
			}
			return RDAudioLoadType.ErrorFileNotFound;
		}

		/// <summary>
		/// Maps player-one hit sounds to their player-two variants. Any sound without a variant
		/// gives NotFound.
		/// </summary>
		public static SoundEffect GetClapSoundForP2(SoundEffect clap)
		{
			return clap switch
			{
				SoundEffect.ClapHit => SoundEffect.ClapHitP2, 
				SoundEffect.ReverbClap => SoundEffect.ReverbClapP2, 
				SoundEffect.ClapHitEcho => SoundEffect.ClapHitEchoP2, 
				SoundEffect.ClapHitMassivePreEcho => SoundEffect.ClapHitMassivePreEchoP2, 
				SoundEffect.SnareAcoustic2 => SoundEffect.SnareAcoustic4, 
				SoundEffect.SnareHouse => SoundEffect.SnareHouseP2, 
				SoundEffect.SnareVapor => SoundEffect.SnareVaporP2, 
				_ => SoundEffect.NotFound, 
			};
		}

		/// <summary>
		/// TryParse also accepts numeric strings, so IsDefined rejects numbers that match no
		/// member. Matching is case-sensitive. Returns the member name, or "NotFound".
		/// </summary>
		public static string GetClapSoundForP2(string clap)
		{
			if (Enum.TryParse<SoundEffect>(clap, out var result) && Enum.IsDefined(typeof(SoundEffect), result))
			{
				return GetClapSoundForP2(result).ToString();
			}
			return SoundEffect.NotFound.ToString();
		}

		/// <summary>
		/// Reads "&lt;name&gt;.json" for the level's source and returns the clip names in the
		/// data's key order. Returns an empty list when the file is missing or empty.
		/// </summary>
		public static List<string> AnimationClipNamesFromCustomCharacterName(string customCharacterName, string subFolder = "")
		{
			string text = LoadLevelText(scnGame.levelToLoadSource, customCharacterName + ".json", subFolder);
			if (string.IsNullOrEmpty(text))
			{
				return new List<string>();
			}
			CustomAnimationData customAnimationData = default(CustomAnimationData);
			customAnimationData.LoadFromJson(text);
			return new List<string>(customAnimationData.clips.Keys);
		}

		/// <summary>
		/// Length 6 or 8 and parseable as hex; a leading "#" is not accepted.
		/// </summary>
		public static bool StringIsValidHexColor(string s)
		{
			bool flag = s.Length == 6 || s.Length == 8;
			int result = 0;
			bool flag2 = int.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out result);
			return flag && flag2;
		}

		/// <summary>
		/// Stricter form: the length must be exactly 8 with alpha and 6 without.
		/// </summary>
		public static bool StringIsValidHexColor(string s, bool hasAlpha)
		{
			if (s.Length == (hasAlpha ? 8 : 6))
			{
				int result = 0;
				return int.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out result);
			}
			return false;
		}

		/// <summary>
		/// "pal&lt;n&gt;" looks up entry n in the editor palette or the current level's palette;
		/// any other string is read as hex. Palette entries carry two trailing alpha digits, which
		/// are cut off unless usePaletteAlpha is set. Black is returned when the index is not a
		/// number, or, for the level palette, when no level data exists or n is outside 0–20. The
		/// editor-palette path indexes the array directly.
		/// </summary>
		public static Color HexOrPaletteIndexToColor(this string s, bool usePaletteAlpha = false, bool useEditorPalette = false)
		{
			if (s.StartsWith("pal"))
			{
				string text = s.Replace("pal", "");
				int result = 0;
				if (int.TryParse(text, out result))
				{
					string[] array;
					if (useEditorPalette)
					{
						array = scnEditor.instance.colorPalette;
					}
					else
					{
						RDLevelData rDLevelData = RDLevelData.current;
						if (rDLevelData == null || result < 0 || result >= 21)
						{
							return Color.black;
						}
						array = rDLevelData.colorPalette;
					}
					string text2 = array[result];
					if (!usePaletteAlpha)
					{
						text2 = text2.Remove(text2.Length - 2);
					}
					return RXUtils.HexToColor(text2);
				}
				return Color.black;
			}
			return RXUtils.HexToColor(s);
		}

		/// <summary>
		/// Perceived brightness using the 0.299/0.587/0.114 weights on 0–255 channels; the colour
		/// counts as dark below half of 255. Pure blue gives about 86 (dark) and pure green about
		/// 195 (light). Alpha is ignored.
		/// </summary>
		public static bool ColorIsDark(Color color)
		{
			return Mathf.Sqrt(0.299f * Mathf.Pow(color.r * 255f, 2f) + 0.587f * Mathf.Pow(color.g * 255f, 2f) + 0.114f * Mathf.Pow(color.b * 255f, 2f)) < 127.5f;
		}

		/// <summary>
		/// Pauses the editor before opening the picker. Returns the first accepted file name, or
		/// null.
		/// </summary>
		public static string ShowFileSelectorForAudio(string title, long maximumSize = -1L)
		{
			scnEditor.PauseIfUnpaused();
			string[] array = ShowFileSelector(title, RDString.Get("editor.dialog.audioFileFormat"), GC.SupportedAudioFiles, RDString.Get("editor.dialog.saveBeforeImportingSounds"), maximumSize);
			if (array != null && array.Length >= 1)
			{
				return array[0];
			}
			return null;
		}

		public static string ShowFileSelectorForImage(string title, long maximumSize = -1L)
		{
			string[] array = ShowFileSelector(title, RDString.Get("editor.dialog.imageFileFormat"), GC.SupportedImageFiles, RDString.Get("editor.dialog.saveBeforeImportingImages"), maximumSize);
			if (array != null && array.Length >= 1)
			{
				return array[0];
			}
			return null;
		}

		public static string ShowFileSelectorForText(string title, long maximumSize = -1L, bool multiselect = false)
		{
			string[] array = ShowFileSelector(title, RDString.Get("editor.dialog.jsonFileFormat"), GC.SupportedJSONFiles, RDString.Get("editor.dialog.saveBeforeImporting"), maximumSize);
			if (array != null && array.Length >= 1)
			{
				return array[0];
			}
			return null;
		}

		/// <summary>
		/// Multi-select form that returns every accepted name.
		/// </summary>
		public static string[] ShowFileSelectorForImages(string title, long maximumSize = -1L)
		{
			return ShowFileSelector(title, RDString.Get("editor.dialog.imageFileFormat"), GC.SupportedImageFiles, RDString.Get("editor.dialog.saveBeforeImportingImages"), maximumSize, multiselect: true);
		}

		/// <summary>
		/// Button 0 opens the save panel with the same message; the other button only hides the
		/// dialog.
		/// </summary>
		public static void AskUserToSaveLevel(string levelNotSavedMessage)
		{
			scnEditor editor = scnEditor.instance;
			editor.dialog.Show(levelNotSavedMessage, new string[2]
			{
				RDString.Get("editor.dialog.saveLevel"),
				RDString.Get("editor.dialog.cancel")
			}, delegate(int x)
			{
				editor.dialog.Hide();
				if (x == 0)
				{
					editor.ShowSavePanel(levelNotSavedMessage, false);
				}
			});
		}

		/// <summary>
		/// Needs a saved level; without one it asks the user to save and returns null. Each picked
		/// path loses its "file:" prefix and is URL-unescaped. A name containing an invalid
		/// character aborts the whole pick with a dialog and null. Files at or above maximumSize
		/// (-1 turns the check off) get a size dialog and are left out. Files outside the level
		/// folder are copied in, and the returned array holds bare file names that resolve against
		/// the level folder.
		/// </summary>
		public static string[] ShowFileSelector(string title, string extensionDescription, string[] extensions, string levelNotSavedMessage, long maximumSize = -1L, bool multiselect = false)
		{
			scnEditor editor = scnEditor.instance;
			if (string.IsNullOrEmpty(editor.openedFilePath))
			{
				AskUserToSaveLevel(levelNotSavedMessage);
				return null;
			}
			using UnityFileDialog.FileDialog fileDialog = new UnityFileDialog.FileDialog();
			fileDialog.SetTitle(title);
			fileDialog.SetDirectory(scnEditor.GetLastUsedFolder());
			fileDialog.AddFilter(extensionDescription, extensions);
			string[] array;
			if (!multiselect)
			{
				array = new string[1] { fileDialog.PickFile() };
			}
			else
			{
				string[] array2 = fileDialog.PickFiles();
				array = array2;
			}
			string[] array3 = array;
			// The dialog was cancelled or returned nothing.
			if (array3 == null || array3.Length == 0)
			{
				return null;
			}
			List<string> list = new List<string>();
			string[] array4 = array3;
			foreach (string text in array4)
			{
				// An empty entry ends the whole selection with null and discards names already
				// accepted.
				if (string.IsNullOrEmpty(text))
				{
					return null;
				}
				string filePath = Uri.UnescapeDataString(text.Replace("file:", ""));
				string directoryName = Path.GetDirectoryName(filePath);
				string fileName = Path.GetFileName(filePath);
				string[] invalidFileNameChars = LevelValidation.InvalidFileNameChars;
				foreach (string text2 in invalidFileNameChars)
				{
					if (fileName.Contains(text2))
					{
						string text3 = RDString.Get("editor.dialog.openedFileWithInvalidChar").Replace("[filename]", fileName);
						text3 = text3.Replace("[invalidChar]", text2);
						string[] array5 = new string[1] { RDString.Get("editor.PublishLevel.dialogOK") };
						editor.dialog.Show(text3, array5, delegate
						{
							editor.dialog.Hide();
						});
						return null;
					}
				}
				string directoryName2 = Path.GetDirectoryName(editor.openedFilePath);
				string newPath = Path.Combine(directoryName2, fileName);
				long length = new FileInfo(filePath).Length;
				if (maximumSize != -1 && length >= maximumSize)
				{
					// Size label by integer division: 5,500,000 bytes gives "5" plus the MB label,
					// 300,000 gives "300" plus the KB label.
					string text4 = ((maximumSize >= 1000000) ? ((maximumSize / 1000000).ToString() + RDString.Get("editor.LevelSettings.mbLabel")) : ((maximumSize / 1000).ToString() + RDString.Get("editor.LevelSettings.kbLabel")));
					string text5 = RDString.Get("editor.LevelSettings.tooBigImage").Replace("[size]", text4);
					editor.dialog.Show(text5, new string[1] { RDString.Get("editor.PublishLevel.dialogOK") }, delegate
					{
						editor.dialog.Hide();
					});
				}
				else
				{
					if (directoryName != directoryName2)
					{
						RDBaseDllDummy.printes("we are not on the same folder, we should copy this to the folder");
						// When a file of that name already exists, the copy waits for the user's
						// choice in the dialog, but the name is added to the result at once,
						// before the user answers.
						if (RDFile.Exists(newPath))
						{
							editor.dialog.Show(RDString.Get("editor.dialog.overwriteFiles").Replace("[files]", Path.GetFileName(newPath)), new string[2]
							{
								RDString.Get("editor.dialog.overwrite"),
								RDString.Get("editor.PublishLevel.dialogCancel")
							}, delegate(int option)
							{
								editor.dialog.Hide(delegate
								{
									if (option == 0)
									{
										File.Copy(filePath, newPath, overwrite: true);
									}
								});
							});
						}
						else
						{
							File.Copy(filePath, newPath);
						}
					}
					list.Add(fileName);
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Top level only. Returns names relative to path by removing "path + separator" from each
		/// full path.
		/// </summary>
		public static List<string> GetAllAudioFilesFromPath(string path)
		{
			IEnumerable<string> enumerable = from s in Directory.GetFiles(path, "*.*", SearchOption.TopDirectoryOnly)
				where RDUtils.HasAudioFileExtension(s)
				select s;
			List<string> list = new List<string>();
			string basePath = path + Path.DirectorySeparatorChar;
			foreach (string item in enumerable)
			{
				list.Add(item.Replace(basePath, ""));
			}
			return list;
		}

		/// <summary>
		/// Decodes the file into an ARGB32 texture. For Alpha8 it builds a single-channel texture
		/// of the same size from byte 4·i of the source, which in ARGB32 layout is the alpha of
		/// pixel i. Apply with makeNoLongerReadable frees the CPU copy, so the pixels can't be read
		/// back later. The texture is stored under the bare name with the file's last write time,
		/// replacing any existing entry.
		/// </summary>
		private static Texture2D LoadTextureFileToCache(Dictionary<string, CachedTexture> customTextures, string fullPath, string name, bool isAlpha8 = false)
		{
			byte[] data = RDFile.ReadAllBytes(fullPath);
			// A 2×2 placeholder; LoadImage resizes it to the image.
			Texture2D texture2D = new Texture2D(2, 2, TextureFormat.ARGB32, mipChain: false);
			texture2D.LoadImage(data);
			if (isAlpha8)
			{
				Texture2D texture2D2 = new Texture2D(texture2D.width, texture2D.height, TextureFormat.Alpha8, mipChain: false);
				Unity.Collections.NativeArray<byte> rawTextureData = texture2D.GetRawTextureData<byte>();
				Unity.Collections.NativeArray<byte> rawTextureData2 = texture2D2.GetRawTextureData<byte>();
				int num = rawTextureData2.Length;
				for (int i = 0; i < num; i++)
				{
					rawTextureData2[i] = rawTextureData[i * 4];
				}
				// The ARGB32 intermediate has been replaced by the Alpha8 copy.
				UnityEngine.Object.Destroy(texture2D);
				texture2D = texture2D2;
			}
			texture2D.Apply(updateMipmaps: false, makeNoLongerReadable: true);
			texture2D.name = name;
			DateTime lastWriteTimeUtc = new FileInfo(fullPath).LastWriteTimeUtc;
			CachedTexture value = new CachedTexture
			{
				fileLastAccessed = lastWriteTimeUtc,
				texture = texture2D,
				isAlpha8 = isAlpha8
			};
			customTextures[name] = value;
			return texture2D;
		}

		/// <summary>
		/// Returns null for an empty name or a missing file. The shared cache in scrVfxControl is
		/// keyed by bare name, not by full path. A cached entry is reused unless the file's last
		/// write time differs from the stored one, or the entry is Alpha8 while a full-colour
		/// texture is wanted. A cached full-colour texture is returned even when Alpha8 is
		/// requested.
		/// </summary>
		public static Texture2D GetCustomTextureWithName(string name, string subFolderName = "", bool fromCustomCharactersFolder = false, bool isAlpha8 = false)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}
			string text = (fromCustomCharactersFolder ? LevelValidation.CustomCharactersPath : GetCurrentLevelFolderPath());
			Dictionary<string, CachedTexture> textureCache = scrVfxControl.textureCache;
			string text2 = (string.IsNullOrEmpty(subFolderName) ? (text + Path.DirectorySeparatorChar + name) : (text + Path.DirectorySeparatorChar + subFolderName + Path.DirectorySeparatorChar + name));
			if (!RDFile.Exists(text2))
			{
				return null;
			}
			if (textureCache.ContainsKey(name))
			{
				FileInfo fileInfo = new FileInfo(text2);
				DateTime lastWriteTimeUtc = fileInfo.LastWriteTimeUtc;
				if (DateTime.Compare(textureCache[name].fileLastAccessed, lastWriteTimeUtc) != 0)
				{
					RDBaseDllDummy.printem("Reloading texture because is has been modified");
					textureCache.Remove(name);
					return LoadTextureFileToCache(textureCache, text2, name, isAlpha8);
				}
				if (textureCache[name].isAlpha8 && !isAlpha8)
				{
					RDBaseDllDummy.printem("Reloading texture as a non-Alpha8 texture");
					textureCache.Remove(name);
					return LoadTextureFileToCache(textureCache, text2, name);
				}
				Debug.Log("Using cached texture: " + name);
				return textureCache[name].texture;
			}
			return LoadTextureFileToCache(textureCache, text2, name, isAlpha8);
		}

		/// <summary>
		/// Keeps the dropdown as one option per array value plus at most one trailing custom
		/// option. Example: an array of 5, a dropdown with 5 options, and "song.ogg", which is not
		/// a member, adds a sixth option "song.ogg" and sets value 5; a later custom name renames
		/// that option. Selecting a built-in value removes any trailing extras.
		/// </summary>
		public static void SetValueForEnumArray<T>(this Dropdown dropdown, T[] array, string filename)
		{
			bool safe = false;
			T val = RDUtils.ParseEnum<T>(filename, out safe);
			int num = (safe ? Array.IndexOf(array, val) : (-1));
			if (num == -1)
			{
				if (array.Length < dropdown.options.Count)
				{
					dropdown.options.GetLastObject().text = filename;
				}
				else
				{
					dropdown.AddOptions(new List<string>
					{
						filename
					});
				}
				num = array.Length;
			}
			else if (array.Length < dropdown.options.Count)
			{
				while (array.Length < dropdown.options.Count)
				{
					dropdown.options.RemoveAt(dropdown.options.Count - 1);
				}
			}
			dropdown.value = num;
			dropdown.RefreshShownValue();
		}

		/// <summary>
		/// Overload without Alt; xorMode is passed through as strictMatch.
		/// </summary>
		public static bool CheckForKeyCombo(bool control, bool shift, KeyCode key, bool xorMode = false)
		{
			return CheckForKeyCombo(control, alt: false, shift, key, xorMode);
		}

		/// <summary>
		/// Fires only on the frame the key goes down. Modifier sets are packed into bits, control =
		/// 4, alt = 2, shift = 1. A loose match needs every requested modifier held but allows
		/// extras: Ctrl+Shift (5) with Ctrl+Alt+Shift held (7) passes because 7 &amp; 5 = 5, while
		/// a strict match needs the sets to be equal. Asking for no modifiers forces strict
		/// matching, so a plain key does not fire while any modifier is held.
		/// </summary>
		public static bool CheckForKeyCombo(bool control, bool alt, bool shift, KeyCode key, bool strictMatch = false)
		{
			static byte ComboToByte(bool _control, bool _alt, bool _shift)
			{
				return (byte)((((_control ? 4 : 0) + (_alt ? 2 : 0)) + (_shift ? 1 : 0)) & 7);
			}
			if (!Input.GetKeyDown(key))
			{
				return false;
			}
			// Control comes from ControlIsPressed, so Command in a macOS player and Alt in the
			// Windows editor count as control.
			bool flag = ControlIsPressed();
			bool flag2 = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
			bool flag3 = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
			byte b = ComboToByte(control, alt, shift);
			byte b2 = ComboToByte(flag, flag2, flag3);
			if (b == 0)
			{
				strictMatch = true;
			}
			if (strictMatch)
			{
				return b2 == b;
			}
			return (b2 & b) == b;
		}

		/// <summary>
		/// In a macOS player build Command counts as control; everywhere else Ctrl does. In the
		/// Windows editor Alt also counts, so there Alt sets both the control and alt bits in
		/// CheckForKeyCombo.
		/// </summary>
		public static bool ControlIsPressed()
		{
			bool flag = ((Application.platform != RuntimePlatform.OSXPlayer || Application.isEditor) ? (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) : (Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand)));
			bool flag2 = Application.platform == RuntimePlatform.WindowsEditor && (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt));
			return flag || flag2;
		}

		public static string KeyComboToString(bool control, bool shift, KeyCode key, bool noJoinerColor = false, bool lowercase = true)
		{
			return KeyComboToString(control, alt: false, shift, key, noJoinerColor, lowercase);
		}

		/// <summary>
		/// Builds labels such as "Ctrl+Shift+S" in the order Ctrl or Cmd, Alt, Shift, key, with
		/// grey rich-text joiners unless noJoinerColor is set. "Cmd" appears only in a macOS player
		/// build. Number-row and plus, minus and equals keys show as characters; other keys show
		/// their KeyCode name. Lowercasing covers the whole string, tags included, giving
		/// "ctrl&lt;color=#a6a6a6&gt;+&lt;/color&gt;s".
		/// </summary>
		public static string KeyComboToString(bool control, bool alt, bool shift, KeyCode key, bool noJoinerColor = false, bool lowercase = true)
		{
			bool isMac = (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer) && !Application.isEditor;
			string text = (noJoinerColor ? "+" : "<color=#A6A6A6>+</color>");
			string text2 = "";
			if (control)
			{
				text2 = text2 + (isMac ? "Cmd" : "Ctrl") + text;
			}
			if (alt)
			{
				text2 = text2 + "Alt" + text;
			}
			if (shift)
			{
				text2 = text2 + "Shift" + text;
			}
			string text3 = text2 + key switch
			{
				KeyCode.Plus => "+", 
				KeyCode.KeypadPlus => "+", 
				KeyCode.Minus => "-", 
				KeyCode.KeypadMinus => "-", 
				KeyCode.Equals => "=", 
				KeyCode.KeypadEquals => "=", 
				KeyCode.Alpha1 => "1", 
				KeyCode.Alpha2 => "2", 
				KeyCode.Alpha3 => "3", 
				KeyCode.Alpha4 => "4", 
				KeyCode.Alpha5 => "5", 
				KeyCode.Alpha6 => "6", 
				KeyCode.Alpha7 => "7", 
				KeyCode.Alpha8 => "8", 
				KeyCode.Alpha9 => "9", 
				KeyCode.Alpha0 => "0", 
				_ => key.ToString(), 
			};
			text2 = text3;
			if (lowercase)
			{
				text2 = text2.ToLower();
			}
			return text2;
		}

		/// <summary>
		/// Raw value of Unity's "Mouse ScrollWheel" axis for this frame.
		/// </summary>
		public static float GetScrollWheel()
		{
			return Input.GetAxis("Mouse ScrollWheel");
		}

		/// <summary>
		/// Takes the font from RDString's font pack for this text and assigns it only when it
		/// differs. Size is fixed at 8 and line spacing at 1. With applyOutlines, each Outline
		/// component gets a distance of fontSize divided by 8 for pixel fonts or by 12 otherwise,
		/// which gives 1 or about 0.67. Even-indexed outlines are offset along x and odd ones along
		/// y.
		/// </summary>
		public static void UpdateUIText(Text uiText, string s, bool applyOutlines = false)
		{
			FontPack appropiateFontPackForString = RDString.GetAppropiateFontPackForString(s);
			if (uiText.font != appropiateFontPackForString.font)
			{
				uiText.font = appropiateFontPackForString.font;
			}
			uiText.fontSize = Mathf.RoundToInt(8f);
			uiText.lineSpacing = 1f;
			if (!applyOutlines)
			{
				return;
			}
			Outline[] components = uiText.gameObject.GetComponents<Outline>();
			int num = 0;
			float num2 = ((!appropiateFontPackForString.usePixelFont) ? 12f : 8f);
			float num3 = uiText.fontSize / num2;
			Outline[] array = components;
			foreach (Outline obj in array)
			{
				bool isEven = num % 2 == 0;
				obj.effectDistance = new Vector2(isEven ? num3 : 0f, isEven ? 0f : num3);
				num++;
			}
		}

		/// <summary>
		/// Null when the prefix is absent, else the remainder: "moveRow" with "move" gives "Row".
		/// </summary>
		public static string RemoveTextIfStartsWith(this string fullText, string token)
		{
			if (!fullText.StartsWith(token))
			{
				return null;
			}
			return fullText.Remove(0, token.Length);
		}

		/// <summary>
		/// "(a, b)" gives ["a", " b"], with items left untrimmed. "()" and text without surrounding
		/// parentheses give null. Trim strips every leading and trailing parenthesis, so "((a))"
		/// gives ["a"].
		/// </summary>
		public static string[] GetParameters(this string text)
		{
			text = text.Trim();
			if (!text.StartsWith("(") || !text.EndsWith(")"))
			{
				return null;
			}
			if (text.Length == 2)
			{
				return null;
			}
			text = text.Trim('(', ')');
			return text.Split(',');
		}

		/// <summary>
		/// True when any key in ModifierKeys is held.
		/// </summary>
		public static bool ModifierKeyIsPressed()
		{
			for (int i = 0; i < ModifierKeys.Length; i++)
			{
				if (Input.GetKey(ModifierKeys[i]))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Imports a custom character from its JSON. The matching PNG must sit beside it and the
		/// JSON's frame data must fit the PNG's size, or a dialog is shown and false returned. The
		/// JSON, the PNG, any _outline, _glow and _freeze textures and the per-clip voice files are
		/// copied into the level folder, or into a subfolder named after the character when
		/// placeFilesInSubFolder is set. Returns true only when copying runs at once and succeeds;
		/// when an overwrite prompt appears it returns false and the copy runs in the dialog
		/// callback.
		/// </summary>
		public static bool InitializeCustomCharacterFromPath(string sourceJsonPath, bool placeFilesInSubFolder = false, bool fromCustomCharactersFolder = false, bool askForSecondaryTextures = true)
		{
			if (string.IsNullOrEmpty(sourceJsonPath))
			{
				return false;
			}
			scnEditor editor = scnEditor.instance;
			if (editor == null)
			{
				return false;
			}
			bool result = false;
			string text = File.ReadAllText(sourceJsonPath);
			CustomAnimationData customAnimationData = default(CustomAnimationData);
			customAnimationData.LoadFromJson(text);
			// The character name is the JSON file name without extension; every other source and
			// destination path is derived from it.
			string customCharacterName = Path.GetFileNameWithoutExtension(sourceJsonPath);
			string sourceDirectory = Path.GetDirectoryName(sourceJsonPath);
			string sourcePngPath = Path.Combine(sourceDirectory, customCharacterName + ".png");
			if (!File.Exists(sourcePngPath))
			{
				editor.dialog.Show(RDString.Get("editor.MakeRow.customCharacter.textureNotFound").Replace("[image]", customCharacterName + ".png"), new string[1] { RDString.Get("editor.PublishLevel.dialogOK") }, delegate
				{
					editor.dialog.Hide();
				});
				return false;
			}
			Vector2Int imageDimensions = RDUtils.GetImageDimensions(sourcePngPath);
			customAnimationData.CheckSize(imageDimensions.x, imageDimensions.y);
			if (customAnimationData.jsonErrors.Count > 0)
			{
				string jsonErrorsString = customAnimationData.GetJsonErrorsString(imageDimensions.x, imageDimensions.y);
				editor.dialog.Show(jsonErrorsString, new string[1] { RDString.Get("editor.PublishLevel.dialogOK") }, delegate
				{
					editor.dialog.Hide();
				});
				return false;
			}
			// The subfolder is the level folder plus the character name. If the JSON already lives
			// there, nothing is copied.
			string subfolderPath = Path.Combine(GetCurrentLevelFolderPath(), customCharacterName);
			bool sourcePathIsLevelSubFolder = sourceDirectory == subfolderPath;
			string text2 = (placeFilesInSubFolder ? Path.Combine(subfolderPath, customCharacterName) : Path.Combine(GetCurrentLevelFolderPath(), customCharacterName));
			string jsonPath = text2 + ".json";
			string pngPath = text2 + ".png";
			string outlinePath = text2 + "_outline.png";
			string glowPath = text2 + "_glow.png";
			string freezePath = text2 + "_freeze.png";
			string sourceOutlinePath = Path.Combine(sourceDirectory, customCharacterName + "_outline.png");
			string sourceGlowPath = Path.Combine(sourceDirectory, customCharacterName + "_glow.png");
			string sourceFreezePath = Path.Combine(sourceDirectory, customCharacterName + "_freeze.png");
			// Two voice slots per clip, .wav and .ogg. Clips "neutral" and "happy" for "Bob" give
			// Bob.wav, Bob.ogg, Bob_happy.wav and Bob_happy.ogg, since "neutral" gets no suffix.
			int clipCount = customAnimationData.clips.Count();
			string[] voicePaths = new string[clipCount * 2];
			string[] ccVoicePaths = new string[clipCount * 2];
			int voiceIndex = 0;
			foreach (string clipName in customAnimationData.clips.Keys)
			{
				if (voiceIndex + 1 >= voicePaths.Length)
				{
					Debug.Log("More expressions than expected?!");
					break;
				}
				string text3 = ((clipName != "neutral") ? ("_" + clipName) : string.Empty);
				voicePaths[voiceIndex] = text2 + text3 + ".wav";
				voicePaths[voiceIndex + 1] = text2 + text3 + ".ogg";
				// Path.Combine can throw on characters in the clip name; the error is shown in a
				// dialog and the import stops.
				try
				{
					ccVoicePaths[voiceIndex] = Path.Combine(sourceDirectory, customCharacterName + text3 + ".wav");
					ccVoicePaths[voiceIndex + 1] = Path.Combine(sourceDirectory, customCharacterName + text3 + ".ogg");
				}
				catch (Exception ex)
				{
					string text4 = RDString.Get("editor.dialog.openedCCWithInvalidChar").Replace("[clipName]", clipName);
					string[] array = new string[1] { RDString.Get("editor.PublishLevel.dialogOK") };
					editor.dialog.Show(text4, array, delegate
					{
						editor.dialog.Hide();
					});
					Debug.LogError("Initialize CC error: " + ex.Message + ". " + sourceDirectory + ", " + customCharacterName + " + " + text3);
					return false;
				}
				voiceIndex += 2;
			}
			// A file conflicts when its destination exists and differs from its source path.
			// Secondary textures and voice files conflict only when their source file exists as
			// well.
			bool flag = sourceJsonPath != jsonPath && File.Exists(jsonPath);
			bool flag2 = sourcePngPath != pngPath && File.Exists(pngPath);
			bool flag3 = File.Exists(sourceOutlinePath) && sourceOutlinePath != outlinePath && File.Exists(outlinePath);
			bool flag4 = File.Exists(sourceGlowPath) && sourceGlowPath != glowPath && File.Exists(glowPath);
			bool flag5 = File.Exists(sourceFreezePath) && sourceFreezePath != freezePath && File.Exists(freezePath);
			// The prompt appears only when copying flat into the level folder from somewhere else.
			// With placeFilesInSubFolder, existing files are overwritten without asking, since
			// every copy uses overwrite: true.
			if (!sourcePathIsLevelSubFolder && !placeFilesInSubFolder && (flag || flag2 || flag3 || flag4 || flag5))
			{
				string files = string.Empty;
				files += (flag ? AddFileToString(Path.GetFileName(jsonPath), files) : string.Empty);
				files += (flag2 ? AddFileToString(Path.GetFileName(pngPath), files) : string.Empty);
				files += (flag3 ? AddFileToString(Path.GetFileName(outlinePath), files) : string.Empty);
				files += (flag4 ? AddFileToString(Path.GetFileName(glowPath), files) : string.Empty);
				files += (flag5 ? AddFileToString(Path.GetFileName(freezePath), files) : string.Empty);
				for (int i = 0; i < voicePaths.Length; i++)
				{
					string voicePath = voicePaths[i];
					string ccVoicePath = ccVoicePaths[i];
					bool flag6 = File.Exists(ccVoicePath) && ccVoicePath != voicePath && File.Exists(voicePath);
					files += (flag6 ? AddFileToString(Path.GetFileName(voicePath), files) : string.Empty);
				}
				editor.dialog.Show(RDString.Get("editor.dialog.overwriteFiles").Replace("[files]", files), new string[2]
				{
					RDString.Get("editor.dialog.overwrite"),
					RDString.Get("editor.PublishLevel.dialogCancel")
				}, delegate(int option)
				{
					editor.dialog.Hide(delegate
					{
						if (option == 0)
						{
							CopyAndAskForSecondaryTextures();
						}
					});
				});
			}
			else
			{
				CopyAndAskForSecondaryTextures();
			}
			return result;
			string AddFileToString(string toAdd, string result)
			{
				if (!string.IsNullOrEmpty(result))
				{
					return result + ", " + toAdd;
				}
				return toAdd;
			}
			// Runs directly or after the overwrite confirmation. Unless the source is already the
			// level subfolder, it copies the files, creating the subfolder if needed, and any
			// exception ends the import with an error dialog. Then, if askForSecondaryTextures is
			// set and any of the three secondary textures is missing at the source, it offers to
			// generate them. It sets the outer result only on success, which counts only when it
			// is called directly.
			bool CopyAndAskForSecondaryTextures()
			{
				bool flag7 = File.Exists(sourceOutlinePath);
				bool flag8 = File.Exists(sourceGlowPath);
				bool flag9 = File.Exists(sourceFreezePath);
				if (!sourcePathIsLevelSubFolder)
				{
					try
					{
						if (placeFilesInSubFolder && !RDDirectory.Exists(subfolderPath))
						{
							RDDirectory.CreateDirectory(subfolderPath);
						}
						if (sourceJsonPath != jsonPath)
						{
							File.Copy(sourceJsonPath, jsonPath, overwrite: true);
						}
						if (sourcePngPath != pngPath)
						{
							File.Copy(sourcePngPath, pngPath, overwrite: true);
						}
						if (flag7 && sourceOutlinePath != outlinePath)
						{
							File.Copy(sourceOutlinePath, outlinePath, overwrite: true);
						}
						if (flag8 && sourceGlowPath != glowPath)
						{
							File.Copy(sourceGlowPath, glowPath, overwrite: true);
						}
						if (flag9 && sourceFreezePath != freezePath)
						{
							File.Copy(sourceFreezePath, freezePath, overwrite: true);
						}
						for (int j = 0; j < voicePaths.Length; j++)
						{
							string text6 = ccVoicePaths[j];
							string text7 = voicePaths[j];
							if (File.Exists(text6) && text6 != text7)
							{
								File.Copy(text6, text7, overwrite: true);
							}
						}
					}
					catch
					{
						editor.dialog.Show(RDString.Get("editor.MakeRow.errorCopying"), new string[1] { RDString.Get("editor.ok") }, delegate
						{
							editor.dialog.Hide();
						});
						return false;
					}
				}
				if (askForSecondaryTextures)
				{
					if (!flag7 || !flag8 || !flag9)
					{
						editor.dialog.Show(RDString.Get("editor.MakeRow.customCharacter.secondaryTexturesNotFound"), new string[2]
						{
							RDString.Get("editor.MakeRow.customCharacter.autogenerate"),
							RDString.Get("editor.MakeRow.customCharacter.dontGenerate")
						}, delegate(int option)
						{
							if (option == 0)
							{
								// Generation reads from the source folder; with
								// fromCustomCharactersFolder, the generated files are also saved
								// back there.
								MakeMissingCustomCharacterTextures(sourceDirectory, customCharacterName, fromCustomCharactersFolder, overwrite: true);
							}
							editor.dialog.Hide();
						});
					}
				}
				result = true;
				return true;
			}
		}

		/// <summary>
		/// Generates each outline, glow or freeze texture missing from customCharacterDirectory,
		/// using the base PNG found there. Output goes to the level folder, or to the character
		/// subfolder when the directory is that subfolder. With alsoSaveToCharactersFolder, each
		/// output is also copied back into customCharacterDirectory. Secondary textures that
		/// already exist are left untouched.
		/// </summary>
		public static void MakeMissingCustomCharacterTextures(string customCharacterDirectory, string customCharacterName, bool alsoSaveToCharactersFolder = false, bool overwrite = true)
		{
			string text = Path.Combine(GetCurrentLevelFolderPath(), customCharacterName);
			bool isLevelSubFolder = customCharacterDirectory == text;
			string text2 = (isLevelSubFolder ? Path.Combine(text, customCharacterName) : Path.Combine(GetCurrentLevelFolderPath(), customCharacterName));
			string path = text2 + "_outline.png";
			string path2 = text2 + "_glow.png";
			string path3 = text2 + "_freeze.png";
			string path4 = Path.Combine(customCharacterDirectory, customCharacterName + ".png");
			string path5 = Path.Combine(customCharacterDirectory, customCharacterName + "_outline.png");
			string path6 = Path.Combine(customCharacterDirectory, customCharacterName + "_glow.png");
			string path7 = Path.Combine(customCharacterDirectory, customCharacterName + "_freeze.png");
			bool flag = File.Exists(path5);
			bool flag2 = File.Exists(path6);
			bool flag3 = File.Exists(path7);
			byte[] data = RDFile.ReadAllBytes(path4);
			Texture2D texture2D = new Texture2D(2, 2);
			texture2D.LoadImage(data);
			if (!flag)
			{
				Texture2D texture2D2 = tk2dSpriteCollectionBuilderUtil.OutlineTexture(texture2D);
				texture2D2.Apply();
				tk2dSpriteCollectionBuilderUtil.SaveTextureToPNG(texture2D2, path);
				if (alsoSaveToCharactersFolder)
				{
					RDFile.Copy(path, path5, false);
				}
			}
			if (!flag2)
			{
				Texture2D texture2D3 = tk2dSpriteCollectionBuilderUtil.GaussianBlur(texture2D);
				texture2D3.Apply();
				tk2dSpriteCollectionBuilderUtil.SaveTextureToPNG(texture2D3, path2);
				if (alsoSaveToCharactersFolder)
				{
					RDFile.Copy(path2, path6, false);
				}
			}
			if (!flag3)
			{
				// The freeze texture needs the sprite size from the JSON, read through
				// LoadLevelText as an external path. The path gets a "<name>/" prefix when the
				// character lives in a level subfolder or in the custom characters folder.
				string path8 = ((isLevelSubFolder || alsoSaveToCharactersFolder) ? (customCharacterName + Path.DirectorySeparatorChar) : "");
				Vector2Int spriteSizeFromJson = CustomAnimationData.GetSpriteSizeFromJson(LoadLevelText(LevelSource.ExternalPath, path8 + customCharacterName + ".json", "", alsoSaveToCharactersFolder));
				Texture2D texture2D4 = tk2dSpriteCollectionBuilderUtil.FreezeTexture(texture2D, spriteSizeFromJson);
				texture2D4.Apply();
				tk2dSpriteCollectionBuilderUtil.SaveTextureToPNG(texture2D4, path3);
				if (alsoSaveToCharactersFolder)
				{
					RDFile.Copy(path3, path7, false);
				}
			}
		}
	}
}
