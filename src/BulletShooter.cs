using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BulletShooter : RDBase
{
	public static float bulletSpeed = 300f;

	public GameObject bulletPrefab;
	public Text timer;
	public GameObject heart;

	private const int MaxBullets = 10;
	private const float Rate = 1f;
	private const float offsetLimit = 10f;

	private float mInitialHeartPosX;
	private float mOffsetHeartPosX;
	/// <summary>
	/// Next time we should shoot a bullet
	/// </summary>
	private double mNextBeat;
	private float mHeartExtentsX;
	
	/// <summary>
	/// Bullets are only appended, so the list stays in the order they were shot.
	/// </summary>
	private List<GameObject> mBullets = new List<GameObject>();

	// Scuffed time management
	private double mAudioPos;
	private double mPreviousAudioPos;
	private double mLastReportedPlayheadPosition;

	void Start()
	{
		QualitySettings.vSyncCount = 0;
		bulletPrefab.SetActive(false);
		mInitialHeartPosX = heart.transform.position.x;
		mHeartExtentsX = heart.GetComponent<tk2dSprite>().GetBounds().extents.x;
		transform.position = new Vector3(mInitialHeartPosX - mHeartExtentsX - 200f, heart.transform.position.y, 0f);

		// Setup song and beat loops
		mPreviousAudioPos = Time.realtimeSinceStartup;
		mLastReportedPlayheadPosition = 0;
		conductor.SetBPM(88f);
		conductor.PlaySong("sndTutorial", LevelBase.musicGroup, 1f);

		// Schedule beats
		for (int i = 5; i < 50; i++)
			conductor.PlayBeat("sndKick", conductor.crotchet * i, 1f);
		// The first bullet is due one crotchet after the song starts.
		mNextBeat = conductor.startOfSong + conductor.crotchet;
	}

	private void LateUpdate()
	{
		// Cheat time management to interpolate
		mAudioPos += Time.realtimeSinceStartup - mPreviousAudioPos;
		mPreviousAudioPos = Time.realtimeSinceStartup;

		timer.text = "Time: " + mAudioPos.ToString("0.00");
		
		// conductor.audioPos changes in steps. Between steps the local clock runs on real time,
		// and each new value pulls it halfway back toward the playhead.
		if (conductor.audioPos != mLastReportedPlayheadPosition)
		{
			mAudioPos = (mAudioPos + conductor.audioPos) / 2;
			mLastReportedPlayheadPosition = conductor.audioPos;
		}

		// Shoot bullets
		if (mAudioPos > mNextBeat)
		{
			// The beat is advanced before shooting, so birthTime is the next beat rather than the
			// one just crossed. Only one bullet can be fired per frame.
			mNextBeat += conductor.crotchet;
			ShootBullet(mNextBeat);
		}

		// Bullets can only be added to the end of the list, and we always want to iterate over the bullets going forward
		// This means we should reverse iterate since removing a bullet will remove from the end of the list and won't shift the other ones
		//
		// We could do a forward for loop and save the first bullet position and the number of removed bullets to know where to start the next frame,
		// but that's not necessary so I won't bother
		for (int i = mBullets.Count - 1; i >= 0; i--)
		{
			GameObject bullet = mBullets[i];

			// Check for collisions
			if (bullet.transform.position.x
				+ bullet.transform.localScale.x * .5f
				 > mInitialHeartPosX + mOffsetHeartPosX - mHeartExtentsX)
			{
				SpriteFX.Flash(heart.GetComponent<tk2dSprite>(), 4f, 1f);
				bullet.GetComponent<Bullet>().Remove();
				mBullets.RemoveAt(i);
			}
		}
	}

	private void ShootBullet(double beatTime)
	{
		GameObject bullet = Instantiate(bulletPrefab);
		bullet.transform.position = transform.position;
		bullet.SetActive(true);

		Bullet bulletComponent = bullet.GetComponent<Bullet>();
		bulletComponent.birthTime = beatTime;
		bulletComponent.speed = bulletSpeed;
		bulletComponent.InitialHeartLeftBorder = new Vector3(mInitialHeartPosX - mHeartExtentsX, heart.transform.position.y, 0);

		mBullets.Add(bullet);
	}

	private void MoveHeart()
	{
		// Keeps the heart within 10 units either side of its start.
		mOffsetHeartPosX = Mathf.Clamp(mOffsetHeartPosX, -offsetLimit, offsetLimit);
		Vector3 position = heart.transform.position;
		position.x = mInitialHeartPosX + mOffsetHeartPosX;
		heart.transform.position = position;

		print(GetTimeOffset());
	}

	public void LeftButtonPressed()
	{
		mOffsetHeartPosX -= 1;
		MoveHeart();
	}

	public void RightButtonPressed()
	{
		mOffsetHeartPosX += 1;
		MoveHeart();
	}

	public void SaveChanges()
	{
		print("TODO Implement OK Button");
	}

	public float GetTimeOffset()
	{
		// Units divided by units per second gives seconds. For example, an offset of 3 at speed
		// 300 gives 0.01 s.
		return mOffsetHeartPosX / bulletSpeed;
	}
}
