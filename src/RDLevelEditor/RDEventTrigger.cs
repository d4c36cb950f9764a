/*
 * Gives editor UI elements one MonoBehaviour that receives Unity EventSystem pointer and drag
 * events and forwards each one to an optional callback field that other code assigns. Every
 * forwarding handler records the frame it ran in. Subclasses can override the virtual handlers,
 * and they get shortcuts to the editor singleton, its timeline and the timeline's cell size.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class RDEventTrigger : MonoBehaviour,
        IPointerEnterHandler, IPointerExitHandler, IMoveHandler, IPointerClickHandler, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler
    {
        /// <summary>
        /// Set before onBeginDrag runs and cleared before onEndDrag runs, so each callback already
        /// sees the new drag state.
        /// </summary>
        protected bool isDragging = false;

        /// <summary>
        /// Stays -1 until the first forwarded event; then holds the Time.frameCount of the latest
        /// one. OnMove and OnDrag leave it unchanged.
        /// </summary>
        public int lastEventFrame = -1;

        /// <summary>
        /// Read on every access, so it always points at the current scnEditor.instance.
        /// </summary>
        protected scnEditor editor => scnEditor.instance;
        
        protected Timeline timeline => editor.timeline;
        /// <summary>
        /// With the as cast, these are null if the tab at that index is not of the expected type.
        /// </summary>
        public TabSection_Rows rowsTab => editor.tabSections[1] as TabSection_Rows;
        public TabSection_Sprites spritesTab => editor.tabSections[4] as TabSection_Sprites;

        /// <summary>
        /// Width of one snap step: a cell split by the editor's denominator. The 1f turns this into
        /// float division, so a cell width of 20 with denominator 3 gives about 6.67, not 6.
        /// </summary>
        protected float cellWidthSnap => timeline.cellWidth * 1f / editor.denominator;
        protected int cellWidth => timeline.cellWidth;
        protected int cellHeight => timeline.cellHeight;

        /// <summary>
        /// Callbacks set at runtime rather than through the Inspector; a null field means the event
        /// is ignored apart from the frame stamp.
        /// </summary>
        [NonSerialized]
        public RDPointerEventData onClick, onPointerEnter, onPointerDown, onPointerUp, onPointerExit, onBeginDrag, onEndDrag;

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            isDragging = true;
            if (onBeginDrag != null)
            {
                onBeginDrag(eventData);
            }

            lastEventFrame = Time.frameCount;
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            isDragging = false;
            if (onEndDrag != null)
            {
                onEndDrag(eventData);
            }
            
            lastEventFrame = Time.frameCount;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (onClick != null)
            {
                onClick(eventData);
            }
            
            lastEventFrame = Time.frameCount;
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            if (onPointerEnter != null)
            {
                onPointerEnter(eventData);
            }
            
            lastEventFrame = Time.frameCount;
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            if (onPointerExit != null)
            {
                onPointerExit(eventData);
            }
            
            lastEventFrame = Time.frameCount;
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (onPointerDown != null)
            {
                onPointerDown(eventData);
            }
            
            lastEventFrame = Time.frameCount;
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (onPointerUp != null)
            {
                onPointerUp(eventData);
            }
            
            lastEventFrame = Time.frameCount;
        }
        
        /// <summary>
        /// OnMove and OnDrag do nothing here and record no frame; subclasses override them when
        /// they need to.
        /// </summary>
        public virtual void OnMove(AxisEventData eventData) {}

        public virtual void OnDrag(PointerEventData eventData)
        {
        }

    }
}
