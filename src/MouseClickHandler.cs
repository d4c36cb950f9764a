/*
 * Forwards each UI pointer click to the UnityEvent for its mouse button. Left, middle and right
 * clicks can each be wired to separate actions in the inspector.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class MouseClickHandler : MonoBehaviour, IPointerClickHandler, IEventSystemHandler
{
	public void OnPointerClick(PointerEventData eventData)
	{
		if (eventData.button == PointerEventData.InputButton.Left)
		{
			this.leftClick.Invoke();
			return;
		}
		if (eventData.button == PointerEventData.InputButton.Middle)
		{
			this.middleClick.Invoke();
			return;
		}
		if (eventData.button == PointerEventData.InputButton.Right)
		{
			this.rightClick.Invoke();
		}
	}

	public UnityEvent leftClick;
	public UnityEvent middleClick;
	public UnityEvent rightClick;
}
