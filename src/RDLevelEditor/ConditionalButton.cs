/*
 * Holds the display state of one condition entry in a list of conditions. Setting Selected turns
 * the outline object on or off, and setting Negated swaps the outline image between two fixed
 * colors, so the outline marks selection and its color marks negation.
 */
using System;
using UnityEngine;
using UnityEngine.UI;




namespace RDLevelEditor
{
    public class ConditionalButton : RDBase
    {
        /// <summary>
        /// Identifiers of the condition this button represents; they are not serialized, so they
        /// are assigned at runtime.
        /// </summary>
        [NonSerialized] public int conditionId;
        [NonSerialized] public string conditionGId;

        public Button conditional;
        public Image background;
        public RDEventTrigger eventTrigger;
        public GameObject outline;
        public Image outlineImage;
        public Image icon;
        public GameObject negativeIcon;
        public Text conditionalName;
        private bool _selected;
        private bool _negated;

        public bool Selected
        {
            get { return this._selected; }
            set
            {
                this._selected = value;
                this.outline.SetActive(this._selected);
            }
        }

        public bool Negated
        {
            get { return this._negated; }
            // Only the outline color changes here; the outline stays hidden unless Selected is
            // also true.
            set
            {
                this._negated = value;
                if (this._negated)
                {
                    this.outlineImage.color = new Color(1f, 0.01568627f, 0.01568627f);
                    return;
                }
                this.outlineImage.color = new Color(0.01568628f, 1f, 1f);
            }
        }
    }
}
