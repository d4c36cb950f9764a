/*
 * Lays out a window event's block on the timeline, placing it from its bar, beat and row.
 * ReorderWindows and DesktopColor events stretch to four rows at the top and show their own icons.
 * Other window events become a narrow single cell with one icon. The duration bar is refreshed
 * last, after the size is set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class LevelEventControl_Window : LevelEventControl_Base
    {
        [Header("Window Control")]
        public RoomTransitionIcon[] roomIcons;
        public Image[] orderIcons;
        public Sprite[] orderSprites;
        public Image icon;

        public override void UpdateUIInternal()
        {
            base.UpdateUIInternal();

            rt.anchoredPosition = new Vector2(
                x: timeline.GetPosXFromBarAndBeat(new BarAndBeat(bar, beat)),
                y: timeline.GetPosYFromRowIndex(levelEvent.y)
                );

            if (levelEvent is LevelEvent_ReorderWindows)
            {
                // Makes the block four cells tall and moves it to y = 0 so it spans every window
                // row.
                rt.sizeDelta = new Vector2(cellWidth, cellHeight * 4);
                rt.anchoredPosition = rt.anchoredPosition.WithY(0f);
                foreach (RoomTransitionIcon i in roomIcons)
                {
                    i.gameObject.SetActive(false);
                }
                int j = 0;
                foreach (Image image in orderIcons)
                {
                    // For slot j, finds where window j sits in the new order; with order {2, 0, 1,
                    // 3}, slot 0 gets sprite 1 and slot 2 gets sprite 0, so order must contain
                    // every slot index.
                    int t = Array.IndexOf((levelEvent as LevelEvent_ReorderWindows).order, j);

                    image.GetComponent<Image>().sprite = orderSprites[t];
                    image.gameObject.SetActive(true);
                    j++;
                }
            }
            else if (levelEvent is LevelEvent_DesktopColor)
            {
                rt.sizeDelta = new Vector2(cellWidth, cellHeight * 4);
                rt.anchoredPosition = rt.anchoredPosition.WithY(0f);
                LevelEvent_DesktopColor self = levelEvent as LevelEvent_DesktopColor;


                // Only the second order icon is used, showing the end colour, with white when no
                // end colour is set.
                Image endImage = orderIcons[1].GetComponent<Image>();
                endImage.gameObject.SetActive(true);
                endImage.sprite = iconSprite;
                endImage.color = (self.endColor ?? Color.white).ToColor();

            }
            else
            {
                // Caps the width at 14 units; a wider block makes its text box hard to click.
                rt.sizeDelta = new Vector2(Mathf.Min(14, cellWidth), cellHeight);   // kludge so it doesn't obscure other items that much, note width larger than 14 makes it hard to click the text box

                foreach (Image i in orderIcons)
                {
                    i.gameObject.SetActive(false);
                }
                foreach (RoomTransitionIcon i in roomIcons)
                {
                    i.gameObject.SetActive(false);
                }

                icon.enabled = true;
                icon.sprite = iconSprite;
            }


            UpdateDurationBar(selected);
        }
    }
}
