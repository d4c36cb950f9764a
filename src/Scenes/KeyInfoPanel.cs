using System;
using UnityEngine;
using UnityEngine.UI;

// The row of key prompts at the bottom of the menus. Each helper object is named after the KeyCode it shows; the text row
// shows localized instructions; canRestart adds the helper named "Restart".
public class KeyInfoPanel : MonoBehaviour
{
	public static KeyInfoPanel instance;

	public RectTransform rect;
	public KeyHelper[] shortcutKeyHelpers = new KeyHelper[0];
	public Text instructionsText;
	public bool canRestart;

	void Awake()
	{
		instance = this;
		if (rect == null) rect = GetComponent<RectTransform>();
	}

	public void UpdateShortcutsPanel(bool show) => gameObject.SetActive(show);

	public void UpdateShortcutsRow(KeyCode[] keys)
	{
		foreach (KeyHelper helper in shortcutKeyHelpers)
		{
			string name = helper.gameObject.name;
			bool show = (keys != null && Enum.TryParse(name, out KeyCode key) && Array.IndexOf(keys, key) >= 0) || (canRestart && name == "Restart");
			helper.gameObject.SetActive(show);
			helper.enabledOnce |= show;
		}
	}

	public void UpdateShortcutsRowWithStrings(string[] keys)
	{
		instructionsText.text = string.Join("   ", Array.ConvertAll(keys, k => RDString.Get(k)));
		instructionsText.gameObject.SetActive(keys.Length > 0);
	}
}
