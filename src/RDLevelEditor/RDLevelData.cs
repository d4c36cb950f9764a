/*
 * Holds a level's settings, row and decoration definitions, timeline events, conditionals,
 * bookmarks and a 21-entry color palette, and converts them between a parsed dictionary tree and
 * indented text. The dictionary constructor reads settings, rows, decorations and events, then
 * conditionals, bookmarks and palette, reporting caught failures through the static decodingFailed
 * flag and errorName. It then appends compatibility mods chosen from the settings version and the
 * decoded events, and sorts events by sortOrder. Encode writes the same sections back through a
 * shared static StringBuilder and the static RDEditorUtils.IndentationLevel, so two encodes must
 * not run at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace RDLevelEditor
{

	public class RDLevelData
	{
		/// <summary>
		/// Assigned by the dictionary constructor before any section is read, and not cleared
		/// afterwards, even when decoding stops early.
		/// </summary>
		public static RDLevelData current;
		/// <summary>
		/// Result of the most recent dictionary decode: set true on a caught section failure, and
		/// false when decoding reaches the end or stops at a PlaySong in settings-only mode.
		/// </summary>
		public static bool decodingFailed;
		/// <summary>
		/// Raised by Encode only while the events array is being written, and lowered right after
		/// it.
		/// </summary>
		public static bool encodingLevelEvents;

		/// <summary>
		/// Also holds the row and sprite definitions added during decoding; Encode leaves those out
		/// of the events array because they have their own sections.
		/// </summary>
		public List<LevelEvent_Base> levelEvents;
		public List<LevelEvent_MakeRow> rows;
		public List<LevelEvent_MakeSprite> sprites;
		public List<Conditional> conditionals = new List<Conditional>();
		public List<BookmarkData> bookmarks = new List<BookmarkData>();
		/// <summary>
		/// Encode reads indices 0 through 20 with no length check, so any array assigned here must
		/// have at least 21 entries.
		/// </summary>
		public string[] colorPalette = new string[21];
		public RDLevelSettings settings;

		public int errorStatus;
		public LevelErrorName errorName;

		public bool usesWindowDance;
		public bool resizesWindow;
		/// <summary>
		/// Starts at 1 and only grows: each active window event raises it to one more than its
		/// window index, so active windows 0 and 3 give 4.
		/// </summary>
		public int windowCount = 1;


		/// <summary>
		/// Creates an empty level with version-67 settings and 21 null palette slots; the
		/// dictionary constructor chains here so every list exists before decoding starts.
		/// </summary>
		public RDLevelData()
		{
			settings = new RDLevelSettings(67);
			rows = new List<LevelEvent_MakeRow>();
			sprites = new List<LevelEvent_MakeSprite>();
			levelEvents = new List<LevelEvent_Base>();
			conditionals = new List<Conditional>();
			bookmarks = new List<BookmarkData>();
			colorPalette = new string[21];
		}

		/// <summary>
		/// Stores the given references as they are, so the caller's lists and array become this
		/// level's own.
		/// </summary>
		public RDLevelData(RDLevelSettings settings, List<LevelEvent_MakeRow> rows, List<LevelEvent_Base> levelEvents, List<Conditional> conditionals, List<LevelEvent_MakeSprite> sprites, List<BookmarkData> bookmarks, string[] colorPalette)
		{
			this.settings = settings;
			this.rows = rows;
			this.sprites = sprites;
			this.levelEvents = levelEvents;
			this.conditionals = conditionals;
			this.bookmarks = bookmarks;
			this.colorPalette = colorPalette;
		}

		/// <summary>
		/// onlyActiveEvents keeps inactive events out of levelEvents, although they are still
		/// decoded. onlySettings stops at the first kept PlaySong. forceLatestVersion overwrites
		/// the version with 67 before any version check, so no version-based compatibility mod is
		/// added.
		/// </summary>
		public RDLevelData(Dictionary<string, object> rootDict, bool onlyActiveEvents, bool onlySettings = false, bool forceLatestVersion = false)
            : this()
        {
            errorName = LevelErrorName.None;
            current = this;
			
			if (rootDict.ContainsKey("settings"))
			{
				try
				{
                    var levelSettings = rootDict["settings"] as Dictionary<string, object>;
                    settings.Decode(levelSettings);
                }
				catch
				{
					Debug.LogWarning("Error loading RDLevelSettings");
					decodingFailed = true;
                    errorName = LevelErrorName.LevelSettingsNull;
                    // Returning here leaves rows, events and every later section empty, so callers
                    // must check decodingFailed or errorName.
                    return;
				}
			}
			else
			{
                Debug.Log("THIS IS r1??? Calling setup.");
                // A level without settings counts as version 1, so both unconditional version mods
                // below are added.
                settings = new RDLevelSettings(1);
            }

            if (forceLatestVersion)
            {
                settings.version = 67;
            }

			// "rows" and "events" have no key check, so a tree missing either throws from the
			// constructor instead of setting errorName.
			foreach (Dictionary<string, object> rowD in rootDict["rows"] as List<object>)
			{
				var row = new LevelEvent_MakeRow();
				row.Decode(rowD);
				// Each row goes into both lists; the order of rows is what Encode later uses to
				// renumber row indices.
				levelEvents.Add(row);
                rows.Add(row);
            }

			if (rootDict.ContainsKey("decorations"))
			{
				foreach (Dictionary<string, object> decoD in rootDict["decorations"] as List<object>)
				{
					var sprite = new LevelEvent_MakeSprite();
					sprite.Decode(decoD);
					levelEvents.Add(sprite);
                    sprites.Add(sprite);
                }
			}


            // Reset once per load, before any event is decoded.
            InspectorPanel_SetVFXPreset.legacyPresetsInLevel.Clear();


            // flag records an active, non-blank-tagged event in a level below version 62; flag2
            // records an active SetVFXPreset with positive duration below version 67. Both only
            // ever turn true, and choose mods after the loop.
            bool flag = false;
            bool flag2 = false;

			foreach (Dictionary<string, object> item in rootDict["events"] as List<object>)
            {
            string temp = "";
            foreach (string key in item.Keys){
					temp += $"{key}: {item[key]} | ";
            }
				LevelEvent_Base levelEvent = null;
				string eventType = item["type"] as string;

                // A type of "PlaySong" resolves to RDLevelEditor.LevelEvent_PlaySong; Type.GetType
                // with an unqualified assembly only searches the calling assembly and the core
                // library. Unknown names are logged and skipped without marking the load as
                // failed.
                string classType = "RDLevelEditor.LevelEvent_" + eventType;
                Type eventToLoad = Type.GetType(classType);

                if (eventToLoad == null || !eventToLoad.IsSubclassOf(typeof(LevelEvent_Base)))
                {
                    Debug.LogWarning("Error instancing LevelEvent class: " + classType);
                    continue;
                }

                levelEvent = (LevelEvent_Base)Activator.CreateInstance(eventToLoad);
				levelEvent.Decode(item);
                
                
                // Event types outside this chain leave windowNumber at 0, which can never lower
                // windowCount below 1.
                if (levelEvent.usesWindowDance && levelEvent.active)
				{
                    int windowNumber = 0;
                    if (levelEvent is LevelEvent_NewWindowDance a)
                    {
                        windowNumber = a.window;
                    } else if (levelEvent is LevelEvent_WindowResize b)
                    {
                        windowNumber = b.window;
                    } else if (levelEvent is LevelEvent_SetWindowContent c)
                    {
                        windowNumber = c.window;
                    } else if (levelEvent is LevelEvent_RenameWindow d)
                    {
                        windowNumber = d.window;
                    } else if (levelEvent is LevelEvent_HideWindow e)
                    {
                        windowNumber = e.window;
                    }
                    windowCount = Math.Max(windowCount, windowNumber + 1);
                    
                    usesWindowDance = true;
				}
					
                
                // In settings-only mode the first kept PlaySong ends the load, so later events,
                // conditionals, bookmarks, palette, mod additions and sorting are all skipped.
                if (levelEvent.active || !onlyActiveEvents)
                {
                    levelEvents.Add(levelEvent);

                    if (levelEvent is LevelEvent_PlaySong && onlySettings)
                    {
                        decodingFailed = false;
                        return;
                    }
                }
					
				
                if (levelEvent.active)
                {
                    if (settings.version < 62 && !flag)
                    {
                        if (!string.IsNullOrWhiteSpace(levelEvent?.tag))
                        {
                            flag = true;
                        }
                    }
                    if (settings.version < 67 && !flag2 && levelEvent is LevelEvent_SetVFXPreset levelEvent_SetVFXPreset)
                    {
                        if (levelEvent_SetVFXPreset.duration > 0.0f)
                        {
                            flag2 = true;
                        }
                    }
                }
			}
				

			// The first conditional that throws aborts the whole load with LevelDataNull, so
			// bookmarks and palette are never read.
			if (rootDict.TryGetValue("conditionals", out object value))
			{
				var conditionalsInfoValue = GC.conditionalsInfo;
				foreach (Dictionary<string, object> item in value as List<object>)
				{
					try
					{
						conditionals.Add(Conditional.Decode(item));
					}
					catch (Exception e)
					{
						Debug.LogWarning("Error adding conditional, see following exception:");
						Debug.LogException(e);
						decodingFailed = true;
						errorName = LevelErrorName.LevelDataNull;
						return;
					}
				}
			}
			
			
			if (rootDict.ContainsKey("bookmarks"))
			{
				foreach (Dictionary<string, object> item in rootDict["bookmarks"] as List<object>)
				{
					try
					{
                        // bar and color are unboxed with a direct int cast, so a boxed long or
                        // double throws and aborts the load; beat goes through Convert.ToSingle
                        // and accepts any numeric type.
                        BarAndBeat b = new BarAndBeat((int)item["bar"] , Convert.ToSingle(item["beat"]));
                        BookmarkData bmd = new BookmarkData(b, (int)item["color"]);
						bookmarks.Add(bmd);
					}
					catch (Exception e)
					{
						Debug.LogError("Error adding bookmarks " + e);
						decodingFailed = true;
						// Bookmark and palette failures both report LevelEventsNull.
						errorName = LevelErrorName.LevelEventsNull;
						return;
					}
				}
			}
			
			if (rootDict.ContainsKey("colorPalette"))
			{
				var colorPaletteObj = rootDict["colorPalette"] as List<object>;
				// Only the first 21 entries are used: with 25 entries the loop breaks once i
				// reaches 21, and with fewer the remaining slots stay null.
				int i = 0;
				foreach (string item in colorPaletteObj)
				{
					try
					{
                        colorPalette[i] = RDEditorUtils.DecodeColor(item, true);
                        i++;
                        if (i>=21)
                        {
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("Error adding color palette colors " + e);
                        decodingFailed = true;
                        errorName = LevelErrorName.LevelEventsNull;
                        return;
                    }
				}
			} else
            {
				// The default array is assigned by reference, so changing this level's palette
				// slots changes RDEditorConstants.defaultColorPalette too.
				colorPalette = RDEditorConstants.defaultColorPalette;
            }


			var mods = settings.mods;
            // When mods is null a fresh list is used; mods are appended without a check for ones
            // already present.
            var modList = mods != null ? mods.ToList() : new List<string>() { };
            
			
			// A version-45 level with no tagged events and no VFX durations ends up with
			// booleansDefaultToTrue and classicHitParticles.
			if (settings.version < 47)
			{
				modList.Add("booleansDefaultToTrue");
			}
			
			
            if (settings.version < 49)
            {
                modList.Add("classicHitParticles");
            }
            
			if (flag2)
			{
				modList.Add("oldVFXEasing");
			}
			
			
			// flag can only be set below version 62, so runTaggedEventsWhileScrubbing follows it
			// every time; version 50 gets both mods, and version 55 gets only the second.
			if (flag)
            {
                if (settings.version < 53)
                {
                    modList.Add("legacyTaggedEvents");
                }
                if (settings.version < 62)
                {
                    modList.Add("runTaggedEventsWhileScrubbing");
                }
            }
            
            
			settings.mods = modList.ToArray();
            // LINQ OrderBy is stable, so events sharing a sortOrder keep decode order: rows, then
            // decorations, then the rest.
            levelEvents = levelEvents.OrderBy(o => o.sortOrder).ToList();
            decodingFailed = false;
        }

		/// <summary>
		/// Removes AdvanceText events whose id matches no FloatingText, then gives repeated
		/// FloatingText ids new values.
		/// </summary>
		private void FixFloatingAndAdvanceLevelEvents()
		{
            List<int> foundFloatingTexts = new List<int>();
            List<int> foundAdvanceTexts = new List<int>();
            List<LevelEvent_FloatingText> loadedFETs = new List<LevelEvent_FloatingText>();
            List<LevelEvent_AdvanceText> loadedAETs = new List<LevelEvent_AdvanceText>();
            foreach (var LE in levelEvents) {
                if (LE is LevelEvent_FloatingText FE) {
                    loadedFETs.Add(FE);
                    foundFloatingTexts.Add(FE.id);
                }
                if (LE is LevelEvent_AdvanceText AE) {
                    loadedAETs.Add(AE);
                    foundAdvanceTexts.Add(AE.id);
                }
            }
            List<int> uniqueFoundFETs = foundFloatingTexts.Distinct().ToList();
            List<int> uniqueFoundAETs = foundAdvanceTexts.Distinct().ToList();

            List<int> advanceTextIDsToKeep = new List<int>();//loaded advance texts that have a floating text
            foreach (var thisID in uniqueFoundAETs) {
                if (uniqueFoundFETs.Contains(thisID)) {
                    advanceTextIDsToKeep.Add(thisID);
                }
            }
            
            List<int> advanceTextIDsToDelete = new List<int>();//loaded advance texts that DIDN'T have a floating text
            foreach (var thisID in uniqueFoundAETs) {
                if (!advanceTextIDsToKeep.Contains(thisID)) {
                    advanceTextIDsToDelete.Add(thisID);
                }
            }
            
            foreach (var thisAE in loadedAETs) {
                if (advanceTextIDsToDelete.Contains(thisAE.id)) {
                    RDBaseDllDummy.printes("advanceTextToDelete: "+thisAE.id.ToString());
                    levelEvents.Remove(thisAE);
                }
            }


            // The first holder of an id keeps it, and each later duplicate takes the smallest
            // non-negative id not yet known; ids 0, 0, 2 become 0, 1, 2.
            if (uniqueFoundFETs.Count != foundFloatingTexts.Count) {
                RDBaseDllDummy.printes("All FloatingTexts id's are not unique");
                List<int> usedFloatingTextIDs = new List<int>();
                foreach (var thisFE in loadedFETs) {
                    RDBaseDllDummy.printes("fe.id = "+thisFE.id.ToString());
                    if (usedFloatingTextIDs.Contains(thisFE.id)) {
                        int newID = -1;
                        do {
                            newID++;
                        } while (uniqueFoundFETs.Contains(newID));
                        RDBaseDllDummy.printes("reassigning to: "+newID.ToString());
                        thisFE.id = newID;
                        uniqueFoundFETs.Add(newID);
                    }
                    usedFloatingTextIDs.Add(thisFE.id);
                };
            }
        }

		/// <summary>
		/// Writes the sections in a fixed order (settings, rows, decorations, events, conditionals,
		/// bookmarks, colorPalette) using the same keys the dictionary constructor reads.
		/// </summary>
		public string Encode()
		{
            DateTime startTime = DateTime.UtcNow;
            string newLine = Environment.NewLine;
			RDEditorUtils.IndentationLevel = 0;
			RDLevelData.encodingLevelEvents = false;
            // The builder is static and reused, so the returned string must be taken before
            // another Encode call starts.
            RDLevelData.encode.Length = 0;
            RDLevelData.encode.Append(RDEditorUtils.OpenDictionary());
			RDEditorUtils.IndentationLevel = 1;
			RDLevelData.encode.Append(RDEditorUtils.OpenDictionary("settings", false));
			RDLevelData.encode.Append(this.settings.Encode(false));
			RDLevelData.encode.Append(RDEditorUtils.CloseDictionary(false));

			RDLevelData.encode.Append(RDEditorUtils.OpenArray("rows", false));
			int rowCount = 0;
			foreach (var row in rows)
            {
				RDEditorUtils.IndentationLevel = 2;
				// Row indices are rewritten to list position on every encode, so reordering rows
				// renumbers them; sprites get the same treatment below.
				row.row = rowCount;
				RDLevelData.encode.Append(RDEditorUtils.Indentation + "{ " + row.Encode() + " }," + Environment.NewLine);
				rowCount++;
			}
            // Each entry ends with "}," plus a newline; removing newLine.Length + 1 characters and
            // appending a newline turns a final "{ a },\n" into "{ a }\n". Nothing is trimmed when
            // the array is empty, so the opener is left intact.
            if (rowCount > 0)
            {
                RDLevelData.encode.Length -= (newLine.Length + 1);
                RDLevelData.encode.Append(newLine);
            }
			RDEditorUtils.IndentationLevel = 1;
			RDLevelData.encode.Append(RDEditorUtils.CloseArray(false));
			
			
			RDLevelData.encode.Append(RDEditorUtils.OpenArray("decorations", false));
			int spriteCount = 0;
			foreach (var sprite in sprites)
			{
				RDEditorUtils.IndentationLevel = 2;
                sprite.row = spriteCount;
                RDLevelData.encode.Append(RDEditorUtils.Indentation + "{ " + sprite.Encode() + " }," + Environment.NewLine);
                spriteCount++;

            }
            if (spriteCount > 0)
			{
                RDLevelData.encode.Length -= (newLine.Length + 1);
                RDLevelData.encode.Append(newLine);
            }
			RDEditorUtils.IndentationLevel = 1;
			RDLevelData.encode.Append(RDEditorUtils.CloseArray(false));
			RDLevelData.encodingLevelEvents = true;

			RDLevelData.encode.Append(RDEditorUtils.OpenArray("events", false));
			int levelEventCount = 0;
            string temp;
			foreach (var levelEvent in levelEvents)
			{
				// Rows and decorations already appear in their own sections, and isBaseEvent
				// events are never written.
				if (levelEvent.isBaseEvent || levelEvent is LevelEvent_MakeRow || levelEvent is LevelEvent_MakeSprite)
				{
					continue;
				}
                // An event that encodes to empty text is skipped and not counted, so the comma
                // trim still applies to the last entry actually written.
                RDEditorUtils.IndentationLevel = 0;
                temp = levelEvent.Encode();
                if (levelEvent == null || string.IsNullOrEmpty(temp))
                {
                    Debug.Log("Error encoding event.");
                    continue;
                }
				RDEditorUtils.IndentationLevel = 2;
                RDUtils.AppendMany(encode, new string[] { RDEditorUtils.Indentation, "{ " });
                RDLevelData.encode.Append(temp);
                RDUtils.AppendMany(encode, new string[] { " }," , newLine });
                levelEventCount++;
            }
			if (levelEventCount > 0)
			{
                RDLevelData.encode.Length -= (newLine.Length + 1);
                RDLevelData.encode.Append(newLine);
            }
			RDEditorUtils.IndentationLevel = 1;
			RDLevelData.encode.Append(RDEditorUtils.CloseArray(false));
			RDLevelData.encodingLevelEvents = false;
			
			
			RDLevelData.encode.Append(RDEditorUtils.OpenArray("conditionals", false));
			// Unlike events, a conditional or bookmark with empty encoded text is still written,
			// as "{ },".
			bool count = false;
			foreach (Conditional conditional in conditionals)
			{
				RDEditorUtils.IndentationLevel = 2;
				encode.Append(RDEditorUtils.Indentation);
				encode.Append("{ ");
				RDEditorUtils.IndentationLevel = 0;
				temp = conditional.Encode();
				if (!string.IsNullOrEmpty(temp))
				{
					RDLevelData.encode.Append(temp);
				}
				RDEditorUtils.IndentationLevel = 2;
                RDUtils.AppendMany(encode, new string[] { "}," , newLine });
                count = true;

            }
			if (count)
			{
                RDLevelData.encode.Length -= (newLine.Length + 1);
                RDLevelData.encode.Append(newLine);
			}
			RDEditorUtils.IndentationLevel = 1;
			RDLevelData.encode.Append(RDEditorUtils.CloseArray(false));
			
			
			RDLevelData.encode.Append(RDEditorUtils.OpenArray("bookmarks", false));
			bool count2 = false;
            string temp2;
			foreach (BookmarkData bookmark in bookmarks)
			{
				RDEditorUtils.IndentationLevel = 2;
				encode.Append(RDEditorUtils.Indentation);
				encode.Append("{ ");
				RDEditorUtils.IndentationLevel = 0;
                temp2 = 
                RDEditorUtils.EncodeInt("bar", bookmark.barAndBeat.bar, false) +
                RDEditorUtils.EncodeFloat("beat", bookmark.barAndBeat.beat, false) +
                RDEditorUtils.EncodeInt("color", bookmark.colorIndex, false);
                if (!string.IsNullOrEmpty(temp2))
                {
                    RDLevelData.encode.Append(temp2);
                }
                RDEditorUtils.IndentationLevel = 2;
                RDUtils.AppendMany(encode, new string[] { "}," , newLine });
                count2 = true;

            }
			if (count2)
			{
                RDLevelData.encode.Length -= (newLine.Length + 1);
                RDLevelData.encode.Append(newLine);
			}
			RDEditorUtils.IndentationLevel = 1;
			RDLevelData.encode.Append(RDEditorUtils.CloseArray(false));

            string newLine3 = Environment.NewLine;
            RDLevelData.encode.Append(RDEditorUtils.OpenArray("colorPalette", false));
			RDEditorUtils.IndentationLevel = 2;
			// Writes all 21 slots with a comma after each one except index 20; a null slot is
			// written as an empty string.
			for (int i=0;i<21;i++)
			{
                string community = i != 20 ? "," : "";
				RDLevelData.encode.Append(RDEditorUtils.Indentation + "\"" + colorPalette[i] + "\"" + community + newLine3);
			}
			RDEditorUtils.IndentationLevel = 1;
			RDLevelData.encode.Append(RDEditorUtils.CloseArray(true));
			RDEditorUtils.IndentationLevel = 0;
			RDLevelData.encode.Append(RDEditorUtils.CloseDictionary(true));

            DateTime endTime = DateTime.UtcNow;
            var diff = endTime - startTime;
            

            
            return RDLevelData.encode.ToString();
		}
		
		/// <summary>
		/// Returns the offset of the first PlaySong in list order, which after decoding is
		/// sortOrder order, or 0 when there is none.
		/// </summary>
		public float GetFirstSongOffset()
		{
			float result = 0f;
			foreach (var levelEvent in levelEvents)
			{
				if (levelEvent is LevelEvent_PlaySong a)
				{
					return a.song.offset;
				}
			}
			return result;
		}
		public string GetFirstSongFileName()
		{
			foreach (var levelEvent in levelEvents)
			{
				if (levelEvent is LevelEvent_PlaySong a)
				{
					return a.song.filename;
				}
			}
			return null;
		}
		/// <summary>
		/// Picks the tempo in this order: the PlaySong whose filename matches, then the first
		/// PlaySong, then the first SetBeatsPerMinute, then 100. Asking for "b" when only song "a"
		/// at 120 exists gives 120; -1 is returned only when levelEvents is null.
		/// </summary>
		public float GetSongBPM(string songName)
		{
            if (levelEvents == null)
            {
                return -1f;
            }
            foreach (var levelEvent in levelEvents)
			{
				if (levelEvent is LevelEvent_PlaySong b && b.song.filename == songName)
				{
					return b.beatsPerMinute;
				}
			}
			foreach (var levelEvent in levelEvents)
			{
				if (levelEvent is LevelEvent_PlaySong a)
				{
					return a.beatsPerMinute;
				}
			}
			foreach (var levelEvent in levelEvents)
			{
				if (levelEvent is LevelEvent_SetBeatsPerMinute a)
				{
					return a.beatsPerMinute;
				}
			}
			return 100f;
		}

		/// <summary>
		/// Shared by every instance: Encode clears this buffer and refills it on each call.
		/// </summary>
		public static StringBuilder encode = new StringBuilder(100000);
		public static StringBuilder eventEncode = new StringBuilder(1000);
    }
}
