/*
 * Turns an event's conditional IDs into tooltip lines, each named from the editor's known
 * conditionals, and shows the box at the pointer; Hide resets the counter and hides it.
 */
using System;
using System.Collections.Generic;
using RDLevelEditor;
using UnityEngine;
using UnityEngine.UI;

// The tooltip listing the conditionals of the event under the pointer (negated ones in red), with the condition duration.
public class ConditionalsPreview : MonoBehaviour
{
	public RectTransform box;
	public Text text;
	[NonSerialized] public int conditionalsCounter;

	public void Show(LevelEvent_Base ev, Vector3 position)
	{
		var lines = new List<string>();
		// Without an editor instance nothing matches, so every line falls back to the ID's own
		// string.
		List<Conditional> known = scnEditor.instance != null ? scnEditor.instance.allConditionals : new List<Conditional>();
		foreach (ConditionalID id in ev.GetAllConditionals())
		{
			Conditional conditional = known.Find(c => c.Matches(id));
			string name = conditional == null ? id.str : string.IsNullOrEmpty(conditional.description) ? conditional.ToString() : conditional.description;
			lines.Add(id.negated ? "<color=#ff8080>" + name + "</color>" : name);
		}
		// Counted before the duration line is added, so an event with a duration but no
		// conditionals stays hidden.
		conditionalsCounter = lines.Count;
		if (ev.conditionalDuration > 0f) lines.Add("(" + ev.conditionalDuration + ")");
		if (text != null) text.text = string.Join("\n", lines);
		Move(position);
		gameObject.SetActive(conditionalsCounter > 0);
	}

	public void Move(Vector3 position) => transform.position = position;

	public void Hide()
	{
		conditionalsCounter = 0;
		gameObject.SetActive(false);
	}
}
