using System.Collections;
using UnityEngine;
using UnityEngine.UI;

// The first scene: the logo (its Logo component plays itself), then on the first run or when asked again from the settings
// the pause menu's first-time setup, then the startup warning or the main menu.
public class scnLogo : scnBase
{
	const string SetupDoneKey = "firstTimeSetupDone";

	public PauseMenu pauseMenu;
	public float logoDuration = 2.5f;

	new void Awake()
	{
		base.Awake();
		_instance = this;
	}

	new IEnumerator Start()
	{
		base.Start();
		yield return new WaitForSeconds(logoDuration);
		bool setup = Persistence.GetForceFirstTimeSetup() || !PlayerPrefs.HasKey(SetupDoneKey);
		if (!setup || pauseMenu == null)
		{
			Finish();
			yield break;
		}
		pauseMenu.firstModeName = PauseModeName.FirstTimeSetup;
		pauseMenu.Initialize();
		pauseMenu.toggleVisibility = shown => { if (!shown) Finish(); };
		pauseMenu.Show();
	}

	void Finish()
	{
		Persistence.SetForceFirstTimeSetup(false);
		PlayerPrefs.SetInt(SetupDoneKey, 1);
		if (Persistence.GetShowStartupWarnings()) GoToWarning();
		else GoToMainMenu();
	}
}

// Hosts for scenes whose script has another name.
public class scnSignup : MonoBehaviour
{
	void Awake() => gameObject.AddComponent<RDWrldSignup>();
}

public class scnRDSRT : MonoBehaviour
{
	void Awake() => gameObject.AddComponent<RDWrldSRT>();
}

public class scnAlphaLevelSelect : MonoBehaviour
{
	void Awake() => gameObject.AddComponent<RDAlphaLevelSelect>();
}

// The arm sleeve painter of the basement computer: the mouse paints the player's sleeve drawing, left and right change
// the sleeve colour, cancel saves the arm skin of the current slot and goes back.
public class scnSleevePaint : scnBase
{
	public RawImage canvas;
	public Color brushColor = Color.black;
	public int brushRadius = 1;

	ArmSkin skin;
	Texture2D drawing;
	Color sleeveColor;
	int colorIndex;

	new void Awake()
	{
		base.Awake();
		_instance = this;
	}

	new void Start()
	{
		base.Start();
		skin = Persistence.skins[Persistence.currentSlotIndex, 0];
		skin.Load();
		sleeveColor = skin.sleeveColor;
		drawing = new Texture2D(ArmSkin.textureWidth, ArmSkin.textureHeight);
		Texture2D old = skin.drawing;
		drawing.SetPixels(old != null && old.width == drawing.width && old.height == drawing.height ? old.GetPixels() : new Color[drawing.width * drawing.height]);
		drawing.Apply();
		if (canvas != null) canvas.texture = drawing;
	}

	new void Update()
	{
		base.Update();
		if (Input.GetMouseButton(0)) Paint(Input.mousePosition);
		int step = RDInput.rightPress ? 1 : RDInput.leftPress ? -1 : 0;
		if (step != 0)
		{
			Color[] colors = gc.sleeveColors;
			colorIndex = (colorIndex + step + colors.Length) % colors.Length;
			sleeveColor = colors[colorIndex];
		}
		if (RDInput.cancelPress)
		{
			skin.Save(drawing, sleeveColor, skin.skinColor, skin.nailsColor, skin.palmLightness);
			GoToLevelSelect();
		}
	}

	// The screen maps onto the drawing; the corner pixels hold the skin's colours and are left alone.
	void Paint(Vector3 screen)
	{
		int cx = Mathf.FloorToInt(screen.x / Screen.width * drawing.width), cy = Mathf.FloorToInt(screen.y / Screen.height * drawing.height);
		for (int x = cx - brushRadius; x <= cx + brushRadius; x++)
			for (int y = cy - brushRadius; y <= cy + brushRadius; y++)
				if (x >= 0 && y >= 0 && x < drawing.width - 1 && y < drawing.height) drawing.SetPixel(x, y, brushColor);
		drawing.Apply();
	}
}

// Ian's desktop on the basement computer. Its login is the Tempres minigame: winning it logs in (once per slot), after which
// the desktop opens and Tempres is free play. Cancel goes back to the basement.
public class scnIanDesktop : scnBase
{
	public TempresManager tempres;
	public GameObject loginScreen;
	public GameObject desktop;
	public float loginDuration = 1.5f;

	new void Awake()
	{
		base.Awake();
		_instance = this;
	}

	new void Start()
	{
		base.Start();
		bool loggedIn = Persistence.GetIanDesktopLogin();
		if (tempres != null)
		{
			tempres.ianDesktop = this;
			tempres.freeplay = loggedIn;
		}
		if (loggedIn) ShowDesktop();
	}

	new void Update()
	{
		base.Update();
		if (RDInput.cancelPress) GoToLevelSelect();
	}

	public void StartLoginAnimation()
	{
		Persistence.SetIanDesktopLogin(true);
		StartCoroutine(LoginCo());
	}

	IEnumerator LoginCo()
	{
		yield return new WaitForSeconds(loginDuration);
		ShowDesktop();
	}

	void ShowDesktop()
	{
		loginScreen?.SetActive(false);
		desktop?.SetActive(true);
		if (tempres != null) tempres.freeplay = true;
	}
}
