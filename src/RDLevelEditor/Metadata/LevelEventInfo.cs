using System;
using System.Collections.Generic;
using System.Linq;
using RDLevelEditor;

// Marks a property of a level event or conditional as saved in the level file.
// name: the JSON key (the property's name when empty; names ending in "Page" label an inspector page, not a key).
// longName / customLocalizationKey: the inspector label key. enableIf / saveIf / subEnableIf / subSaveIf: names of bool
// methods of the event; the property is shown and saved only while they return true. onlyUI: never saved.
[AttributeUsage(AttributeTargets.Property)]
public class JsonPropertyAttribute : Attribute
{
	public readonly string name, longName, customLocalizationKey, saveIf, subEnableIf, subSaveIf;
	public readonly bool onlyUI, save;
	public string enableIf;
	public string EnableIf { get => enableIf; set => enableIf = value; }

	public JsonPropertyAttribute(string name = null, string longName = null, string customLocalizationKey = null, string group = null,
		bool onlyUI = false, bool save = true, string enableIf = null, string saveIf = null, string subEnableIf = null, string subSaveIf = null)
	{
		this.name = name;
		this.longName = longName;
		this.customLocalizationKey = customLocalizationKey;
		this.onlyUI = onlyUI;
		this.save = save;
		this.enableIf = enableIf;
		this.saveIf = saveIf;
		this.subEnableIf = subEnableIf;
		this.subSaveIf = subSaveIf;
	}
}

namespace RDLevelEditor
{
	// [Property] / [Property("key")]: the short form of JsonProperty some events use; stringTable.stringKey labels it.
	[AttributeUsage(AttributeTargets.Property)]
	public class PropertyAttribute : JsonPropertyAttribute
	{
		public PropertyAttribute(string name = null, string stringTable = null, string stringKey = null)
			: base(name, customLocalizationKey: stringKey == null ? null : stringTable + "." + stringKey) { }
	}
}

// The newer form of JsonProperty: Group names the inspector group, VisibleIf the method that shows (and saves) it.
[AttributeUsage(AttributeTargets.Property)]
public class JsonAttribute : Attribute
{
	public string Group { get; set; }
	public string VisibleIf { get; set; }
}

[AttributeUsage(AttributeTargets.Class)]
public class LevelEventInfoAttribute : Attribute
{
	public LevelEventExecutionTime executionTime { get; set; }
	public int sortOffset { get; set; }
	public RoomsUsage roomsUsage { get; set; }
	public bool usesBar { get; set; }
	public bool usesBeat { get; set; }
	public bool usesTargetId { get; set; }
	public int defaultRow { get; set; }
	public bool constantConditionalsOnly { get; set; }

	// Aliases the short form uses for the members above.
	public int order { get => sortOffset; set => sortOffset = value; }
	public int priority { get => sortOffset; set => sortOffset = value; }
	public RoomsUsage rooms { get => roomsUsage; set => roomsUsage = value; }
	public RoomsUsage usage { get => roomsUsage; set => roomsUsage = value; }
	public RoomsUsage rowsUsage { get => roomsUsage; set => roomsUsage = value; }
	// Sprite events: they act on the sprite named by "target".
	public bool objectsUsage { get => usesTargetId; set => usesTargetId = value; }
	public bool selectable { get => usesTargetId; set => usesTargetId = value; }

	// Descriptions for the event list and inspector.
	public string name { get; set; }
	public string[] keywords { get; set; }
	public string section { get; set; }
	public string category { get; set; }
	public LevelEventDefaultEnableState defaultEnableState { get; set; }
	public bool canBePrepared { get; set; }
	public bool canExecuteOnDJBeat { get; set; }
	public bool collapsable { get; set; }
	public bool copyable { get; set; } = true;
	public bool randomizable { get; set; }
	public bool resizable { get; set; } = true;
	public bool hasAdvancedProperties { get; set; }
	public bool showDebugMessage { get; set; } = true;
	public bool showGeneralTab { get; set; } = true;
	public bool showInDecorationsTimeline { get; set; }
	public bool showInEditorTimeline { get; set; } = true;
	public bool subRunsMethod { get; set; } = true;
	public bool usesMethodCache { get; set; }
	public bool usesOffbeats { get; set; } = true;
	public bool usesPrepare { get; set; }

	public LevelEventInfoAttribute(LevelEventExecutionTime executionTime = LevelEventExecutionTime.OnBar, int sortOffset = 0,
		RoomsUsage roomsUsage = RoomsUsage.NotUsed, bool usesBar = true, bool usesBeat = true, bool onTimeline = true,
		bool usesTargetId = false, int defaultRow = LevelEvent_Base.InvalidRow, bool constantConditionalsOnly = false)
	{
		this.executionTime = executionTime;
		this.sortOffset = sortOffset;
		this.roomsUsage = roomsUsage;
		this.usesBar = usesBar;
		this.usesBeat = usesBeat;
		this.usesTargetId = usesTargetId;
		this.defaultRow = defaultRow;
		this.constantConditionalsOnly = constantConditionalsOnly;
	}

