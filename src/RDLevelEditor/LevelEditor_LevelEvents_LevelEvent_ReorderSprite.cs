/*
 * Moves a level sprite to another room and changes its sorting layer and depth at the event's
 * beat. Each nullable setting is applied only when it is set. The layer is set before the depth,
 * because the sign of the depth depends on the layer that ends up in use. The event does nothing
 * if the target sprite is not in the level.
 */
using HeavyDutyInspector;
using System.Collections.Generic;

namespace RDLevelEditor
{
    [LevelEventInfo(LevelEventExecutionTime.OnBar, rooms = RoomsUsage.NotUsed, objectsUsage = true, showGeneralTab = false)]
    public class LevelEvent_ReorderSprite : LevelEvent_Base
    {
        [JsonProperty("", "", "editor.ReorderRow.newRoom")]
        [EnumInfo(true)]
        public RoomSelectType? newRoom { get; set; } = RoomSelectType.Room1;
        [JsonProperty("", "")]
        public int? depth { get; set; } = 0;
        [JsonProperty("", "")]
        [Dropdown(new string[] { "Default", "Background", "Foreground" }, false)]
        [Off]
        public RDSortingLayer? sortingLayerName { get; set; } = RDSortingLayer.Default;
        public override void Run()
        {
            // content to execute on beat
            RunOnBeat(() => {
                // The target sprite may be missing at play time, in which case nothing happens.
                if (!level.sprites.ContainsKey(target)) {
                    return;
                }
                var sprite = level.sprites[target];

                // The pattern match applies the room only when newRoom has a value.
                if (newRoom is { } someRoom)
                {
                    var room = (int)someRoom;
                    // Reparents the sprite under the new room's sprite container and keeps its
                    // local transform values.
                    sprite.transform.SetParent(game.rooms[room].spriteContainer, false);
                }
                if (sortingLayerName is { } sLayer)
                {
                    // Maps the enum to the name of a renderer sorting layer. Any value other than
                    // Background or Foreground becomes "Default".
                    var layerName = sLayer == RDSortingLayer.Background ? "Background" : sLayer == RDSortingLayer.Foreground ? "Foreground" : "Default";
                    sprite.renderer.sortingLayerName = layerName;
                }
                if (depth is { } someDepth)
                {
                    // This reads the layer after any change above. On "Default", depth 3 becomes
                    // sorting order -3. On Foreground, it stays 3.
                    int newDepth = sprite.renderer.sortingLayerName == "Default" ? -someDepth : someDepth;
                    sprite.renderer.sortingOrder = newDepth;
                }
            });
        }

        public override string GetTooltipText()
        {
            // Lists the room and the depth, one per line, for the fields that are set. With
            // neither set, the tooltip is empty.
            List<string> stuff = new();
            if (newRoom != null)
            {
                stuff.Add(RDString.GetEnumValue((RoomSelectType)newRoom));
            }
            if (depth != null)
            {
                stuff.Add($"{RDString.Get("editor.depth")}: {depth}");
            }
            return string.Join('\n', stuff);
        }
    }
    public class InspectorPanel_ReorderWindows : InspectorPanel
    {
    }
}
