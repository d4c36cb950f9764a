/*
 * One SpinningRow is kept per connected row entity, and each frame every row's local z rotation is
 * set from a fixed angle, an accumulated spin and a sine wobble. Each of the four inputs is moved
 * by its own tween. Setup registers the main row, and Disconnect refuses to remove it. Connect
 * points the row back at this controller, and Disconnect clears that link and zeroes the rotation.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

// Rows connected to a main row turn about their own pivots: a set angle, a constant speed and a sine wobble, each tweened.
public class SpinningRows : MonoBehaviour
{
	public class SpinningRow
	{
		public RowEntity row;
		public float angle, speed, amplitude, frequency;
		/// <summary>
		/// Spin and elapsed time build up frame by frame, so tweening speed or frequency changes
		/// the rate without jumping the accumulated angle.
		/// </summary>
		float spun, time;

		public void Rotate(float target, float duration, Ease ease) =>
			DOTween.To(() => angle, a => angle = a, target, duration).SetEase(ease);

		public void SetConstantRotation(float degreesPerSecond, float duration, Ease ease) =>
			DOTween.To(() => speed, s => speed = s, degreesPerSecond, duration).SetEase(ease);

		public void SetWavyAmpltiude(float degrees, float duration, Ease ease) =>
			DOTween.To(() => amplitude, a => amplitude = a, degrees, duration).SetEase(ease);

		public void SetWavyFrequency(float cyclesPerSecond, float duration, Ease ease) =>
			DOTween.To(() => frequency, f => frequency = f, cyclesPerSecond, duration).SetEase(ease);

		public void Apply(float deltaTime)
		{
			spun += speed * deltaTime;
			time += deltaTime;
			// For example, with angle 0, speed 45 for 2 s (spun 90), amplitude 10, frequency 0.125
			// and time 2, sin(π/2) = 1 gives 100 degrees.
			row.transform.localEulerAngles = new Vector3(0f, 0f, angle + spun + amplitude * Mathf.Sin(2f * Mathf.PI * frequency * time));
		}
	}

	public RowEntity mainRow;
	public Dictionary<RowEntity, SpinningRow> spinningRows = new Dictionary<RowEntity, SpinningRow>();

	public SpinningRows Setup(RowEntity main)
	{
		mainRow = main;
		Connect(main);
		return this;
	}

	public void Connect(RowEntity row)
	{
		// Reconnecting a known row keeps its existing angle, speed and wobble state.
		if (!spinningRows.ContainsKey(row)) spinningRows[row] = new SpinningRow { row = row };
		row.spinningRowsController = this;
	}

	public void Disconnect(RowEntity row)
	{
		// Remove returns false for rows that were never connected, so those keep their rotation
		// and controller link.
		if (row == mainRow || !spinningRows.Remove(row)) return;
		row.transform.localEulerAngles = Vector3.zero;
		row.spinningRowsController = null;
	}

	// A merged row hides into the main row; a split one shows again.
	public void Merge(RowEntity row, bool doEffects) => row.Hide(true, doEffects);

	public void Split(RowEntity row) => row.Show(ShowAnimationType.Instant, false);

	void Update()
	{
		foreach (SpinningRow spinning in spinningRows.Values)
			if (spinning.row != null) spinning.Apply(Time.deltaTime);
	}
}
