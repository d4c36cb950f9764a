/*
 * Pause menu button that fetches its required Button in Initialize and keeps a focus flag, which
 * SetFocus sets and ShowAsSelected clears.
 */
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class PauseButton : GeneralPauseButton
{
	public Button button;

	private bool focused = false;

	public void Initialize(PauseContentName pauseContentName)
	{
		button = GetComponent<Button>();
	}

	public override void SetFocus(bool focus)
	{
		PauseMenu pauseMenu = game.pauseMenu;
		focused = focus;
	}

	public override void Select()
	{
		// Logs the button's index and GameObject name on every selection.
		printe("buttonselect: " + index + " go: " + base.gameObject.name);
		PauseMenu pauseMenu = game.pauseMenu;
	}

	/// <summary>
	/// Drops the focus flag once the button is shown as picked.
	/// </summary>
	public void ShowAsSelected()
	{
		focused = false;
	}

	private void Update()
	{
		PauseMenu pauseMenu = game.pauseMenu;
		_ = focused;
	}
}
