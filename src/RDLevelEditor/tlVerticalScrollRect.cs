/*
 * Pairs with the horizontal scroll view so the unshifted wheel scrolls the timeline horizontally
 * and also tells the timeline trigger, which stops following the playhead. With Left Shift held,
 * this view scrolls vertically.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class tlVerticalScrollRect : ScrollRect
    {
        public ScrollRect horizontalScrollRect;
        public TimelineEventTrigger timelineEventTrigger;

        public override void OnScroll(PointerEventData data)
        {
            if (Input.GetKey(KeyCode.LeftShift))
            {
                base.OnScroll(data);
            }
            else
            {
                horizontalScrollRect.OnScroll(data);
                timelineEventTrigger.OnScroll(data);
            }
        }
        /// <summary>
        /// Exposes plain vertical scrolling without the Shift-based routing in OnScroll.
        /// </summary>
        public void BaseScroll(PointerEventData data)
        {
            base.OnScroll(data);
        }
    }
}
