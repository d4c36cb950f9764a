/*
 * A timeline bookmark marker with a companion line that Awake creates in the timeline's scrollbar
 * lines container. Its colour comes from the same index in baseColors and highlightedColors,
 * depending on whether it is highlighted, and UpdateImageColor applies that colour to both the
 * marker and the line.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class tlBookmark : RDEditorBase
    {
        /// <summary>
        /// Key names for the bookmark's bar, beat and colour values.
        /// </summary>
        public const string barKey = "bar";
        public const string beatKey = "beat";
        public const string colorKey = "color";

        public Image image;
        public RectTransform rt;
        public Color[] baseColors;
        public Color[] highlightedColors;

        [NonSerialized] public Image lineImage;
        [NonSerialized] public RectTransform lineRect;

        Color currentColor;
        Color currentHighlightedColor;

        [NonSerialized] public int currentColorIndex;

        bool highlighted;
        public bool isSelected => highlighted;

        void Awake()
        {
            // The line is created under a separate container, not under this object, so destroying
            // the bookmark does not remove it; DestroyLine has to be called first.
            GameObject go = Instantiate(timeline.bookmarkLinePrefab, timeline.scrollbarLinesContainer);
            lineImage = go.GetComponent<Image>();
            lineRect = go.GetComponent<RectTransform>();

            // Both colour arrays must have at least one entry, and highlightedColors must be at
            // least as long as baseColors.
            currentColor = baseColors[0];
            currentHighlightedColor = highlightedColors[0];
            UpdateImageColor();
        }

        public void NextColor()
        {
            SetColor(currentColorIndex + 1);
        }
        public void PreviousColor()
        {
            SetColor(currentColorIndex - 1);
        }
        public void SetColor(int index)
        {
            int newIndex = index;
            // The index wraps at both ends. With four colours, 4 becomes 0 and -1 becomes 3. Any
            // index at or past the length also becomes 0.
            if (newIndex >= baseColors.Length)
            {
                newIndex = 0;
            }
            else if (newIndex < 0)
            {
                newIndex = baseColors.Length - 1;
            }

            currentColor = baseColors[newIndex];
            currentHighlightedColor = highlightedColors[newIndex];
            currentColorIndex = newIndex;
            UpdateImageColor();
        }

        public void SetHighlighted(bool on)
        {
            highlighted = on;
            UpdateImageColor();
        }

        void UpdateImageColor()
        {
            Color colorToSet = highlighted ? currentHighlightedColor : currentColor;
            image.color = colorToSet;
            lineImage.color = colorToSet;
        }
        public void DestroyLine()
        {
            if (lineRect != null)
            {
                Destroy(lineRect.gameObject);
            }
        }
    }
}
