/*
 * Plays the window dance inside the game instead of with native windows. SimulateWDController
 * shows one view per VirtualWindow, and each view's RawImage shows that window's render texture.
 * In editor mode, Setup also renders the virtual desktop into a texture sized from the editor's
 * dance aspect ratio and displays it in the editor game view. Only the first dancer starts
 * visible. Preparation finishes at once, without the waits used by native windows.
 */
using System.Collections;
using RDLevelEditor;
using UnityEngine;

public class VirtualWindowChoreographer : WindowChoreographer
{
    public SimulateWDController controller;
    public RenderTexture virtualDesktopRenderTexture;
    /// <summary>
    /// In the editor, the full-resolution texture size is used until setup has created the virtual
    /// desktop texture, and that texture's size afterwards. Outside the editor, the screen size is
    /// used.
    /// </summary>
    public override Vector2Int WindowDanceResolution
    {
        get
        {
            if (scnEditor.instance != null)
            {
                return !setup
                    ? scrVfxControl.fullResolutionRenderTextureSize
                    : new Vector2Int(virtualDesktopRenderTexture.width, virtualDesktopRenderTexture.height);
            }

            return new Vector2Int(Screen.width, Screen.height);
        }
    }

    public override IEnumerator Setup(int dancerCount)
    {
        RDTools.RDClassDll.printem($"dancerCount: {dancerCount}");

        controller = game.simulateWD;
        controller.Setup(dancerCount);
        UICamera pauseCamera = game.pauseMenuCamera;
        pauseCamera.enabled = true;
        pauseCamera.camera.enabled = true;
        pauseCamera.camera.depth = 11;
        // UI raycasting on the simulated desktop is enabled only when no editor is present.
        game.simulateWD.graphicRaycaster.enabled = editor == null;

        if (editorMode)
        {
            // Create a render texture with the resolution of the desktop so the dances feel closer to how they will look when they're played :tm:
            float currentWindowDanceRatio = editor.currentWindowDanceRatio;
            Vector2Int fullRenderResolution = scrVfxControl.fullResolutionRenderTextureSize;
            // Aspect ratios wider than 16:9 keep the full height and widen the texture; the others
            // keep the full width. For example, from 1920x1080 a ratio of 2 gives 2160x1080, and
            // 4:3 gives 1920x1440.
            Vector2Int virtualDesktopRenderSize = currentWindowDanceRatio > (16f / 9f)
                ? new Vector2Int(Mathf.RoundToInt(fullRenderResolution.y * currentWindowDanceRatio), fullRenderResolution.y)
                : new Vector2Int(fullRenderResolution.x, Mathf.RoundToInt(fullRenderResolution.x / currentWindowDanceRatio));
            printe($"Virtual Desktop size: {virtualDesktopRenderSize}");
            virtualDesktopRenderTexture = RDClass.Vfx.CreateRenderTexture(virtualDesktopRenderSize, "VirtualDesktop", 16);
            controller.camera.targetTexture = virtualDesktopRenderTexture;
            editor.gameView.texture = virtualDesktopRenderTexture;
            // The controller camera is disabled after its target texture is set.
            controller.camera.enabled = false;
        }

        dancers = new WindowDancer[dancerCount];

        for (var i = 0; i < dancerCount; i++)
        {
            VirtualWindow window = new VirtualWindow(controller, i, this);
            var dancer = dancers[i] = new WindowDancer(window, this);
            // Dancers after the first start hidden.
            if (i > 0)
            {
                dancer.SetVisible(false);
            }
        }

        // Runs after every dancer exists, binding each view to the render texture of the dancer
        // with the same index.
        for (var i = 0; i < dancerCount; i++)
        {
            controller.views[i].rawImage.texture = dancers[i].window.renderTexture;
        }

        controller.gameObject.SetActive(true);

        foreach (var dancer in dancers)
        {
            dancer.window.ResetSize(this);
        }

        setup = true;
        yield break;
    }

    public override void SetWindowContentToRoom(int windowIndex, int roomIndex)
    {
        base.SetWindowContentToRoom(windowIndex, roomIndex);
        // The view is pointed at the dancer's current render texture again after the room change.
        controller.views[windowIndex].rawImage.texture = dancers[windowIndex].window.renderTexture;
    }

    protected override IEnumerator PrepareForDancing()
    {
        changingWindowSize = true;
        CheckDancers();
        preparedFirstTime = true;
        changingWindowSize = false;
        yield break;
    }
}
