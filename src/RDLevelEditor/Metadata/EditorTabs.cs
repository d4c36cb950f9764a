#pragma warning disable CA2255 // the game assembly fills these tables as it loads
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using static RDLevelEditor.LevelEventType;

namespace RDLevelEditor
{
	// Which events each editor tab holds (RDEditorConstants.levelEventTabs, in list order) and their keys in the event list:
	// 1..9, 0, then the same with Shift. Song shows the Song, Sounds and count-in events; Actions the other categories.
	static class EditorTabs
	{
		[ModuleInitializer]
		internal static void Fill()
		{
			var cat = RDEditorConstants.eventCategories;
			var tabs = new Dictionary<Tab, IEnumerable<LevelEventType>>
			{
				[Tab.Song] = cat[EventCategory.Song].Concat(cat[EventCategory.Sounds]).Concat(new[] { SayReadyGetSetGo, LevelEventType.SetCountingSound }),
				[Tab.Rows] = new[] { AddClassicBeat, AddOneshotBeat, SetRowXs, AddFreeTimeBeat, PulseFreeTimeBeat, SetOneshotWave },
				[Tab.Actions] = new[] { EventCategory.Gameplay, EventCategory.RowFX, EventCategory.CamFX, EventCategory.VisualFX, EventCategory.Environment, EventCategory.Text, EventCategory.Utility }
					.SelectMany(c => cat[c]).Append(AdvanceText),
				[Tab.Rooms] = new[] { FadeRoom, ShowRooms, MoveRoom, ReorderRooms, SetRoomContentMode, MaskRoom, SetRoomPerspective },
				[Tab.Sprites] = new[] { Move, Tint, Tile, Blend, PlayAnimation, SetVisible, ReorderSprite },
				[Tab.Windows] = new[] { NewWindowDance, WindowResize, SetWindowContent, RenameWindow, HideWindow, ReorderWindows, SetMainWindow, DesktopColor },
			};
			foreach (var pair in tabs)
			{
				List<LevelEventType> events = pair.Value.Distinct().ToList();
				RDEditorConstants.levelEventTabs[pair.Key] = events;
				RDEditorConstants.eventKeyCodes[pair.Key] = events.Select((_, i) => new RDEditorKeycode { key = KeyCode.Alpha0 + (i + 1) % 10, shift = i >= 10 }).ToList();
				RDEditorConstants.hiddenEvents[pair.Key] = new List<LevelEventType>();
				RDEditorConstants.advancedEvents[pair.Key] = new List<LevelEventType>();
			}
			// Advance Text events are made from a Floating Text's inspector, not from the list.
			RDEditorConstants.hiddenEvents[Tab.Actions].Add(AdvanceText);
		}
	}
}