	// The long form of events the editor can generate itself, with their list name, keywords and section.
	public LevelEventInfoAttribute(LevelEventExecutionTime executionTime, int sortOffset, RoomsUsage roomsUsage, bool usesBar, bool usesBeat,
		bool onTimeline, bool generatedByEditor, int defaultRow, bool constantConditionalsOnly, string name, string[] keywords, string section, string category)
		: this(executionTime, sortOffset, roomsUsage, usesBar, usesBeat, onTimeline, false, defaultRow, constantConditionalsOnly)
	{
		this.name = name;
		this.keywords = keywords;
		this.section = section;
		this.category = category;
	}
}

[AttributeUsage(AttributeTargets.Property)] public class OffAttribute : Attribute { }

[AttributeUsage(AttributeTargets.Property)]
public class EnableIfAttribute : Attribute
{
	public readonly string methodName;
	public EnableIfAttribute(string methodName) => this.methodName = methodName;
}

[AttributeUsage(AttributeTargets.Property)]
public class IntInfoAttribute : Attribute
{
	public readonly int min, max;
	public IntInfoAttribute(int min, int max, bool wraps = false, int step = 0, string unit = null) { this.min = min; this.max = max; }
}

[AttributeUsage(AttributeTargets.Property)]
public class FloatInfoAttribute : Attribute
{
	public readonly float min, max;
	public FloatInfoAttribute(float min, float max, float step = 0f, float bigStep = 0f, string unit = null) { this.min = min; this.max = max; }
}

[AttributeUsage(AttributeTargets.Property)]
public class Float2InfoAttribute : Attribute
{
	public readonly float minX, minY, maxX, maxY;
	public Float2InfoAttribute(float minX, float minY, float maxX, float maxY) { this.minX = minX; this.minY = minY; this.maxX = maxX; this.maxY = maxY; }
}

[AttributeUsage(AttributeTargets.Property)]
public class Vector2InfoAttribute : Float2InfoAttribute
{
	public Vector2InfoAttribute(float minX, float minY, float maxX, float maxY) : base(minX, minY, maxX, maxY) { }
}

[AttributeUsage(AttributeTargets.Property)]
public class ColorInfoAttribute : Attribute
{
	public readonly bool hasAlpha;
	public bool allowPalette { get; set; } = true;
	public ColorInfoAttribute(bool hasAlpha = true) => this.hasAlpha = hasAlpha;
}

// asInt: the enum is saved as its number.
[AttributeUsage(AttributeTargets.Property)]
public class EnumInfoAttribute : Attribute
{
	public readonly bool asInt;
	public EnumInfoAttribute(bool asInt) => this.asInt = asInt;
}

// isConstant: the conditional's result cannot change while the level plays, so it may be checked ahead of time.
[AttributeUsage(AttributeTargets.Class)]
public class ConditionalInfoAttribute : Attribute
{
	public readonly bool isConstant;
	public ConditionalInfoAttribute(bool isConstant) => this.isConstant = isConstant;
}

// A level method the CallCustomMethod autocomplete offers; showDescription: look up its description string.
[AttributeUsage(AttributeTargets.Method)]
public class ListedMethodAttribute : Attribute
{
	public readonly bool showDescription;
	public ListedMethodAttribute(bool showDescription = true) => this.showDescription = showDescription;
}

public interface IDurationHaver
{
	float duration { get; }
}

// What the editor knows of one LevelEvent_* class: its attribute and its saved properties, in declaration order.
public class LevelEventInfo
{
	public readonly LevelEventInfoAttribute attribute;
	public readonly List<BasePropertyInfo> propertiesInfo;
	public bool usesRow => attribute.defaultRow != LevelEvent_Base.InvalidRow;
	public bool showsRowControl => usesRow && attribute.usesBar;

	// What the short form of the attribute leaves unsaid: the events that act on a row (a sprite's row is its place in the
	// list), and the rooms of those that use some.
	static readonly string[] rowEvents = { "MoveRow", "HideRow", "ReorderRow", "ChangeCharacter", "NarrateRowInfo",
		"PulseFreeTimeBeat", "AddOneshotBeat", "SetBeatSound", "MakeSprite" };
	static readonly Dictionary<string, RoomsUsage> roomEvents = new Dictionary<string, RoomsUsage>
		{ ["MakeSprite"] = RoomsUsage.OneRoom, ["MaskRoom"] = RoomsUsage.ManyRooms };

	public LevelEventInfo(Type type, LevelEventInfoAttribute attribute)
	{
		this.attribute = attribute;
		string name = type.Name["LevelEvent_".Length..];
		if (!usesRow && rowEvents.Contains(name)) attribute.defaultRow = 0;
		if (attribute.roomsUsage == RoomsUsage.NotUsed && roomEvents.TryGetValue(name, out RoomsUsage rooms)) attribute.roomsUsage = rooms;
		propertiesInfo = BasePropertyInfo.ForType(type).ToList();
	}
}

public class ConditionalInfo
{
	public readonly ConditionalInfoAttribute attribute;
	public readonly Dictionary<string, BasePropertyInfo> propertiesInfo;

	public ConditionalInfo(Type type, ConditionalInfoAttribute attribute)
	{
		this.attribute = attribute;
		propertiesInfo = BasePropertyInfo.ForType(type).ToDictionary(info => info.name);
	}
}
