using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace SeizureWarning
{
	// The startup warning (flashing lights, photosensitivity) that the ShowStartupWarnings setting turns on: shown for a few
	// seconds or until a key, then the main menu.
	public class scnWarning : scnBase
	{
		public Text warningText;
		public float duration = 5f;

		new void Awake()
		{
			base.Awake();
			_instance = this;
		}

		new IEnumerator Start()
		{
			base.Start();
			if (warningText != null) warningText.text = RDString.Get("warning.seizure");
			float end = Time.time + duration;
			while (Time.time < end && !RDInput.anyPlayerPress && !RDInput.anyKeyDown) yield return null;
			GoToMainMenu();
		}
	}
}
