/*
 * One entry in an event-type picker. It keeps a selected flag whose every assignment restyles the
 * button. It switches between a labelled list layout and an icon-only grid layout. On hover, it
 * writes its label and shortcut into the inspector's shared grid-view label, but only while its
 * own label is hidden.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace RDLevelEditor
{
    public class SelectLevelEventButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [NonSerialized]
        public RectTransform rect;
        public Image icon;
        public Text label;
        public Text shortcut;
        public Sprite selectedSprite;
        public Button button;
        /// <summary>
        /// type and shortcutColor are set by the panel that creates the button, not by the prefab.
        /// </summary>
        [NonSerialized]
        public LevelEventType type;
        [NonSerialized]
        public Color shortcutColor;

        private Image background;
        /// <summary>
        /// Sprite the background had at Awake, restored whenever the button is shown as unselected.
        /// </summary>
        private Sprite defaultSprite;
        private RectTransform iconRect;

        public bool isAdvanced;

        private bool _selected;
        /// <summary>
        /// Every assignment restyles through ShowAsSelected, even when the value does not change.
        /// </summary>
        public bool selected
        {
            get
            {
                return _selected;
            }
            set
            {
                _selected = value;
                ShowAsSelected(_selected);
            }
        }

        void Awake()
        {
            // Cached in Awake because the creating panel reads rect right after instantiating the
            // prefab.
            rect = GetComponent<RectTransform>();
            background = GetComponent<Image>();
            defaultSprite = background.sprite;
            iconRect = icon.rectTransform;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            SetGridViewLabel(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            SetGridViewLabel(false);
        }

        public void ShowAsSelected(bool on)
        {
            background.sprite = on ? selectedSprite : defaultSprite;
            label.color = on ? Color.black : Color.white;
            shortcut.color = on ? shortcutColor : Color.white;
        }

        public void SetGridMode(bool on)
        {
            label.gameObject.SetActive(!on);
            shortcut.gameObject.SetActive(!on);
            // Grid mode centres the icon horizontally at x -5. List mode pins it 5 pixels from the
            // left edge and stretches the button to full width with 2 and 7 pixel insets.
            iconRect.anchorMin = iconRect.anchorMin.WithX(on ? 0.5f : 0);
            iconRect.anchorMax = iconRect.anchorMax.WithX(on ? 0.5f : 0);
            iconRect.AnchorPosX(on ? -5 : 5);
            if (!on)
            {
                rect.anchorMax = rect.anchorMax.WithX(1);
                rect.offsetMin = rect.offsetMin.WithX(2);
                rect.offsetMax = rect.offsetMax.WithX(-7);
            }
        }

        private void SetGridViewLabel(bool on)
        {
            // Text appears only while hovering with the label hidden, as in grid mode, e.g. "Label
            // (3)"; leaving, or hovering in list mode, clears the shared label.
            string text = !label.gameObject.activeSelf && on ? label.text + " (" + shortcut.text + ")" : "";
            Text gridViewLabel = scnEditor.instance.inspectorPanelManager.gridViewLabel;
            gridViewLabel.text = text;
            RDStringToUIText.Apply(gridViewLabel, persistNow: true);
        }
    }
}
