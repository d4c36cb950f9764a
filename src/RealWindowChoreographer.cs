/*
 * Runs the window dance with native desktop windows. Setup builds one WindowDancer per window:
 * window 0 wraps the Unity player window when mainWindowIsDancer is set, and every other window is
 * a custom window. It then leaves fullscreen, resets the player window and window sizes, and
 * starts a per-frame present loop if any custom window exists. The base class's Check calls
 * PrepareForDancing when windows need re-preparing. Pause changes move or show the player window,
 * z-ordering arranges the native windows with the player window first, and LateUpdate hands focus
 * back to the player window when a custom window takes it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MultiWindow;
using RDTools;
using UnityEngine;

public class RealWindowChoreographer : WindowChoreographer
{
    /// <summary>
    /// When true, the player window is dancer 0, and the separate player-window handling in Setup,
    /// OnPauseChanged and UpdateWindowZOrders is skipped.
    /// </summary>
    public readonly bool mainWindowIsDancer;

    /// <summary>
    /// Delay after leaving fullscreen before windows are touched: 0.2 * 5 = 1 second on Mac, 0.2
    /// seconds elsewhere.
    /// </summary>
    public static float WindowedSwitchTime =>
        scnBase.isMac ? .2f * 5 : .2f;

    public override Vector2Int WindowDanceResolution =>
        platformHelper.WindowDanceResolution;

    public RealWindowChoreographer(bool mainWindowIsDancer)
    {
        this.mainWindowIsDancer = mainWindowIsDancer;
        printe($"mainWindowIsDancer: {mainWindowIsDancer}");

        // Saves the current window state only while the persisted flag is unset, so an earlier
        // saved state is not replaced.
        if (!Persistence.GetHasWindowDanceChangedResolution())
        {
            Persistence.SaveWindowState(); // Have a default state to return to
        }
    }

    public override IEnumerator Setup(int dancerCount)
    {
        dancers = new WindowDancer[dancerCount];

        // Only index 0 can become the player window, and only when mainWindowIsDancer is set;
        // every other index is a custom window.
        Window CreateWindow(int i)
        {
            Window window = null;

            if (i == 0 && mainWindowIsDancer)
            {
                window = new UnityPlayerWindowWindows(i, this);
            }
            else
            {
                window = new CustomWindowWindows(i, this, true);
            }

            // Both branches construct a window, so this check only logs and the null would still
            // be returned.
            if (window == null)
            {
                Debug.LogError($"Window {i} was not initialized, it's null");
            }

            return window;
        }

        for (var i = 0; i < dancerCount; i++)
        {
            Window window = CreateWindow(i);
            dancers[i] = new WindowDancer(window, this);

            if (RDClass.debugSettings.Debug || Debug.isDebugBuild || Application.isEditor)
            {
                window.SetTitle("Window " + i, false);
            }
        }

        // Fullscreen is left, with a WindowedSwitchTime wait, before the player window is reset
        // and sizes are applied, so those sizes are not applied to a fullscreen window.
        yield return MinimizeIfFullscreen();

        if (!mainWindowIsDancer)
        {
            // This has to be done after creating the custom window, since it will use its space
            if (!editorMode)
            {
                playerWindow.Reset(this);
            }

            if (RDClass.debugSettings.Debug || Debug.isDebugBuild)
            {
                playerWindow.SetTitle("Unity Player Window " + DateTime.Now.ToShortTimeString(), false);
            }
        }

        // Runs after the player window reset, so every dancer is sized against the final desktop
        // layout.
        foreach (var dancer in dancers)
        {
            dancer.window.ResetSize(this);
        }

        // only start rendering if there are any custom windows
        if (dancers.Any(dancer => dancer.window is CustomWindow))
        {
            game.StartCoroutine(CustomWindowLoop());
        }

        // Set last; the base LateUpdate returns early until this is true.
        setup = true;
    }

    public IEnumerator MinimizeIfFullscreen()
    {
        if (!Screen.fullScreen)
        {
            yield break;
        }

        Screen.fullScreen = false;
        yield return new WaitForSecondsRealtime(WindowedSwitchTime);
    }

    public void UpdateWindowInputs()
    {
        foreach (var dancer in dancers)
        {
            if (dancer.window is CustomWindow customWindow)
            {
                customWindow.UpdateWindowInputs();
            }
        }
    }

    /// <summary>
    /// ORs the result across custom windows, so it is true if any one of them reports the key
    /// state, and false when there are none.
    /// </summary>
    public bool CheckInputState(KeyCode key, RDButtonState state)
    {
        var isPressed = false;
        foreach (var dancer in dancers)
        {
            if (dancer.window is CustomWindow customWindow)
            {
                isPressed |= customWindow.CheckInputState(key, state);
            }
        }

        return isPressed;
    }

    public override void OnPauseChanged(bool paused)
    {
        base.OnPauseChanged(paused);
        // When the player window is itself a dancer, or in editor mode, only the dancers react.
        if (mainWindowIsDancer || editorMode)
        {
            return;
        }

        // On Mac the player window is shown while paused and hidden otherwise. Elsewhere it is
        // reset when paused and moved to three times the dance resolution when unpaused, for
        // example to (5760, 3240) for 1920x1080, well past the dance area.
        if (scnBase.isMac)
        {
            playerWindow.Show(paused);
        }
        else
        {
            if (paused)
            {
                playerWindow.Reset(this);
            }
            else
            {
                playerWindow.SetPosition(WindowDanceResolution * 3);
            }
        }
    }

    /// <summary>
    /// Loops until the coroutine is stopped. After each frame renders, it presents every visible
    /// custom window, then issues one render event for all of them.
    /// </summary>
    IEnumerator CustomWindowLoop()
    {
        while (true)
        {
            yield return new WaitForEndOfFrame();
            foreach (var dancer in dancers)
            {
                if (dancer.window is CustomWindow customWindow && dancer.visible)
                {
                    customWindow.window.Present();
                }
            }

            MultiWindowPlugin.IssueRenderEvent();
        }
    }

    protected override void UpdateWindowZOrders()
    {
        // Skips zOrder entries beyond the dancer count and invisible dancers, then casts each
        // window to RealWindow, so every dancer here must hold a RealWindow.
        var visibleWindows = zOrder.Where(i => i < dancers.Length)
            .Select(i => dancers[i])
            .Where(x => x.visible)
            .Select(x => ((RealWindow)x.window).Window)
            .ToList();

        if (!mainWindowIsDancer)
        {
            // The player window goes first in the list passed to Arrange.
            visibleWindows.Insert(0, playerWindow.Window);
        }

        // Arranging needs at least two windows; a single window is left as it is.
        if (visibleWindows.Count > 1)
        {
            BaseWindow.Arrange(visibleWindows.ToArray());
        }
    }

    public override void LateUpdate()
    {
        base.LateUpdate();

        // If focus has moved to a custom window, it is handed back to the player window; the
        // search stops at the first focused one.
        if (!playerWindow.Window.IsFocused)
        {
            foreach (var dancer in dancers)
            {
                if (dancer.window is CustomWindow { window: { IsFocused: true } })
                {
                    playerWindow.Window.Focus();
                    break;
                }
            }
        }

        if (RDClass.debugSettings.Debug)
        {
            scnGame.customDebugText = $"playerWindow.IsFocused: {playerWindow.Window.IsFocused}";
        }
    }

    protected override IEnumerator PrepareForDancing()
    {
        printe("trying to prepare");
        changingWindowSize = true;

        // The glitch plays only on a re-preparation while the conductor is at bar 4 or earlier. At
        // bar 3 it shows; at bar 5 it does not; the first preparation never shows it.
        bool showGlitch = preparedFirstTime && !(conductor.barNumber > 4);
        if (showGlitch)
        {
            ShowGlitch(true);
            yield return new WaitForSecondsRealtime(1f);
        }

        yield return MinimizeIfFullscreen();
        // A game that has not started yet counts as paused, so the player window gets its paused
        // placement.
        OnPauseChanged(!game.startTheGameCalled || game.paused);
        CheckDancers();

        if (showGlitch)
        {
            ShowGlitch(false);
        }

        // changingWindowSize stays true through this final wait, so Check does not start another
        // preparation before it ends.
        yield return new WaitForSecondsRealtime(1f);
        preparedFirstTime = true;
        changingWindowSize = false;
    }
}
