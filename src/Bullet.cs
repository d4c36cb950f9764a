using UnityEngine;

public class Bullet : RDBase
{
	public float speed = 100f;
	public double birthTime;
	public Vector3 InitialHeartLeftBorder;

	private bool mRemoveFlag = false;

	private void Update()
	{
		// Move according to conductor
		transform.position = InitialHeartLeftBorder + Vector3.right * speed * (float) (conductor.audioPos - (birthTime + 4 * conductor.crotchet));
	}

	private void LateUpdate()
	{
		// Deactivated and destroyed in LateUpdate, so the removal happens after every Update of
		// the frame.
		if (mRemoveFlag)
		{
			gameObject.SetActive(false);
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// Removes this instance on next frame
	/// </summary>
	public void Remove()
	{
		mRemoveFlag = true;
	}
}
