using System;
using System.Linq;
using RDLevelEditor;
using UnityEngine;

// The game's deferred actions run on a hit, a heartbeat, every frame or every few beats: each one is a component on a holder
// object of the running scene, so a scene change drops them all.
public abstract class RDExecuteOn : MonoBehaviour
{
	static GameObject holder;

	public Action action;
	public bool isActive = true;
	public bool removed;
	public int rowID = -1;
	// Survives a Clear() without argument.
	protected bool keepOnClear;

	protected static T Make<T>(Action action) where T : RDExecuteOn
	{
		if (holder == null) holder = new GameObject("RDExecuteOn");
		T item = holder.AddComponent<T>();
		item.action = action;
		return item;
	}

	public static T[] FindAll<T>() where T : RDExecuteOn =>
		holder == null ? new T[0] : holder.GetComponents<T>().Where(x => !x.removed).ToArray();

	protected static void ClearAll<T>(bool all = true) where T : RDExecuteOn
	{
		foreach (T item in FindAll<T>())
			if (all || !item.keepOnClear) item.Remove();
	}

	public void Remove()
	{
		removed = true;
		Destroy(this);
	}
}

public class scrExecuteOnHit : RDExecuteOn
{
	public HitType hitType;
	public bool persistent;
	public bool autodelete;

	public static scrExecuteOnHit Add(Action action, HitType hitType, bool persistent = false, bool autodelete = false, int rowID = -1, bool keepOnClear = false)
	{
		scrExecuteOnHit item = Make<scrExecuteOnHit>(action);
		item.hitType = hitType;
		item.persistent = persistent;
		item.autodelete = autodelete;
		item.rowID = rowID;
		item.keepOnClear = keepOnClear;
		return item;
	}

	public void Execute(Beat beat) => action();

	public static void Clear(bool all = false) => ClearAll<scrExecuteOnHit>(all);
}

public class scrExecuteOnEveryHB : RDExecuteOn
{
	public static scrExecuteOnEveryHB Add(Action action, int rowID = -1)
	{
		scrExecuteOnEveryHB item = Make<scrExecuteOnEveryHB>(action);
		item.rowID = rowID;
		return item;
	}

	public static void Clear() => ClearAll<scrExecuteOnEveryHB>();
}

public class scrExecuteOnEveryBeat : RDExecuteOn
{
	public static void Clear() => ClearAll<scrExecuteOnEveryBeat>();
}

public class scrExecuteOnUpdate : RDExecuteOn
{
	bool runWhilePaused;

	public static scrExecuteOnUpdate Add(Action action, bool runWhilePaused = true)
	{
		scrExecuteOnUpdate item = Make<scrExecuteOnUpdate>(action);
		item.runWhilePaused = runWhilePaused;
		return item;
	}

	void Update()
	{
		if (!removed && (runWhilePaused || Time.timeScale > 0f)) action();
	}
}

// Actions at a beat or an audio time go on the conductor's list, which its clock runs (and a scrub moves, and a failed level clears).
public class scrExecuteOnCertainBeat
{
	static int cleared;
	public bool enabled = true;

	// The beat counts crotchets from the start of the bar prepared last; disobeyBoss runs it an output latency early;
	// onTop runs it before the others due at the same time.
	public static scrExecuteOnCertainBeat Add(Action action, float beat = 0f, string debugData = null, bool disobeyBoss = false, bool onTop = false, LevelEventType type = LevelEventType.None)
	{
		scrConductor conductor = scrConductor.instance;
		scrExecuteOnCertainBeat item = new scrExecuteOnCertainBeat();
		int generation = cleared;
		double time = conductor.startOfNextBar + conductor.BeatToTime(beat) - (disobeyBoss ? scrConductor.latency : 0f);
		(double, Action) entry = (time, () =>
		{
			if (!item.enabled || generation != cleared) return;
			try { action(); }
			catch (Exception e) { Debug.LogException(e); Debug.LogWarning($"Action at beat {beat} failed: {debugData} ({type})"); }
		});
		if (onTop) conductor.executes.Insert(0, entry);
		else conductor.executes.Add(entry);
		return item;
	}

	public static void Clear() => cleared++;
}

public static class scrExecuteOnCertainTime
{
	static int cleared;

	// An audio time of the conductor, or seconds from now when relative; keepOnClear outlives Clear().
	public static void Add(Action action, double time, bool relative = false, bool keepOnClear = false)
	{
		scrConductor conductor = scrConductor.instance;
		int generation = cleared;
		conductor.executes.Add((relative ? conductor.audioPos + time : time, () => { if (keepOnClear || generation == cleared) action(); }));
	}

	public static void Clear() => cleared++;
}

public class scrExecuteOnPeriodicBeat : RDExecuteOn
{
	double next;
	float period;

	public bool active { get => enabled; set => enabled = value; }

	// Every period crotchets, from a beat of the bar the conductor prepared last.
	public static scrExecuteOnPeriodicBeat Add(Action action, float period, float startBeat)
	{
		scrExecuteOnPeriodicBeat item = Make<scrExecuteOnPeriodicBeat>(action);
		item.period = period;
		item.next = scrConductor.instance.startOfNextBar + scrConductor.instance.BeatToTime(startBeat);
		return item;
	}

	public static void Clear() => ClearAll<scrExecuteOnPeriodicBeat>();

	void Update()
	{
		scrConductor conductor = scrConductor.instance;
		while (!removed && conductor != null && period > 0f && conductor.audioPos >= next)
		{
			next += conductor.crotchet * period;
			action();
		}
	}
}
