/*
 * Runs a sign-up screen that collects an email address, appends it to a file on the user's desktop
 * and returns to level select on submit or cancel. Start sets the tempo and plays a one-shot
 * sound. Music restarts every 17 bars.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class RDWrldSignup : scnBase
{
	public static string signupEmails
	{
		get
		{
			return Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "/signupEmails.json";
		}
	}

	private void Start()
	{
		base.Start();
		DOTween.logBehaviour = LogBehaviour.Default;
		RDBase.Vfx.hudCameraOverlay.SetColor(Color.clear);
		conductor.SetBPM(82f, true);
		conductor.crotchetsPerBar = 4;
		conductor.OnPreBar();
		scrConductor.PlayImmediately("sndScribble", 1f, null, 1f, 0f, false, false, false);
	}

	public static void Save(string email)
	{
		// Empty input writes nothing. Each saved address is preceded by a newline, so the file
		// begins with a blank line and then holds one address per line.
		if (!string.IsNullOrEmpty(email))
		{
			string text = "";
			if (RDFile.Exists(RDWrldSignup.signupEmails))
			{
				text = RDFile.ReadAllText(RDWrldSignup.signupEmails, null);
			}
			text = text + "\n" + email;
			RDFile.WriteAllText(RDWrldSignup.signupEmails, text, null);
		}
	}

	private void Update()
	{
		base.Update();
	}

	public override void OnPreBar()
	{
		base.OnPreBar();
		if ((conductor.barNumber - 1) % 17 == 0)
		{
			conductor.PlaySong("sndIntro2", LevelBase.musicGroup, 1f, 0f, false, 1f);
		}
	}

	public void CancelButton()
	{
		scnBase.GoToLevelSelect();
	}

	public void SubmitButton()
	{
		RDWrldSignup.Save(this.email.text);
		scnBase.GoToLevelSelect();
	}

	private const int CanvasWidth = 352;

	private const int CanvasHeight = 198;

	public InputField email;
}
