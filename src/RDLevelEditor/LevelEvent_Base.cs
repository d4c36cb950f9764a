/*
 * Gives every level event its shared state and behaviour. The constructor finds the event type
 * from the runtime class name, looks up that type's registered info and applies its defaults
 * through Init. Decode and DecodeBaseProperties read a parsed dictionary into fields and reflected
 * properties. Encode and EncodeBaseProperties write them back through static StringBuilders that
 * each call clears first. RunOnBeat is the runtime path: it wraps an action, checks tags and
 * conditionals, and then runs it at once, queues a TimedAction or schedules it on the event's
 * beat. Editor helpers copy, clone and sanitize events and turn bar and beat into absolute beats
 * and seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;


namespace RDLevelEditor
{
	/// <summary>
	/// Can also be created directly. In that case type is None, and the constructor skips the info
	/// lookup, the uid and Init.
	/// </summary>
	public class LevelEvent_Base : RDClass
	{
		public LevelEvent_Base()
		{
			// Example: LevelEvent_AddClassicBeat gives "AddClassicBeat", which is parsed into
			// LevelEventType. A name that does not parse falls back to None.
			string typeString = GetType().Name.Replace("LevelEvent_", "");
			type = typeString == "Base" ? LevelEventType.None : RDUtils.ParseEnum(typeString, LevelEventType.None);
			// Base events and unparsed names stop here and leave info null. Members that read
			// info.attribute directly need a real event type; usesBeat is the one that tolerates a
			// null info.
			if (type == LevelEventType.None)
				return;
			if (!GC.levelEventsInfo.ContainsKey(type))
				throw new Exception($"{name} is missing a LevelEventInfoAttribute. Maybe make this more descriptive later");
			info = GC.levelEventsInfo[type];
			GenerateNewUID();
			Init();
			// GetBaseDefinition returns the virtual's first declaration. Its declaring type
			// differs from the found method's declaring type only when the runtime class overrides
			// Prepare.
			var prepareMethodInfo = GetType().GetMethod("Prepare");
			// has "Prepare" method override
			usesPrepare = prepareMethodInfo.GetBaseDefinition().DeclaringType != prepareMethodInfo.DeclaringType;
		}
		
		/// <summary>
		/// Set by GenerateNewUID. It is written to encoded output only while the editor is saving
		/// state, and read back only while the editor reports a state change.
		/// </summary>
		public int uid;
		/// <summary>
		/// Local conditional ids. A negated id n is stored as -n-1, so a negated 0 becomes -1 and a
		/// negated 3 becomes -4, which keeps 0 distinct from its negation.
		/// </summary>
		public List<int> conditionals = new List<int>();
		/// <summary>
		/// Global conditional names. A leading "~" marks negation.
		/// </summary>
		public List<string> globalConditionals = new List<string>();
		/// <summary>
		/// When above 0, RunOnBeat queues a TimedAction that fires this many beats later instead of
		/// running the action directly.
		/// </summary>
		public float conditionalDuration = 0;
		public int y;
		public BarAndBeat barAndBeat;
		/// <summary>
		/// Example: bar 3, beat 2.5, offset 1 gives 30000 + 250 + 1 = 30251. Beats count in
		/// hundredths, so events less than 0.01 beat apart differ only by their offset.
		/// </summary>
		public int sortOrder => (int)(bar * 10000 + beat * 100f + sortOrderOffset);
		public LevelEventExecutionTime executionTime = LevelEventExecutionTime.OnBar;
		public int sortOrderOffset;
		public readonly LevelEventType type;
		public readonly LevelEventInfo info;
		/// <summary>
		/// Starts as a single room 0. SanitizeRoomsData trims it to fit roomsUsage.
		/// </summary>
		public int[] rooms = new int[1];
		public RoomsUsage roomsUsage;
		public bool active = true;
		public bool tagActive = true;
		public string tag = null;
		public bool tagRunNormally = false;
		public bool usesPrepare;
		public bool prepared;
		/// <summary>
		/// Init replaces this with the type's default row.
		/// </summary>
		public int row = InvalidRow;
		public bool isDragging;
		public bool usesY = true;
		public string target;
		public int timesRun = 0;
		/// <summary> Only returns true if an event is one of the two "AddOneshotBeat" and "SetOneshotWave" events </summary>
		public bool isOneshotRowEvent => this is LevelEvent_AddOneshotBeat || this is LevelEvent_SetOneshotWave;
		/// <summary> Only returns true if an event is the base event type </summary>
		public bool isBaseEvent => GetType() == typeof(LevelEvent_Base);
		/// <summary>
		/// Finds the first tab in levelEventTabs that lists this type. The event's own tab is
		/// preferred when it also lists the type. A type listed under no tab gives None.
		/// </summary>
		public Tab defaultTab
		{
			get
			{
				var tab = RDEditorConstants.levelEventTabs;
				Tab foundTab = Tab.None;
				foreach (var item in tab)
				{
					if (item.Value.Contains(type))
					{
						foundTab = item.Key;
						break;
					}
				}
				
				if (foundTab != Tab.None){
					if (tab.ContainsKey(this.tab) && tab[this.tab].Contains(type)){
						return this.tab;
					}
					else return foundTab;
				}
				else return Tab.None;
			}
		}
		/// <summary> If the event is a Classic tab event! </summary>
		public bool isClassicRowEvent => this is LevelEvent_AddClassicBeat || this is LevelEvent_SetRowXs || this is LevelEvent_AddFreeTimeBeat || this is LevelEvent_PulseFreeTimeBeat;
		/// <summary> If the event is a sprite tab event! </summary>
		public bool isSpriteTabEvent => RDEditorConstants.levelEventTabs[Tab.Sprites].Contains(type);
		public const int InvalidRow = -10;
		public const int AllRows = -1;
		protected const string uidKey = nameof(uid);
		protected const string barKey = nameof(bar);
		protected const string beatKey = nameof(beat);
		protected const string typeKey = nameof(type);
		protected const string conditionalKey = "if";
		protected const string tagKey = "tag";
		protected const string tagRunKey = "runTag";
		protected const string rowKey = "row";
		protected const string yKey = "y";
		protected const string roomsKey = "rooms";
		protected const string activeKey = nameof(active);
		protected const string targetKey = nameof(target);
		protected const string tabKey = nameof(tab);
		/// <summary>
		/// When the type does not use beats and the event is not being dragged, reads give 1 and
		/// writes store 1. This pins such events to the first beat of their bar, while a drag lets
		/// the real value through.
		/// </summary>
		public float beat { get => isDragging || usesBeat ? barAndBeat.beat : 1f; set => barAndBeat.beat = isDragging || usesBeat ? value : 1f; }
		public int bar { get => barAndBeat.bar; set => barAndBeat.bar = value; }
		/// <summary>
		/// Example: bar 5, beat 2.5 gives 5002.5.
		/// </summary>
		public float bar1000timesbeat { get => barAndBeat.bar * 1000f + barAndBeat.beat; }
		/// <summary>
		/// Reading gives the first room, or 0 for an empty array. Writing replaces the whole array
		/// with that single room.
		/// </summary>
		public int room { get => rooms.Length == 0 ? 0 : rooms[0]; set => rooms = new int[]{value}; }
		public  string debugStatsCustom = "";
		public Tab tab = Tab.None;
		private bool usesBar => info.attribute.usesBar;
		/// <summary>
		/// Falls back to true when info is null, which happens for base events.
		/// </summary>
		public bool usesBeat => info?.attribute.usesBeat ?? true;
		private bool usesType => info.attribute.usesBar;
		public virtual bool hasTaggedSpecialMethod => false;
		public scrVfxControl vfx => scrVfxControl.instance;
		public static LevelBase level => scnGame.instance.currentLevel;
		public string name => type.ToString();
		public void GenerateNewUID()
		{
			uid = RXRandom.Int();
		}
		public virtual void OnCreate()
		{
			// Properties marked off by default start out null on a new event, so Encode leaves
			// them out until they are set.
			foreach (var propInfo in info.propertiesInfo.OfType<NullablePropertyInfo>().Where(nullable => nullable.offByDefault))
				propInfo.propertyInfo.SetValue(this, null);
		}
		public virtual void Init()
		{
			// Called from the constructor after info is assigned, so overrides can read info.
			executionTime = info.attribute.executionTime;
			sortOrderOffset = info.attribute.sortOffset;
			// Events addressed by a target id do not encode y.
			usesY = !info.attribute.usesTargetId;
			roomsUsage = info.attribute.roomsUsage;
			row = info.attribute.defaultRow;
		}
		public InspectorPanel inspectorPanel
		{
			get
			{
				// The panel class is found by name, RDLevelEditor.InspectorPanel_ followed by the
				// event name.
				Type panelType = Type.GetType($"RDLevelEditor.InspectorPanel_{name}");
				InspectorPanel panel = editor.inspectorPanelManager.Get(panelType);

				if (panel != null)
					return panel;

				Debug.LogWarning("Couldn't find \"" + name + "\" inspector panel.");
				return null;
			}
		}
		public void DecodeBaseProperties(Dictionary<string, object> dict)
		{
			// The stored uid replaces the constructor's fresh one only during an editor state
			// change. In that case the uid entry must be present and must be an int.
			if (editor != null && editor.changingState != EditorChange.None) //if loading new events from a file
				uid = (int)dict[uidKey];
			// Bar and beat fall back to 1 when the type does not use them or the key is missing.
			// Convert is used because the parsed number may not already be a float.
			bar = usesBar && dict.ContainsKey(barKey) ? (int)dict[barKey] : 1;
			beat = usesBeat && dict.ContainsKey(beatKey) ? Convert.ToSingle(dict[beatKey]) : 1F;
			if (dict.ContainsKey(yKey))
			{
				object temp = dict[yKey];
				// A y value that is not an int decodes as 0.
				y = temp is int ? (int)temp : 0;
			}
			if (dict.ContainsKey(activeKey))
				active = (bool)dict[activeKey];
			
			// Two forms are accepted. A list of ints is taken as stored ids with no duration. A
			// string such as "~2&5d1.5" is split at 'd' into the terms and the duration, which
			// gives conditionals [-3, 5] and a duration of 1.5.
			if (dict.ContainsKey(conditionalKey))
			{
				object obj = dict[conditionalKey];
				if (obj is List<object>) {
					conditionals = new List<int>(RDEditorUtils.DecodeIntArray(obj));
					conditionalDuration = 0;
				} else {
					string[] strs = (obj as string).Split('d');
					string[] conditionalStr = strs[0].Split('&');
					conditionals = new List<int>();
					globalConditionals = new List<string>();

					foreach (string _con in conditionalStr) {
						if (RDUtils.IsNullOrEmpty(_con)) continue;
						// The bare id comes from stripping '~', and the negation comes from the
						// first character. So "~2" gives 2 with neg true, which is stored as -3.
						string trimmed = _con.Split(new[] { '~' }, StringSplitOptions.RemoveEmptyEntries)[0];
						
						bool neg = _con[0] == '~';
						
						if (int.TryParse(trimmed, out int conid)) {
							if (neg)
								conditionals.Add(-conid - 1);
							else
								conditionals.Add(conid);
						} else {
							if (String.IsNullOrEmpty(_con)) continue;
							// Non-numeric terms are global names. Only names found in
							// usedGlobalConditionals are kept, and they are stored with their '~'
							// prefix intact.
							string cond = neg ? _con[1..] : _con;
							if (Conditionals.usedGlobalConditionals.Contains(cond)) {
								globalConditionals.Add(_con);
							}
						}
						
					}
					
					// The string form needs the duration after 'd', because strs[1] is read.
					conditionalDuration = Convert.ToSingle(strs[1]);
				}
			}
			
			if (dict.ContainsKey(tagKey)) {
				tag = dict[tagKey] as string;
				// A blank tag becomes null, so RunOnBeat treats the event as untagged.
				if (string.IsNullOrWhiteSpace(tag))
					tag = null;
			}
			if (dict.ContainsKey(tagRunKey))
			{
				tagRunNormally = (bool)dict[tagRunKey];
			}
			if (dict.ContainsKey(tabKey))
			{
				// The tab key is only written for types that more than one tab lists. A Sprites
				// tab also carries the target id, which is decoded here.
				tab = Enum.Parse<Tab>(dict[tabKey] as string);
				if (tab == Tab.Sprites) {
					DecodeTargetId(dict);
				}
			} else if (this is LevelEvent_Comment)
				tab = Tab.Actions;
			
			// With no rooms entry the event gets a single room 0.
			rooms = dict.TryGetValue(roomsKey, out object roomsObj) ?
				RDEditorUtils.DecodeIntArray(roomsObj) : rooms = new int[1];
		}
		/// <summary>
		/// The order matters. Base properties come first, then the row, then the target id, which
		/// overwrites row with the matched sprite's index, then each reflected property. A missing
		/// nullable property is set to null, and any other missing property keeps its current
		/// value. A failing property logs its name and rethrows the original exception.
		/// </summary>
		public virtual void Decode(Dictionary<string, object> dict)
		{
			DecodeBaseProperties(dict);
			if (info.usesRow)
				row = Convert.ToInt32(dict[rowKey]);
			if (info.attribute.usesTargetId)
			{
				DecodeTargetId(dict);
			}
			
			foreach (BasePropertyInfo propInfo in info.propertiesInfo)
			{
				if (propInfo.onlyUI) continue;
				string propName = propInfo.name;
				if (dict.ContainsKey(propName))
				{
					try
					{
						object value = propInfo.Decode(dict[propName]);
						propInfo.propertyInfo.SetValue(this, value);
					}
					catch (Exception)
					{
						Debug.LogError($"Failed to decode property '{propName}' in event '{name}'. See following exception");
						throw;
					}
				}
				else if (propInfo is NullablePropertyInfo)
					propInfo.propertyInfo.SetValue(this, null);
			}
		}
        /// <summary>
        /// Builds the text in the shared RDLevelData.eventEncode buffer, which is cleared first.
        /// Each fragment ends with a separator, so trailing commas and spaces are trimmed at the
        /// end. A property is skipped when it is UI-only, disabled by enableIf, rejected by saveIf,
        /// or nullable and null.
        /// </summary>
        public virtual string Encode()
		{
			void EncodeAdd(string s) => RDLevelData.eventEncode.Append(s);
			RDLevelData.eventEncode.Length=0;
			EncodeAdd(EncodeBaseProperties());

			if (info.usesRow)
				EncodeAdd(EncodeRow());

			if (info.attribute.usesTargetId)
				EncodeAdd(EncodeTargetId());

			foreach (BasePropertyInfo prop in info.propertiesInfo)
			{
				if (prop.onlyUI) continue;
				if (prop.enableIf != null && !prop.enableIf(this)) continue;
				if (prop.saveIf != null && !prop.saveIf(this)) continue;

				object value = prop.propertyInfo.GetValue(this);
				if (prop is NullablePropertyInfo && value == null)
					continue;

				EncodeAdd(prop.Encode(prop.name, value));
			}
			while(RDLevelData.eventEncode[^1] == ',' || RDLevelData.eventEncode[^1] == ' ')
				RDLevelData.eventEncode.Length--;
			return RDLevelData.eventEncode.ToString();
		}
		/// <summary>
		/// The default coroutine only marks the event prepared. The constructor's usesPrepare flag
		/// records whether a subclass replaced it.
		/// </summary>
		public virtual IEnumerator Prepare()
		{
			prepared = true;
			yield break;
		}
		public virtual void OnDelete() { }
		public virtual void Run() => RDEditorUtils.NotImplemented();
		public virtual void RunPrebar() { }

		public virtual void TaggedActionVariant() { }

		public virtual string CustomControlName() => null;
		/// <summary>
		/// Only returns important information for the event
		/// </summary>
		/// <returns>Tooltip message</returns>
		public virtual string GetTooltipText() => null;
		/// <summary>
		/// Copies the base fields, including row, and then every settable reflected property.
		/// </summary>
		public void CopyFrom(LevelEvent_Base levelEvent, bool copyBarAndBeat = true)
		{
			CopyBasePropertiesFrom(levelEvent, copyBarAndBeat, true);
			CopyFromInternal(levelEvent);
		}
		public void CopyBasePropertiesFrom(LevelEvent_Base levelEvent, bool copyBarAndBeat = true, bool copyRow = true)
		{
			if (copyBarAndBeat)
			{
				bar = levelEvent.bar;
				// The beat setter stores 1 for types that do not use beats, unless the event is
				// being dragged.
				beat = levelEvent.beat;
				y = levelEvent.y;
			}
			active = levelEvent.active;
			// The rooms array is shared by reference with the source. The conditional lists below
			// are copied into new lists.
			rooms = levelEvent.rooms;
			tag = levelEvent.tag;
			tagRunNormally = levelEvent.tagRunNormally;
			conditionalDuration = levelEvent.conditionalDuration;
			target = levelEvent.target;
			tab = levelEvent.tab;
			if (copyRow)
			{
				row = levelEvent.row;
				roomsUsage = levelEvent.roomsUsage;
			}
			conditionals = new List<int>(levelEvent.conditionals);
			globalConditionals = new List<string>(levelEvent.globalConditionals);
		}
		/// <summary>
		/// Copies all the properties of the other levelEvent
		/// </summary>
		/// <param name="levelEvent"></param>
		public virtual void CopyFromInternal(LevelEvent_Base levelEvent)
		{
			foreach (BasePropertyInfo propInfo in info.propertiesInfo)
			{
				PropertyInfo prop = propInfo.propertyInfo;

				// Read-only properties are skipped. Each value goes through its property info's
				// MakeCopy before it is assigned.
				if (prop.SetMethod == null)
					continue;

				object val = prop.GetValue(levelEvent);
				prop.SetValue(this, propInfo.MakeCopy(val));
			}
		}
		protected string EncodeRow()=>RDEditorUtils.EncodeInt(rowKey, row);
		protected string EncodeRoom()=>RDEditorUtils.EncodeIntArray(roomsKey, rooms);
		/// <summary>
		/// Cleans up the rooms array before saving
		/// </summary>
		public void SanitizeRoomsData()
		{
			// NotUsed empties the array. OneRoom keeps exactly the first room, or room 0 when the
			// array is empty. ManyRooms replaces an empty array, or one that contains 4, with room
			// 0. ManyRoomsAndOnTop leaves the array as it is.
			switch (roomsUsage)
			{
				case RoomsUsage.NotUsed:
					if (rooms.Length != 0)
						rooms = new int[0];
					break;
				case RoomsUsage.OneRoom:
					if (rooms.Length == 0)
						rooms = new int[1];
					else if (rooms.Length > 1)
						rooms = new int[]{rooms[0]};
					break;
				case RoomsUsage.ManyRooms:
					if (rooms.Length == 0)
						rooms = new int[1];
					else if (Array.IndexOf(rooms, 4) != -1)
						rooms = new int[1];
					break;
				case RoomsUsage.ManyRoomsAndOnTop:
					break;
			}
		}
		public LevelEvent_Base Clone()
		{
			// Creates the same runtime type through its parameterless constructor, which assigns a
			// new uid and runs Init. CopyFrom then copies the rest, and because it does not copy
			// uid, the clone keeps the new one.
			LevelEvent_Base newEvent = Activator.CreateInstance(GetType()) as LevelEvent_Base;
			newEvent.CopyFrom(this, true);
			return newEvent;
		}
		#region Encode/Decode Helper Functions
		// Dont generate new StringBuilder instances every time we encode anything. Its STUPID (it lags the frick out on complex levels)
		private static StringBuilder sb = new StringBuilder(1000);
		/// <summary>
		/// Fragments are appended in a fixed order, and absent or default values give empty strings
		/// that add nothing. With lastValue, a trailing ", " is replaced by a single space.
		/// </summary>
		protected string EncodeBaseProperties(bool lastValue = false)
		{
			sb.Clear();

			// The uid is written only while the editor is saving state.
			string _uid = editor != null && editor.savingState ? RDEditorUtils.EncodeInt(uidKey, uid) : "";
			// active is written only when it is false, since decoding defaults it to true.
			string _active = active ? "" : RDEditorUtils.EncodeBool(activeKey, false);
			string _rooms = roomsUsage == RoomsUsage.NotUsed ? "" : RDEditorUtils.EncodeIntArray(roomsKey, rooms);
			
			string _conditionals = String.Empty;
			// Rebuilds the string form that DecodeBaseProperties reads. Globals come first, then
			// local ids, with -n-1 turned back into "~n". Example: no globals, conditionals [-3,
			// 5] and duration 1.5 give "~2&5d1.5".
			if (conditionals.Count > 0 || globalConditionals.Count > 0) {
				string cond = "";
				foreach (string _con in globalConditionals.ToArray()) {
				    if (cond != "") cond += "&";
				    cond += _con;
				}
				foreach (int _con in conditionals.ToArray()) {
				    int __con = _con;
				    bool neg = false;
				    if (__con < 0) {
				        __con = -__con - 1;
				        neg = true;
				    }
				    if (cond != "") cond += "&";
				    if (neg) cond += "~";
				    cond += __con.ToString();
				}
				cond += "d" + conditionalDuration;
				
				_conditionals = RDEditorUtils.EncodeString(conditionalKey, cond);
			}
			string _bar = usesBar ? RDEditorUtils.EncodeInt(barKey, bar) : "";
			string _beat = usesBeat ? RDEditorUtils.EncodeFloat(beatKey, beat) : "";
			string _tag = string.IsNullOrEmpty(tag) ? "" : RDEditorUtils.EncodeString(tagKey, tag);
			string _tagRunNormally = tagRunNormally ? RDEditorUtils.EncodeBool(tagRunKey, true) : "";
			string _y = usesY ? RDEditorUtils.EncodeInt(yKey, y) : "";
			// The tab is written only when more than one tab lists this type. A Sprites tab then
			// also writes the target id.
			bool showTab = RDEditorConstants.levelEventTabs.Values.Count(events => events.Contains(type)) > 1;
			string _tab = showTab ? RDEditorUtils.EncodeString(tabKey, tab.ToString()) : "";
			string _type = usesType ? RDEditorUtils.EncodeString(typeKey, name) : "";
			string _targetId = showTab && tab == Tab.Sprites ? EncodeTargetId() : "";

			RDUtils.AppendMany(sb, _uid, _bar, _beat, _y, _type, _conditionals, _tag, _tagRunNormally, _active, _rooms, _tab, _targetId);
			if (lastValue && ((sb[^2] == ',' && sb[^1] == ' ') || sb[^1] == ','))
			{
				sb.Length -= 2;
				sb.Append(" ");
			}
			return sb.ToString();
		}
        public string EncodeTargetId()
			=> RDEditorUtils.EncodeString(targetKey, target);
		public void DecodeTargetId(Dictionary<string, object> dict)
		{
			// Sets row to the index of the first MakeSprite in the current level data whose
			// spriteId matches, and a Move event also keeps a reference to that sprite. With no
			// match, i ends equal to the count and row falls back to 0. Requires the target key to
			// be present in dict.
			target = RDEditorUtils.DecodeString(dict[targetKey]);	
			List<LevelEvent_MakeSprite> sprites = RDLevelData.current.sprites;
			int i = 0;
			foreach (LevelEvent_MakeSprite sprite in sprites)
			{
				if (sprite.spriteId == target)
				{
					row = i;
					if (this is LevelEvent_Move moveEvent)
						moveEvent.makeSprite = sprite;
					break;
				}
				i ++;
			}
			if (i == sprites.Count)
			{
				Debug.LogWarning($"didn't found matching id {target}, setting to 0");
				row = 0;
			}
		}
		/// <summary>
		/// Scans only the public instance properties declared on the runtime type itself. Palette
		/// ColorOrPalette values are added fully opaque. A string property whose name contains
		/// "Color" counts when it reads "pal" followed by an index from 0 to 20. When an array is
		/// passed, it must be long enough to flag each index found.
		/// </summary>
		public List<Color> GetPaletteColorsUsed(bool[] paletteIndicesUsed = null)
		{
			List<Color> colorsUsed = new List<Color>();
			bool trackUsedIndices = paletteIndicesUsed != null;
			foreach (PropertyInfo propertyInfo in GetType().GetProperties(
				BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly
				))
			{
				if (propertyInfo.PropertyType == typeof(ColorOrPalette) ||
					propertyInfo.PropertyType == typeof(ColorOrPalette?) || 
					propertyInfo.PropertyType == typeof(string))
				{
					var value = propertyInfo.GetValue(this);
					if (value is ColorOrPalette cop_nonnull && cop_nonnull.isPalette)
					{
						colorsUsed.Add(cop_nonnull.ToColor(true).WithAlpha(1));
						if (trackUsedIndices)
							paletteIndicesUsed[cop_nonnull.GetIndex()] = true;
					}
					else if (value is string stringValue && propertyInfo.Name.Contains("Color", StringComparison.OrdinalIgnoreCase))
					{
						if (stringValue.StartsWith("pal") && int.TryParse(stringValue.Replace("pal", ""), out int index) && index >= 0 && index < 21)
						{
							colorsUsed.Add(RDEditorUtils.HexOrPaletteIndexToColor(stringValue, false, true));
							if (trackUsedIndices)
								paletteIndicesUsed[index] = true;
						}
					}
				}
			}
			return colorsUsed;
		}
		#endregion
		#region RunOnBeat
		/// <summary>
		/// Static, so nested RunOnBeat calls on any event count toward the same depth.
		/// </summary>
		static int runOnBeatRecursionDepth = 0;
		const int RunOnBeatMaxDepth = 100;
		/// <summary>
		/// While this is set, each RunOnBeat call skips its work until the depth unwinds to 0.
		/// </summary>
		static bool exitingRecursion = false;
		/// <summary> Just Runs on the exact same beat! wow </summary>
		public void RunOnBeat(Action action, bool forcePrebar = false, List<LevelEvent_Base> eventsAffectedByConditional = null, float beatOverrideZI=-1f, bool forceNoIncrementTimesRun = false, bool forceCheckConditionsEarlier = false, bool forceMinusLatency = false)
		{
			if (!exitingRecursion)
			{
				// Nesting stops once the depth reaches one below RunOnBeatMaxDepth, so at 99.
				if (runOnBeatRecursionDepth+1 >= RunOnBeatMaxDepth) {
					Debug.LogError($"Maximum {nameof(RunOnBeat)}() recursion depth ({RunOnBeatMaxDepth}) reached! Stopping recursion...");
					exitingRecursion = true;
				}
				else
				{
					string debugData = null;
					
					runOnBeatRecursionDepth++;
					
					// The action is wrapped so that runs going through action also report the
					// event to the level via LevelEventWasRun.
					Action actionCache = action;
					action = () => {
						actionCache();
						level.LevelEventWasRun(this);
					};

					// A tagged event goes on only when it is run from a tag, flagged to run
					// normally, or scrubbed while the level allows tagged events during scrubbing.
					// Otherwise nothing is run or scheduled.
					if (level.runningFromTag || tag == null || tagRunNormally ||
						(conductor.isScrubbing && level.runTaggedEventsWhileScrubbing)){
						bool doNotCheckConditional = false;

						List<ConditionalID> allConditionals = GetAllConditionals();

							// rationale for why i chose to execute only at specific time
							// is the following:
							/*
								When you are using a tag that changes the speed, for example. 
								the executionTime might be an Earlier Update Method that does not use AudioTime, 
								but instead Update because its speed thats going to be used.
								so, when the audio is played, the audio plays normally, while the level event, 
								that should in theory play at the same time, doesn't play at all until the 
								tag makes it play when it executes it.

								so when running from tag, queue up events to execute at the right time instead
							*/
						if (tag != null && level.runningFromTag){
							// The delay is measured from the audio position relative to
							// startOfNextBarRefreshOnlyOnBar and queued with the conditionals.
							// Events that report a special tagged method queue TaggedActionVariant
							// instead of the action.
							if (conditionalDuration > 0) {
								// conditional event based in duration. useful for DPad - guy akimbo actions!
								double audioTime = conductor.audioPos - conductor.startOfNextBarRefreshOnlyOnBar;
								float time = UnityEngine.Time.time + conductor.DurationBeatsToTime((float)audioTime, conditionalDuration,false);
								
								TimedAction timedAction = new TimedAction(hasTaggedSpecialMethod ? TaggedActionVariant : action, allConditionals, time, this);
								game.timedActions.Add(timedAction);
							}
							else {
								// Conditionals are checked immediately here, and missing ones are
								// ignored. If any real conditional exists, the run is suppressed
								// while the conductor is scrubbing with bar refresh.
								bool hasConditionals=false;
								bool conditionsMet = true;
								foreach (ConditionalID cond in allConditionals) {
									var tup = FetchConditional(cond);
									Conditional conditional = tup.Item1;
									bool negated = tup.Item2;
									if (conditional == null) continue;
									hasConditionals = true;
									if (!conditional.Check(this, negated)) {
										conditionsMet = false;
										break;
									}
								}

								if (conditionsMet && !(hasConditionals && conductor.isScrubbingRefreshOnBar)) {
					  				if (!forceNoIncrementTimesRun) timesRun++;
									// TaggedActionVariant is called either way. The wrapped action
									// runs only when the subclass reports no special tagged
									// method.
									TaggedActionVariant();
									if (!hasTaggedSpecialMethod)
										action.Invoke();
								}
							}
						}
						else {
							
							// 0-index the beat
							float beatZeroIndexed = this.beat-1;
							// override (only used by one single pulse event thing)
							if (beatOverrideZI != -1f) beatZeroIndexed = beatOverrideZI;
							
							bool ranOnPrebar = false;
							// A prebar event runs now only if each attached conditional is
							// constant or missing. Otherwise it is deferred to the beat with
							// doNotCheckConditional set, which becomes the scheduling call's
							// prebar flag.
							if ((executionTime == LevelEventExecutionTime.OnPrebar) | forcePrebar) {
								if (allConditionals.Count(C => 
									FetchConditional(C).Item1 is Conditional cnd && !cnd.info.attribute.isConstant
								) == 0) {
				  					if (!forceNoIncrementTimesRun) timesRun++;
									action();
									ranOnPrebar = true;
								} else {
									doNotCheckConditional = true;
								}
							}
							
							if (!ranOnPrebar) {
								// causes the event, when passing, to check for conditions before actually being callable
								// this is used by the Pulse Classic Beat event, so that it checks for the
								// conditional when adding the pulse, not when the pulse already starts!
								// else, there will be a delay for the first one to appear
								bool UsePrebar() => doNotCheckConditional;
								// This also sets doNotCheckConditional, so UsePrebar, which is
								// evaluated at the Add call below, returns true.
								if (forceCheckConditionsEarlier) {
									doNotCheckConditional=true;
								}
								// When adding to scrExecuteOnCertainBeat, the action should already check if all conditionals are correct before adding it...
								scrExecuteOnCertainBeat.Add(() => {

									// Run action after duration!
									if (conditionalDuration>0) {
										// The deferred duration path measures from the
										// zero-indexed event beat and queues a TimedAction instead
										// of checking conditions now.
										float time = UnityEngine.Time.time + conductor.DurationBeatsToTime(
											beatZeroIndexed,conditionalDuration,false);
				
										
										// conditional event based in duration. useful for DPad - guy akimbo actions!
										TimedAction timedAction = new TimedAction(action, allConditionals, time, this);
										game.timedActions.Add(timedAction);
									}
									else if (!(RDLevelData.current != null) || CheckConditionals()) {
										//if we are prechecking conditionals
										if (forceCheckConditionsEarlier) {
											// With prechecked conditions, the action is scheduled
											// again at the same beat with the prebar flag off, and
											// timesRun is counted only when it actually fires.
											scrExecuteOnCertainBeat.Add(() => {
					  							if (!forceNoIncrementTimesRun) timesRun++;
												action();
											}, beatZeroIndexed, debugData, false, false, LevelEventType.None);
										}
										else {
											// perform action
						  					if (!forceNoIncrementTimesRun) timesRun++;
											action();
										}
									}
									else {
										// When the conditionals fail for a oneshot beat event, its
										// prebar audio sources are muted.
										if (((object)this) is LevelEvent_AddOneshotBeat eventA) {
											foreach (AudioSource src in eventA.prebarAudioSrcs) {
												src.mute=true;
											}
										}
									}
								}, beatZeroIndexed, debugData, UsePrebar() || forceMinusLatency, false, type);
							}
						}
					}
				}
			}
			
			// Every call decrements the depth, clamped at 0. Reaching 0 clears the exit flag so
			// later calls work again.
			runOnBeatRecursionDepth = Math.Max(runOnBeatRecursionDepth - 1, 0);
			if (runOnBeatRecursionDepth==0) exitingRecursion=false;
		}
		/// <summary>
		/// Returns false when the id is attached plainly, true when it is attached negated (stored
		/// as -id-1), and null when it is absent. The bool tells negation, not presence.
		/// </summary>
		public bool? HasConditional(int conditionalId) {
			if (conditionals.Contains(conditionalId)) return false;
			else if (conditionals.Contains(-conditionalId-1)) return true;
			return null;
		}
		/// <summary>
		/// Same contract as HasConditional, with negation marked by a "~" prefix.
		/// </summary>
		public bool? HasGlobalConditional(string conditionalGId) {
			if (globalConditionals.Contains(conditionalGId)) return false;
			else if (globalConditionals.Contains("~"+conditionalGId)) return true;
			return null;
		}
		public List<ConditionalID> GetAllConditionals() {
			// Globals keep their '~' prefix. Local ids pass as their stored number, which is
			// negative when negated, for ConditionalID to interpret.
			List<ConditionalID> _conditionals = (globalConditionals.ToList().Select(x => new ConditionalID(x)).ToList());
			foreach (int conditional in conditionals) _conditionals.Add(new ConditionalID(conditional.ToString()));
			return _conditionals;
		}
		public bool HasAnyConditionals() {
			return conditionals.Count > 0 || globalConditionals.Count > 0;
		}
		public bool HasPositiveConditionals() {
			// Positive means a local id of 0 or more, or a global name without "~".
			if (conditionals.Exists(i => i >= 0))
				return true;
			if (globalConditionals.Exists(i => !i.StartsWith("~")))
				return true;
			return false;
		}
		public bool HasNegativeConditionals() {
			if (conditionals.Exists(i => i < 0))
				return true;
			if (globalConditionals.Exists(i => i.StartsWith("~")))
				return true;
			return false;
		}

		/// <summary>
		/// Removes both forms of the conditional, then re-adds it when a state is given: false
		/// attaches it plainly and true attaches it negated. Example: id 3 with state true stores
		/// -4. A non-empty gid selects the global list and ignores conditionalId. Names missing
		/// from usedGlobalConditionals are ignored.
		/// </summary>
		public void SetConditional(int conditionalId, string gid = null, bool? state = null){
			if (!String.IsNullOrEmpty(gid)){
				if (!Conditionals.usedGlobalConditionals.Contains(gid)) return;
				globalConditionals.Remove(gid);
				globalConditionals.Remove("~"+gid);
				if (state != null) {
					globalConditionals.Add(state==false ? gid : "~"+gid);
				}
			}
			else {
				conditionals.Remove(conditionalId);
				conditionals.Remove(-conditionalId-1);
				if (state == false) {
			  		conditionals.Add(conditionalId);	
				} else if (state == true) {
			  		conditionals.Add(-conditionalId-1);
				}
			}
		} 

		private static (Conditional, bool) FetchConditional(ConditionalID cond) {
			// Looks up by numeric id in the current level data, or by gid among the global
			// conditionals. SingleOrDefault gives null when nothing matches and throws when
			// several share the id.
			if (!cond.global) return (RDLevelData.current.conditionals.SingleOrDefault(x => x.id == cond.numID), cond.negated);
			else {
				return (Conditionals.GetGlobalConditionals().SingleOrDefault(x => x.gid == cond.id), cond.negated);
			}
		}
		/// <summary>
		/// Every attached conditional must pass. Missing ones are skipped, and so are non-constant
		/// ones when checkConstantOnly is set. An event with no conditionals passes.
		/// </summary>
		public bool CheckConditionals(bool checkConstantOnly = false) {
			foreach (ConditionalID cond in GetAllConditionals()) {
				var tup = FetchConditional(cond);
				
				Conditional conditional = tup.Item1;
				bool negated = tup.Item2;
				if (conditional == null) continue;
				if (checkConstantOnly && !conditional.info.attribute.isConstant) continue;
		
		      	if (!conditional.Check(this, negated)) return false;
			}
			return true;
		}
		#endregion RunOnBeat
		#region Editor Code
		public void SaveData()
		{
			// Copies the inspector panel's values into this event inside a SaveStateScope. Base
			// events and types without a panel are skipped.
			if (inspectorPanel != null && !isBaseEvent)
			{
				using var _ = new SaveStateScope(true, false, false);
				inspectorPanel.Save(this, false);
			}
		}
		public override string ToString()
		{
			return $"{debugStatsCustom} {name} | {barAndBeat} | row: {row} | target: {target} | execution: {executionTime}\nfields:\n{PublicFieldsToString(this)}";
		}
		static string PublicFieldsToString(object o)
		{
			// Only public properties declared on the runtime type are listed. A getter that throws
			// contributes its exception text instead of stopping the dump.
			IEnumerable<string> enumerable = o.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
				.Select(field =>
				{
					object value;
					try
					{
						value = field.GetValue(o);
					}
					catch (Exception e)
					{
						return $"{field.Name}: {e}";
					}
					return $"<b>{field.Name}:</b> {value}";
				});

			return string.Join("\n", enumerable);
		}
		#endregion Editor Code
		/// <summary>
		/// Converts the LevelEvent's bar and beat into the absolute beat, independant of crotchets per bar.
		/// </summary>
		/// <param name="barAndBeat"></param>
		/// <returns></returns>
		public float BarAndBeatToAbsoluteBeat(BarAndBeat barAndBeat)
		{
			// Adds the crotchet count of each earlier bar, indexed by bar number, so entry 0 is
			// not read. Bars past the array's end reuse its last entry, and subtracting 1 makes
			// the result zero-based. Example: counts [0,4,3], bar 4, beat 2 gives 2+4+3+3-1 = 11.
			float beats = barAndBeat.beat;
			int[] crotchetsPerBar = level.crotchetsInEachBar;
			for (int i = 1; i < barAndBeat.bar; i++)
			{
				int crotchets = i >= crotchetsPerBar.Length ? crotchetsPerBar[^1] : crotchetsPerBar[i];
				beats += crotchets;
			}
			return beats - 1;
		}
		/// <summary>
		/// Converts the LevelEvent's bar and beat into the absolute time.
		/// </summary>
		/// <param name="barAndBeat"></param>
		/// <returns></returns>
		public float BarAndBeatToAbsoluteTime(BarAndBeat barAndBeat)
		{
			// With no BPM changes, 100 beats per minute is used, so each beat takes 0.6 s.
			// Otherwise each segment is timed at the BPM in effect, and the first change's BPM
			// also covers the time before it. Example: changes at beat 0 (120) and beat 8 (60)
			// with a target of beat 10 give 8*0.5 + 2*1 = 6 s.
			var beat = BarAndBeatToAbsoluteBeat(barAndBeat);
			var bpmChanges = level.bpmChanges;
			float totaltime = 0;
			if (bpmChanges.Count == 0)
			{
				totaltime = beat*60f/100f;
			}
			else
			{
				var lastBPM = bpmChanges[0].bpm;
				float lastBeat = 0;
				for (int i = 0; i < bpmChanges.Count; i++)
				{
					var bpmChange = bpmChanges[i];
					var bpmBeat = BarAndBeatToAbsoluteBeat(new BarAndBeat(bpmChange.bar, bpmChange.beat));
					if (beat < bpmBeat)
					{
						totaltime += (beat - lastBeat) * 60f / lastBPM;
						break;
					}
					totaltime += (bpmBeat - lastBeat) * 60f / lastBPM;
					if (i+1 == bpmChanges.Count)
					{
						totaltime += (beat - bpmBeat) * 60f / bpmChange.bpm;
						break;
					}
					lastBeat = bpmBeat;
					lastBPM = bpmChange.bpm;
				}
			}
			return totaltime;
		}
		/// <summary>
		/// Checks if this event is one of the window events
		/// </summary>
		public bool usesWindowDance => this is
			LevelEvent_NewWindowDance or
			LevelEvent_WindowResize or
			LevelEvent_SetWindowContent or
			LevelEvent_SetMainWindow or
			LevelEvent_RenameWindow or
			LevelEvent_HideWindow;
	}
}
