/*
 * Draws a tutorial overlay whose four side images, and optionally four rounded corner images,
 * frame a clear hole. A left press and release that both land where no side or corner is hit hide
 * the mask and advance the tutorial. set sizes the sides and places the corners from distances to
 * the screen edges.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class TutorialMask : MonoBehaviour
    {
        public RDInk inkEditor;

        private bool rounded = true;

        public Image[] sides;
        public Image left;
        public Image top;
        public Image right;
        public Image bottom;

        public Image[] corners;
        public Image topLeft;
        public Image topRight;
        public Image bottomLeft;
        public Image bottomRight;

        private bool clicked;
        /// <summary>
        /// Canvas size that corner positions are computed against.
        /// </summary>
        const int width = 704;
        const int height = 396;

        // Update is called once per frame
        void Update()
        {
            // The press must start inside the hole; clicked carries that across frames until the
            // mouse is released.
            if (!clicked && Input.GetMouseButtonDown(0) && MaskCast())
            {
                clicked = true;
            }

            if (clicked && Input.GetMouseButtonUp(0))
            {
                clicked = false;
                // The release is checked again, so dragging out onto the frame before letting go
                // does not advance the tutorial.
                if (MaskCast())
                {
                    gameObject.SetActive(false);
                    scnEditor.instance.TutorialAdvance();
                }
            }
        }

        bool MaskCast()
        {
            PointerEventData pointerData = new PointerEventData(EventSystem.current);
            pointerData.position = Input.mousePosition;
            List<RaycastResult> results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointerData, results);

            // A UI raycast that hits nothing counts as inside the hole and returns true.
            if (results.Count > 0)
            {
                foreach (RaycastResult result in results)
                {
                    foreach (Image side in sides)
                    {
                        if (result.gameObject == side.gameObject)
                        {
                            return false;
                        }
                    }
                }

                // Corners only block clicks when the mask is rounded; otherwise they are inactive
                // anyway.
                if (rounded)
                {
                    foreach (RaycastResult result in results)
                    {
                        foreach (Image corner in corners)
                        {
                            if (result.gameObject == corner.gameObject)
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }

        public void set(int xTL, int yTL, int xBR, int yBR, bool round = true) // pixel distance from border of screen. Top left, bottom right
        {
            gameObject.SetActive(true);
            rounded = round;

            // Each side is sized only along its own axis; the other dimension comes from its
            // anchors.
            left.rectTransform.sizeDelta = new Vector2Int(xTL, 0);
            top.rectTransform.sizeDelta = new Vector2Int(0, yTL);
            right.rectTransform.sizeDelta = new Vector2Int(xBR, 0);
            bottom.rectTransform.sizeDelta = new Vector2Int(0, yBR);

            if (round)
            {
                topLeft.rectTransform.anchoredPosition = new Vector2Int(xTL, -yTL);
                topRight.rectTransform.anchoredPosition = new Vector2Int(width - xBR, -yTL);
                // Corner positions are measured from the top-left, with y going negative downward.
                // For set(100, 50, 200, 60), topRight is at (504, -50) and bottomLeft is at (100,
                // -336).
                bottomLeft.rectTransform.anchoredPosition = new Vector2Int(xTL, yBR - height);
                bottomRight.rectTransform.anchoredPosition = new Vector2Int(width - xBR, yBR - height);
                foreach (Image i in corners)
                {
                    i.gameObject.SetActive(true);
                }
            }
            else
            {
                foreach (Image i in corners)
                {
                    i.gameObject.SetActive(false);
                }
            }
        }
    }
}
