/*
 * Shows which rooms an event targets. It resets every room icon to grey, gives each targeted room
 * palette color 3, and turns on the top icon when any index falls outside the icon array.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor;

public class EventRoomsTooltip : RDEditorBase
{
    public Image[] roomIcons;
    public Image topIcon;

    private void Awake()
    {
        topIcon.color = RDConstants.data.colorPalette[3];
    }

    public void SetRooms(int[] rooms)
    {
        // A null room list disables the component and leaves the icons as they were.
        if (rooms == null)
        {
            enabled = false;
            return;
        }

        enabled = true;
        foreach (Image icon in roomIcons)
        {
            icon.color = RXUtils.HexToColor("5B5B5BFF");
        }

        bool topRoom = false;
        foreach (int room in rooms)
        {
            if (room < 0 || room >= roomIcons.Length)
            {
                topRoom = true;
                continue;
            }
            roomIcons[room].color = RDConstants.data.colorPalette[3];
        }

        topIcon.gameObject.SetActive(topRoom);
    }
}
