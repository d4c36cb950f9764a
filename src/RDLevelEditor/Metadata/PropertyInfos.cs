/*
 * Builds, by reflection, one record for each saved property of a level event or conditional class.
 * Each record routes the property's value through a type-specific Decode (raw JSON value to
 * property value) and Encode (value to key/value JSON text). ForType keeps the properties carrying
 * JsonProperty or Json, orders them by metadata token, and hands each to Create, which picks a
 * subclass by property type. A nullable type gets a NullablePropertyInfo that wraps a record for
 * the inner type, built by calling Create again. The base constructor resolves the key, label key,
 * control and condition predicates once, so a bad condition name fails when the record is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DG.Tweening;
using UnityEngine;

namespace RDLevelEditor
{
	// One saved property of a level event or conditional: its JSON key, inspector control and conditions, and how its
	// value is read from and written to the level file (the forms RDEditorUtils.Encode*/Decode* use).
	public abstract record BasePropertyInfo
	{
		/// <summary>
		/// NonPublic and Static let condition and action methods be private or static.
		/// MethodInfo.Invoke ignores the event argument for a static method.
		/// </summary>
		const BindingFlags MethodFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

		public readonly PropertyInfo propertyInfo;
		public readonly string name;
		public readonly string customLocalizationKey;
		public readonly bool onlyUI;
		public readonly ControlAttribute controlAttribute;
		/// <summary>
		/// Each is null when no condition method is named, so code that reads them needs a null
		/// check. saveIf is a constant false when JsonProperty says save: false.
		/// </summary>
		public readonly Func<LevelEvent_Base, bool> enableIf, saveIf;

		// The property info of the value itself (the wrapped one for a nullable property).
		public virtual BasePropertyInfo NullableUnderlying => this;

		protected BasePropertyInfo(PropertyInfo property)
		{
			propertyInfo = property;
			var json = property.GetCustomAttribute<JsonPropertyAttribute>();
			var jsonGroup = property.GetCustomAttribute<JsonAttribute>();
			// An empty key, or one ending in "Page", falls back to the property name. For example,
			// JsonProperty("") on enable saves under "enable".
			name = string.IsNullOrEmpty(json?.name) || json.name.EndsWith("Page") ? property.Name : json.name;
			// Takes the first non-empty of customLocalizationKey and longName, in that order, and
			// null when both are empty.
			customLocalizationKey = new[] { json?.customLocalizationKey, json?.longName }.FirstOrDefault(key => !string.IsNullOrEmpty(key));
			// A property without a setter counts as onlyUI even when the attribute does not say
			// so.
			onlyUI = !property.CanWrite || json?.onlyUI == true;
			Type valueType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
			// The default control is chosen from the inner type, so an int? gets the same input
			// field as an int.
			controlAttribute = property.GetCustomAttribute<ControlAttribute>() ?? DefaultControl(valueType);
			// For records built by ForType, ReflectedType is the class ForType was called on, so
			// condition methods declared on that concrete class are found.
			Type type = property.ReflectedType;
			// JsonProperty's enableIf and subEnableIf, EnableIf, and Json's VisibleIf all join the
			// one enable condition. VisibleIf does not join saveIf.
			enableIf = Condition(type, json?.enableIf, json?.subEnableIf, property.GetCustomAttribute<EnableIfAttribute>()?.methodName, jsonGroup?.VisibleIf);
			saveIf = json?.save == false ? _ => false : Condition(type, json?.saveIf, json?.subSaveIf);
		}

		public virtual object Decode(object value) => value;
		public abstract string Encode(string key, object value, bool isLastKey = false);
		/// <summary>
		/// Arrays get a shallow clone, so changing the copy's elements leaves the original array
		/// alone. Any other value is returned as it is.
		/// </summary>
		public object MakeCopy(object value) => value is Array array ? array.Clone() : value;
		public sealed override string ToString() => $"{GetType().Name} {name}";

		/// <summary>
		/// The method is looked up each time the action runs, not when the action is created.
		/// </summary>
		public static Action GetAction(string methodName, Type type, LevelEvent_Base levelEvent) =>
			() => type.GetMethod(methodName, MethodFlags).Invoke(levelEvent, null);

		// The saved properties of a LevelEvent_* or Conditional_* class, in declaration order.
		public static IEnumerable<BasePropertyInfo> ForType(Type type) =>
			type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.Where(p => p.IsDefined(typeof(JsonPropertyAttribute), true) || p.IsDefined(typeof(JsonAttribute), true))
				.OrderBy(p => p.MetadataToken)
				.Select(p => Create(p, p.PropertyType));

		public static BasePropertyInfo Create(PropertyInfo property, Type type)
		{
			// The nullable test comes first so that int? is not taken for int. The inner type goes
			// through Create again inside NullablePropertyInfo.
			if (Nullable.GetUnderlyingType(type) is Type underlying) return new NullablePropertyInfo(property, underlying);
			if (type == typeof(int)) return new IntPropertyInfo(property);
			if (type == typeof(float)) return new FloatPropertyInfo(property);
			if (type == typeof(bool)) return new BoolPropertyInfo(property);
			if (type == typeof(string)) return new StringPropertyInfo(property);
			if (type == typeof(ColorOrPalette)) return new ColorPropertyInfo(property);
			if (type == typeof(SoundDataStruct)) return new SoundDataPropertyInfo(property);
			if (type == typeof(FloatExpression)) return new FloatExpressionPropertyInfo(property);
			if (type == typeof(FloatExpression2)) return new FloatExpression2PropertyInfo(property);
			if (type.IsEnum) return new EnumPropertyInfo(property, type);
			// Everything not matched above, including Float2, Vector2 and all arrays, goes to
			// ValuePropertyInfo.
			return new ValuePropertyInfo(property, type);
		}

		// All the named bool methods must return true (null when there are none).
		static Func<LevelEvent_Base, bool> Condition(Type type, params string[] methodNames)
		{
			// Null or empty names are dropped first, and only parameterless overloads are matched.
			MethodInfo[] methods = methodNames.Where(n => !string.IsNullOrEmpty(n)).Select(n => type.GetMethod(n, MethodFlags, null, Type.EmptyTypes, null)).ToArray();
			if (methods.Length == 0) return null;
			// A named method that does not exist throws as soon as the record is built, and the
			// message lists every name that was passed in.
			if (methods.Contains(null)) throw new MissingMethodException(type.Name, string.Join(", ", methodNames));
			// All stops at the first method that returns false.
			return levelEvent => methods.All(m => (bool)m.Invoke(levelEvent, null));
		}

		// The control a property gets in the inspector when it names none.
		static ControlAttribute DefaultControl(Type type)
		{
			if (type == typeof(bool)) return new ToggleGroupAttribute();
			if (type.IsEnum) return new DropdownAttribute();
			if (type == typeof(ColorOrPalette)) return new ColorAttribute();
			if (type == typeof(Float2) || type == typeof(Vector2)) return new PositionPickerAttribute();
			if (type == typeof(FloatExpression2)) return new ExpPositionPickerAttribute();
			if (type == typeof(SoundDataStruct)) return new SoundAttribute(true);
			if (type == typeof(int) || type == typeof(float) || type == typeof(string) || type == typeof(FloatExpression)) return new InputFieldAttribute();
			// Types with no entry here, such as arrays, are not shown in the inspector unless the
			// property names a control itself.
			return new DontShowAttribute();
		}
	}

	public record IntPropertyInfo : BasePropertyInfo
	{
		public readonly int min = int.MinValue, max = int.MaxValue;
		public IntPropertyInfo(PropertyInfo property) : base(property)
		{
			// Without IntInfo the range stays the full int range. IntInfo(0, 9) narrows it to 0
			// through 9.
			if (property.GetCustomAttribute<IntInfoAttribute>() is IntInfoAttribute info) (min, max) = (info.min, info.max);
		}
		/// <summary>
		/// Convert.ToInt32 rounds a JSON double to the nearest even integer at halves: 2.5 gives 2
		/// and 3.5 gives 4.
		/// </summary>
		public override object Decode(object value) => Convert.ToInt32(value);
		public override string Encode(string key, object value, bool isLastKey = false) => RDEditorUtils.EncodeInt(key, (int)value, isLastKey);
	}

	public record FloatPropertyInfo : BasePropertyInfo
	{
		public readonly float min = float.NegativeInfinity, max = float.PositiveInfinity;
		public FloatPropertyInfo(PropertyInfo property) : base(property)
		{
			if (property.GetCustomAttribute<FloatInfoAttribute>() is FloatInfoAttribute info) (min, max) = (info.min, info.max);
		}
		public override object Decode(object value) => Convert.ToSingle(value);
		public override string Encode(string key, object value, bool isLastKey = false) => RDEditorUtils.EncodeFloat(key, (float)value, isLastKey);
	}

	public record BoolPropertyInfo : BasePropertyInfo
	{
		public BoolPropertyInfo(PropertyInfo property) : base(property) { }
		/// <summary>
		/// Convert.ToBoolean accepts the strings true and false, and numbers, where any non-zero
		/// number gives true.
		/// </summary>
		public override object Decode(object value) => Convert.ToBoolean(value);
		public override string Encode(string key, object value, bool isLastKey = false) => RDEditorUtils.EncodeBool(key, (bool)value, isLastKey);
	}

	public record StringPropertyInfo : BasePropertyInfo
	{
		public StringPropertyInfo(PropertyInfo property) : base(property) { }
		/// <summary>
		/// A null value stays null instead of becoming a string.
		/// </summary>
		public override object Decode(object value) => value?.ToString();
		public override string Encode(string key, object value, bool isLastKey = false) => RDEditorUtils.EncodeUnicodeString(key, (string)value, isLastKey);
	}

	// Saved by name (Ease with its legacy names mapped), or by number with [EnumInfo(true)].
	public record EnumPropertyInfo : BasePropertyInfo
	{
		public readonly Type enumType;
		readonly bool asInt;
		public EnumPropertyInfo(PropertyInfo property, Type enumType) : base(property)
		{
			this.enumType = enumType;
			asInt = property.GetCustomAttribute<EnumInfoAttribute>()?.asInt == true;
		}
		public override object Decode(object value)
		{
			// Numbers map through Enum.ToObject without a check, so a number that no member has is
			// kept as it is.
			if (value is not string text) return Enum.ToObject(enumType, Convert.ToInt32(value));
			if (enumType == typeof(Ease)) return RDEditorUtils.DecodeEase(text);
			// Names match case-insensitively. A name that matches no member gives the enum's zero
			// value; for example, "Stretch" for ContentMode gives ScaleToFill.
			return Enum.TryParse(enumType, text, true, out object result) ? result : Activator.CreateInstance(enumType);
		}
		/// <summary>
		/// With asInt the member's number is written; otherwise its name is written.
		/// </summary>
		public override string Encode(string key, object value, bool isLastKey = false) =>
			asInt ? RDEditorUtils.EncodeInt(key, Convert.ToInt32(value), isLastKey) : RDEditorUtils.EncodeString(key, value.ToString(), isLastKey);
	}

	public record SoundDataPropertyInfo : BasePropertyInfo
	{
		public SoundDataPropertyInfo(PropertyInfo property) : base(property) { }
		public override object Decode(object value) => SoundDataStruct.Decode(value);
		public override string Encode(string key, object value, bool isLastKey = false) =>
			RDEditorUtils.EncodeKeyValue(key, ((SoundDataStruct)value).ToJson(), isLastKey);
	}

	public record FloatExpressionPropertyInfo : BasePropertyInfo
	{
		readonly float min = float.NegativeInfinity, max = float.PositiveInfinity;
		public FloatExpressionPropertyInfo(PropertyInfo property) : base(property)
		{
			if (property.GetCustomAttribute<FloatInfoAttribute>() is FloatInfoAttribute info) (min, max) = (info.min, info.max);
		}
		public FloatExpression Clamp(FloatExpression expression) => expression.Clamp(min, max);
		public override object Decode(object value) => RDEditorUtils.DecodeFloatExpression(value);
		public override string Encode(string key, object value, bool isLastKey = false) => RDEditorUtils.EncodeFloatExpression(key, (FloatExpression)value, isLastKey);
	}

	public record FloatExpression2PropertyInfo : BasePropertyInfo
	{
		readonly Float2InfoAttribute range;
		public FloatExpression2PropertyInfo(PropertyInfo property) : base(property) => range = property.GetCustomAttribute<Float2InfoAttribute>();
		/// <summary>
		/// Vector2InfoAttribute derives from Float2InfoAttribute, so either one bounds x and y
		/// separately. With neither, the expression is returned unchanged.
		/// </summary>
		public FloatExpression2 Clamp(FloatExpression2 expression) => range == null ? expression
			: new FloatExpression2(expression.x.Clamp(range.minX, range.maxX), expression.y.Clamp(range.minY, range.maxY));
		public override object Decode(object value) => RDEditorUtils.DecodeFloatExpression2(value);
		public override string Encode(string key, object value, bool isLastKey = false) => RDEditorUtils.EncodeFloatExpression2(key, (FloatExpression2)value, isLastKey);
	}

	// A nullable property: absent (null) in the file when unused; toggleOnValue is what the inspector sets when it is turned on.
	public record NullablePropertyInfo : BasePropertyInfo
	{
		readonly BasePropertyInfo underlying;
		public readonly bool offByDefault;
		object lastValue;
		public override BasePropertyInfo NullableUnderlying => underlying;

		public NullablePropertyInfo(PropertyInfo property, Type underlyingType) : base(property)
		{
			// The inner record is built from the same PropertyInfo, so the property's key, range
			// attributes and conditions apply to it as well.
			underlying = Create(property, underlyingType);
			offByDefault = property.IsDefined(typeof(OffAttribute), true);
		}

		/// <summary>
		/// The value is computed once and then cached. It is the value remembered from the
		/// inspector, or else the property's value on a newly constructed event of the same class,
		/// or else the inner type's default. For SetTheme.variant this gives 0. Constructing the
		/// event needs a public parameterless constructor.
		/// </summary>
		public object toggleOnValue => lastValue ??= propertyInfo.GetValue(Activator.CreateInstance(propertyInfo.ReflectedType))
			?? Activator.CreateInstance(Nullable.GetUnderlyingType(propertyInfo.PropertyType));
		public bool IsUsed(LevelEvent_Base levelEvent) => propertyInfo.GetValue(levelEvent) != null;
		/// <summary>
		/// A null value leaves the remembered value in place, so switching the property to null
		/// does not lose its last value.
		/// </summary>
		public void UpdateToggleOnValue(object value) => lastValue = value ?? lastValue;
		public override object Decode(object value) => value == null ? null : underlying.Decode(value);
		/// <summary>
		/// A null value is written as the JSON literal null, so the key is still present in the
		/// file.
		/// </summary>
		public override string Encode(string key, object value, bool isLastKey = false) =>
			value == null ? RDEditorUtils.EncodeKeyValue(key, "null", isLastKey) : underlying.Encode(key, value, isLastKey);
	}

	// Positions, vectors and arrays.
	public record ValuePropertyInfo : BasePropertyInfo
	{
		readonly Type type;
		public ValuePropertyInfo(PropertyInfo property, Type type) : base(property) => this.type = type;

		public override object Decode(object value)
		{
			if (type == typeof(Float2)) return RDEditorUtils.DecodeFloat2(value);
			// A Vector2 is read as a float array, and its first two elements become x and y.
			if (type == typeof(Vector2)) { float[] xy = RDEditorUtils.DecodeFloatArray(value); return new Vector2(xy[0], xy[1]); }
			if (type == typeof(int[])) return RDEditorUtils.DecodeIntArray(value);
			if (type == typeof(float[])) return RDEditorUtils.DecodeFloatArray(value);
			if (type == typeof(bool[])) return RDEditorUtils.DecodeBoolArray(value);
			if (type == typeof(string[])) return RDEditorUtils.DecodeStringArray(value);
			if (type == typeof(Float2[])) return RDEditorUtils.DecodeFloat2Array(value);
			if (type == typeof(SoundDataStruct[])) return ((List<object>)value).Select(SoundDataStruct.Decode).ToArray();
			if (type.IsArray && type.GetElementType().IsEnum)
			{
				var items = (List<object>)value;
				// Each element is decoded as a single EnumPropertyInfo value would be, so names,
				// numbers and Ease names all work.
				var element = new EnumPropertyInfo(propertyInfo, type.GetElementType());
				Array array = Array.CreateInstance(element.enumType, items.Count);
				for (int i = 0; i < items.Count; i++) array.SetValue(element.Decode(items[i]), i);
				return array;
			}
			// A struct with named static values (TilingType): the value of that name.
			return type.GetField(value.ToString(), BindingFlags.Public | BindingFlags.Static)?.GetValue(null) ?? Activator.CreateInstance(type);
		}

		/// <summary>
		/// The enum array case comes first because an Array pattern would otherwise be tested
		/// against every array type.
		/// </summary>
		public override string Encode(string key, object value, bool isLastKey = false) => value switch
		{
			Array array when type.GetElementType().IsEnum => List(key, array.Cast<object>().Select(e => "\"" + e + "\""), isLastKey),
			Float2 float2 => RDEditorUtils.EncodeFloat2(key, float2, isLastKey),
			Vector2 vector => RDEditorUtils.EncodeVector2(key, vector, isLastKey),
			int[] ints => RDEditorUtils.EncodeIntArray(key, ints, isLastKey),
			float[] floats => RDEditorUtils.EncodeFloatArray(key, floats, isLastKey),
			Float2[] float2s => RDEditorUtils.EncodeFloat2Array(key, float2s, isLastKey),
			bool[] bools => List(key, bools.Select(b => b ? "true" : "false"), isLastKey),
			string[] texts => List(key, texts.Select(t => "\"" + RDEditorUtils.EscapeTextForJSON(t) + "\""), isLastKey),
			SoundDataStruct[] sounds => List(key, sounds.Select(s => s.ToJson()), isLastKey),
			_ => RDEditorUtils.EncodeString(key, value.ToString(), isLastKey),
		};

		/// <summary>
		/// Items are joined with ", " inside brackets, so the bools true and false give [true,
		/// false].
		/// </summary>
		static string List(string key, IEnumerable<string> items, bool isLastKey) =>
			RDEditorUtils.EncodeKeyValue(key, "[" + string.Join(", ", items) + "]", isLastKey);
	}
}
