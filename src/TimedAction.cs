/*
 * Bundles an action with its conditionals, an end time and its source level event, and stores the
 * constructor arguments exactly as passed in.
 */
using System;
using System.Collections.Generic;
using RDLevelEditor;

public class TimedAction
{
	public TimedAction(Action action, List<ConditionalID> conditionals, float timeOfEnd, LevelEvent_Base levelEvent)
	{
		this.action = action;
		this.conditionals = conditionals;
		this.timeOfEnd = timeOfEnd;
		this.levelEvent = levelEvent;
	}

	public Action action;

	public List<ConditionalID> conditionals;

	public float timeOfEnd;

	public LevelEvent_Base levelEvent;
}
