using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// A pointer callback of RDEventTrigger: assigned, combined with += and invoked with the event's data.
public delegate void RDPointerEventData(PointerEventData eventData);

// Runs PointerClick when the object is clicked (used on toggles, whose own click also changes their value).
public class ClickEvent : MonoBehaviour, IPointerClickHandler
{
	public UnityEvent PointerClick = new UnityEvent();

	public void OnPointerClick(PointerEventData eventData) => PointerClick?.Invoke();
}

// Tints a label while the pointer is over it: enterColor on enter, exitColor on exit.
public class RDColorHoverEventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	public Graphic target;
	public Color enterColor = Color.white;
	public Color exitColor;

	void Awake()
	{
		if (target == null) target = GetComponent<Text>();
		if (target == null) target = GetComponentInChildren<Text>();
		if (target == null) target = GetComponent<Graphic>();
		if (exitColor == default && target != null) exitColor = target.color;
	}

	public void OnPointerEnter(PointerEventData eventData) { if (isActiveAndEnabled && target != null) target.color = enterColor; }

	public void OnPointerExit(PointerEventData eventData) { if (isActiveAndEnabled && target != null) target.color = exitColor; }
}

// A text outline drawn in eight directions (rendering only holds its settings here).
public class EightSidedOutline : Shadow { }

// The colour picker's alpha slider: shows the chosen alpha on the sample image.
[RequireComponent(typeof(Slider))]
public class AlphaSlider : MonoBehaviour
{
	public Image result;

	void Awake()
	{
		Slider slider = GetComponent<Slider>();
		slider.onValueChanged.AddListener(v =>
		{
			if (result != null) result.color = result.color.WithAlpha(Mathf.InverseLerp(slider.minValue, slider.maxValue, v));
		});
	}
}

// Receives files dropped on the window from the OS. This host delivers no OS drops, so OnFilesDropped is never called here.
public class FileDragAndDrop : MonoBehaviour
{
	public Action<string[]> OnFilesDropped;
}

// Audio group names of the editor's sounds.
public static class LevelEditorCueID
{
	public const string LevelEditorInspectorPanel = "LevelEditorInspectorPanel";
}

// Localization table and keys used in attributes (hence constants): label key = table + "." + key.
public static class EditorStringTable
{
	public const string Name = "editor";
}

public static class EditorStringKey
{
	public const string Visibility = "visibility";
}
