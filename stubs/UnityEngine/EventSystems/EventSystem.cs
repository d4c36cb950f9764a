// Stand-in for UnityEngine.EventSystems: the event system (selection, raycasts), event data and raycasters; no input module (the host drives events through ExecuteEvents).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void Start() { }
		protected virtual void OnDisable() { }
		protected virtual void OnDestroy() { }
		public virtual bool IsActive() => isActiveAndEnabled;
	}

	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> systems = new List<EventSystem>();
		GameObject selected;
		bool selecting;

		public static EventSystem current
		{
			get => systems.Count > 0 ? systems[0] : null;
			set { systems.Remove(value); if (value != null) systems.Insert(0, value); }
		}

		public GameObject currentSelectedGameObject => selected;
		public bool alreadySelecting => selecting;

		protected override void OnEnable() { base.OnEnable(); if (!systems.Contains(this)) systems.Add(this); }
		protected override void OnDisable() { systems.Remove(this); base.OnDisable(); }

		public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

		// Deselects the old object and selects the new one, sending OnDeselect / OnSelect to their handlers.
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			if (selecting) { Debug.LogError("Attempting to select " + selected + " while already selecting an object."); return; }
			if (selected == this.selected) return;
			selecting = true;
			ExecuteEvents.Execute(this.selected, pointer, ExecuteEvents.deselectHandler);
			this.selected = selected;
			ExecuteEvents.Execute(selected, pointer, ExecuteEvents.selectHandler);
			selecting = false;
		}

		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			// Hits stay in raycaster order, unsorted. Unity's RaycastAll sorts them before
			// returning, so the topmost hit comes first.
			foreach (BaseRaycaster r in BaseRaycaster.all.ToArray())
				if (r.IsActive()) r.Raycast(eventData, raycastResults);
		}
	}

	public class BaseEventData
	{
		readonly EventSystem eventSystem;
		public BaseEventData(EventSystem eventSystem) => this.eventSystem = eventSystem;
	}

	public class AxisEventData : BaseEventData
	{
		public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left, Right, Middle }

		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

		public bool eligibleForClick { get; set; }
		public int pointerId { get; set; } = -1;
		public Vector2 position { get; set; }
		public Vector2 pressPosition { get; set; }
		public Vector2 scrollDelta { get; set; }
		public bool dragging { get; set; }
		public InputButton button { get; set; }
	}

	public struct RaycastResult
	{
		public GameObject gameObject;
		public BaseRaycaster module;
	}

	public abstract class BaseRaycaster : UIBehaviour
	{
		internal static readonly List<BaseRaycaster> all = new List<BaseRaycaster>();

		public abstract Camera eventCamera { get; }
		public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);

		protected override void OnEnable() { base.OnEnable(); if (!all.Contains(this)) all.Add(this); }
		protected override void OnDisable() { all.Remove(this); base.OnDisable(); }
	}
}
