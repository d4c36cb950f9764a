/*
 * Generates the oneshot pulses of a looping pattern bar by bar. Setup registers the loop with the
 * game and queues the first change. Each Cycle, when this loop's beat alarm is set, walks the
 * pending changes in beat order, adding a oneshot every boomInterval until each change, then
 * adopting its tick, interval and kill flag. Changes past this bar are moved back one bar for the
 * next Cycle, and with spilloverDelay the overshoot of the last boom carries into the next bar.
 */
using System.Linq;
using System.Collections.Generic;
using DG.Tweening;

public class scrBeatLoopOneshot : scrBeatLoop
{
	public class LoopOneshotChange
	{
		public float beat, tick;
		public bool kill;
		public float customBoomInterval;
	}

	public float customBoomInterval;
	public bool kill;
	public bool visualSpeedChange;
	public List<LoopOneshotChange> loopChanges;
	public bool spilloverDelay;
	public float beatOfFirstBoomOfBar;
	public bool autoSetWeights = true;

	public float boomInterval {
		get {
			// With no custom interval, booms are two ticks apart; e.g. tick 1 gives 2 beats.
			return customBoomInterval != 0 ? customBoomInterval : tick * 2f;
		}
	}

	public void Setup(int _i, int _rowID, float _startbeat, float _tick, float _customBoomInterval = 0, bool spilloverDelay = false)
	{
		i = _i;
		rowID = _rowID;
		startbeat = _startbeat;
		tick = _tick;
		customBoomInterval = _customBoomInterval;
		loopChanges = new List<LoopOneshotChange> ();
		// kill starts true so nothing is emitted before the first change at startbeat.
		kill = true;
		visualSpeedChange = true;
		this.spilloverDelay = spilloverDelay;
		AddLoopChange(_startbeat, _tick, _customBoomInterval);
		wrldGame.beatLoops.Add (this);
	}

	public void AddLoopChange(float beat, float tick, float customBoomInterval = 0, bool kill = false)
	{
		LoopOneshotChange loopChange = new LoopOneshotChange() {
			beat = beat,
			tick = tick,
			customBoomInterval = customBoomInterval,
			kill = kill
		};
		loopChanges.Add(loopChange);
	}

	public override void Cycle()
	{
		if (!wrldGame.beatAlarm [i])
			return;
		// Without spilloverDelay each bar restarts at beat 0.
		float beatOfSecondToLastBoom = beatOfFirstBoomOfBar;
		float beatOfFirstBoom = beatOfFirstBoomOfBar;
		if (!spilloverDelay) {
			beatOfSecondToLastBoom = beatOfFirstBoom = 0;
		}
		while (true) {
			if (loopChanges.Count == 0) {
				if (!kill) {
					while (beatOfFirstBoom < conductor.crotchetsPerBar) {
						BeatOneshot beat = wrldGame.AddBeatOneshot (rowID, beatOfFirstBoom, tick);
						// Only this path sets weights.
						if (autoSetWeights)
							beat.SetWeight(tick);
						beatOfSecondToLastBoom = beatOfFirstBoom;
						beatOfFirstBoom += boomInterval;

						// Crossing beat 6 adds one beat; e.g. interval 2 from beat 5 gives 7, then
						// 8.
						if (wrldGame.currentLevel.pauseOn7thBeat && beatOfFirstBoom >= 6f && beatOfSecondToLastBoom < 6f) {
							beatOfFirstBoom += 1;
						}
					}
				}
				break;
			}
			// Picks the earliest change; ties keep the earlier one in the list.
			LoopOneshotChange change = loopChanges.Aggregate ((i1, i2) => i1.beat < i2.beat ? i1 : i2);
			if (change.beat >= conductor.crotchetsPerBar) {
				foreach(LoopOneshotChange loopChange in loopChanges)
				{
					loopChange.beat -= conductor.crotchetsPerBar;
				}
				if (!kill) {
					while (beatOfFirstBoom < conductor.crotchetsPerBar) {
						wrldGame.AddBeatOneshot (rowID, beatOfFirstBoom, tick);
						beatOfSecondToLastBoom = beatOfFirstBoom;
						beatOfFirstBoom += boomInterval;
						
						if (wrldGame.currentLevel.pauseOn7thBeat && beatOfFirstBoom >= 6f && beatOfSecondToLastBoom < 6f) {
							beatOfFirstBoom += 1;
						}
					}
				}
				break;
			}

			while (beatOfFirstBoom < change.beat && beatOfFirstBoom < conductor.crotchetsPerBar) {
				if (kill) {
					// While killed, jumps straight to the change without emitting.
					beatOfFirstBoom = change.beat;
				} else {
					wrldGame.AddBeatOneshot (rowID, beatOfFirstBoom, tick);
					beatOfSecondToLastBoom = beatOfFirstBoom;
					beatOfFirstBoom += boomInterval;

					if (wrldGame.currentLevel.pauseOn7thBeat && beatOfFirstBoom >= 6f && beatOfSecondToLastBoom < 6f) {
						beatOfFirstBoom += 1;
					}
				}
			}
			tick = change.tick;
			customBoomInterval = change.customBoomInterval;
			kill = change.kill;
			beatOfFirstBoom = change.beat;
			loopChanges.Remove (change);

			if (visualSpeedChange)
				wrldGame.SetVisualSpeed (TickToVisualSpeed(change.tick), change.beat);
		}
		// Carries the overshoot; e.g. 8 crotchets per bar and a next boom at 9 gives 1.
		beatOfFirstBoomOfBar = beatOfFirstBoom - conductor.crotchetsPerBar;
	}

	private float TickToVisualSpeed(float tick)
	{
		return 1f / tick;
	}
}
