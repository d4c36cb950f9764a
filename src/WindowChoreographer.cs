/*
 * Base class shared by native and virtual window dances. It holds the dancers, the z-order and the
 * preparation flags. Each LateUpdate, once the game is running and the first preparation is done,
 * it updates enabled dancers and rooms and reorders the windows. It then calls Check, which starts
 * the subclass's PrepareForDancing coroutine when no preparation has run yet, a window fails
 * validation, or the screen is fullscreen. Subclasses supply the resolution, Setup and the
 * preparation steps.
 */
using System;
using System.Collections;
using System.Linq;
using DG.Tweening;
using RDTools;
using UnityEngine;

public abstract class WindowChoreographer : RDClass
{
    public static readonly Vector2Int MinimumViewSize = Vector2Int.one * 2;

    public WindowDancer[] dancers = new WindowDancer[0];
    /// <summary>
    /// Dancer indices by stacking order; entries at or above the dancer count are skipped.
    /// </summary>
    public int[] zOrder = new int[] { 0, 1, 2, 3 };
    public State state = State.Setup;
    public bool enabled = true;
    public bool setup;
    public bool changingWindowSize;
    protected bool preparedFirstTime;

    public static UnityPlayerWindow playerWindow => PlatformHelper.instance.playerWindow;

    public abstract Vector2Int WindowDanceResolution { get; }

    public abstract IEnumerator Setup(int dancerCount);

    public virtual void SetWindowContentToRoom(int windowIndex, int roomIndex)
    {
        var windowDancer = dancers[windowIndex];
        windowDancer.roomIndex = roomIndex;
        // The window background matches the background colour of the camera for that room.
        windowDancer.window.material.SetColor("_BackgroundColor", RDClass.Vfx.GetCamera(roomIndex).camera.backgroundColor);
        UpdateRoomFollowing();
    }

    public virtual void LateUpdate()
    {
        if (!enabled || !setup)
        {
            return;
        }

        // Dancers, rooms and z-order only advance while the game is running and after the first
        // preparation; Check still runs every frame.
        if (preparedFirstTime && game.startTheGameCalled && !game.paused)
        {
            foreach (var dancer in dancers)
            {
                if (dancer.enabled)
                {
                    dancer.LateUpdate();
                }
            }

            foreach (var room in game.rooms)
            {
                room.PeekWindowModeUpdate();
            }

            UpdateWindowZOrders();
        }

        Check();
    }

    protected virtual void UpdateWindowZOrders()
    {
        // Walks from the last entry to the first, so zOrder[0] is raised last and ends up
        // frontmost.
        for (var i = zOrder.Length - 1; i >= 0; i--)
        {
            var index = zOrder[i];
            if (index >= dancers.Length)
                continue;

            var dancer = dancers[index];
            var window = dancer.window;
            if (dancer.visible)
            {
                window.ShowOnTop();
            }
        }
    }

    protected abstract IEnumerator PrepareForDancing();

    public virtual void Check()
    {
        scnGame scnGame = scnGame.instance;
        // changingWindowSize keeps a running preparation from being started again.
        if (scnGame.paused || changingWindowSize)
        {
            return;
        }

        // Nothing to do only when prepared, all windows validate and the screen is windowed; All
        // is true for an empty dancer list.
        if (preparedFirstTime && dancers.All(d => d.window.Validate()) && !Screen.fullScreen)
        {
            return;
        }

        scnGame.StartCoroutine(PrepareForDancing());
    }

    protected void CheckDancers()
    {
        foreach (WindowDancer dancer in dancers)
        {
            // Passes true only before the first preparation has finished.
            dancer.CheckDefaultValues(!preparedFirstTime);
        }
    }

    public void StartUsingCustomWindows()
    {
        // Needs at least one dancer.
        var windowDancer = dancers[0]; // the first one is always a custom window
        windowDancer.SetVisible(true);
        windowDancer.window.Reset(this);
        OnPauseChanged(false);
    }

    public virtual void OnPauseChanged(bool paused)
    {
        foreach (WindowDancer dancer in dancers)
        {
            dancer.OnPauseChanged(paused);
        }
    }

    public int GetWindowScaleForDancing()
    {
        Vector2Int res = WindowDanceResolution;
        float width = res.x;
        float height = res.y;
        // Fits about twice a 352x198 window at each scale. For example, 1920x1080 gives min(2, 2)
        // = 2, and 3840x2160 gives min(5, 5) = 5.
        int windowScale = Math.Min(Mathf.FloorToInt(width / 352 * 0.5f), Mathf.FloorToInt(height / 198 * 0.5f));

        bool isVirtualWD = this is VirtualWindowChoreographer;

        bool debugSteamDeckAdjust = RDClass.debugSettings.RunningOnSteamDeck && (SteamIntegration.IsSteamInBigPictureMode);

        // Virtual dances may drop to scale 1 unless that debug flag is set and Steam is in Big
        // Picture mode; native windows never go below 2.
        var minWindowScale = isVirtualWD && !debugSteamDeckAdjust ? 1 : 2;
        windowScale = Math.Max(windowScale, minWindowScale); //Just in case, dunno what res people are using
        return windowScale;
    }

    protected void ShowGlitch(bool show)
    {
        if (show)
        {
            scrConductor.PlayImmediately("sndNoiseMed", 0.5f, RDUtils.GetMixerGroup("LevelInterface"));
        }

        foreach (var dancer in dancers)
        {
            dancer.ShowGlitch(show);
        }
    }
    public void Cancel()
    {
        foreach (var dancer in dancers)
        {
            dancer.Cancel();
        }

        OnPauseChanged(true);
    }

    public virtual void OnDestroy()
    {
        foreach (WindowDancer dancer in dancers)
        {
            // The null check skips array slots not yet filled by Setup.
            dancer?.OnDestroy();
        }
    }

    public void HideWindows()
    {
        foreach (var dancer in dancers)
        {
            // Centres every window at three times the dance resolution, far outside the visible
            // area.
            dancer.window.SetCenter(WindowDanceResolution * 3);
        }
    }

    public void UpdateRoomFollowing()
    {
        foreach (var room in game.rooms)
        {
            // A room counts as followed when any dancer shows it.
            room.followedByWindow = Array.Exists(dancers, d => d.roomIndex == room.index);
        }
    }

    public enum State
    {
        Setup, Preparing, Ready
    }
}
