/*
 * Routes mouse wheel input on the timeline's horizontal scroll view: with Left Shift held it goes
 * to the paired vertical scroll view, and otherwise this view scrolls horizontally itself.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class tlHorizontalScrollRect : ScrollRect
    {
        public ScrollRect verticalScrollRect;

        public override void OnScroll(PointerEventData data)
        {
            if (Input.GetKey(KeyCode.LeftShift))
            {
                verticalScrollRect.OnScroll(data);
            }
            else
            {
                base.OnScroll(data);
            }
        }
    }
}
