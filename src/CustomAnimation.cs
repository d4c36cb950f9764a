/*
 * Plays sprite-sheet clips from CustomAnimationData, drawing either on a quad mesh or on a
 * RawImage. Play and PlayFromClip choose the clip, fps and start time. LateUpdate then advances
 * time, works out the frame index, handles clip end or looping, and fires the callbacks.
 * UpdateMesh rebuilds geometry or UVs only when the frame, the clip or the data has changed. Setup
 * runs once, from Awake or the first Play, and caches the components that renderMode calls for.
 */
using System;
using MEC;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class CustomAnimation : RDBase
{
    public const float DefaultFramesPerBeat = 4f;
    
    public TextAsset jsonData;
    public RenderMode renderMode;
    public bool isLoopOnBeat { get { return currentClip.type == AnimationType.LoopOnBeat; } }

    public CustomAnimationData data;
    public CustomAnimationClip currentClip;

    /// <summary>
    /// Pivot is in sprite-size units, with 0.5 meaning the center. It is added to the clip's pixel
    /// pivot offset.
    /// </summary>
    [NonSerialized] public float pivotX = 0.5f;
    [NonSerialized] public float pivotY = 0.5f;
    [NonSerialized] public float time;
    [NonSerialized] public int clipFrame;
    [NonSerialized] public bool ignoreTimescale;

    RawImage rawImage;
    MeshFilter filter;
    MeshRenderer renderer;
    Vector2 uvSize;
    float fps;
    bool paused;
    /// <summary>
    /// Starts at int.MaxValue so the first LateUpdate always sees a changed frame.
    /// </summary>
    int lastClipFrame = int.MaxValue;
    CustomAnimationClip lastClip;
    /// <summary>
    /// Setting this forces one refresh on the next LateUpdate even if the frame is unchanged. It is
    /// cleared afterwards.
    /// </summary>
    public bool isNewData;
    bool setup;

    public Action<CustomAnimation, CustomAnimationClip> onAnimationCompleted;
    public Action<CustomAnimation, CustomAnimationClip, int> onClipFrameUpdate;

    public enum RenderMode
    {
        MeshRenderer,
        RawImage
    }

    private void Awake()
    {
        Setup();
    }

    private void Setup()
    {
        if (setup)
        {
            return;
        }
        setup = true;

        if (renderMode == RenderMode.MeshRenderer)
        {
            filter = GetComponent<MeshFilter>();
            renderer = GetComponent<MeshRenderer>();
        }
        else
        {
            rawImage = GetComponent<RawImage>();
            // The material is copied so that texture and vector changes stay on this RawImage and
            // don't reach others sharing the material.
            rawImage.material = new Material(rawImage.material);
        }
    }

    private void LateUpdate()
    {
        // With no usable main texture, nothing advances and a message is logged every frame.
        if (!data.mainTexture || data.mainTexture.width == 0 || data.mainTexture.height == 0)
        {
            RDBaseDllDummy.printesw(string.Format("{0}, {1}", name, data.mainTexture == null));
            if (data.mainTexture != null)
            {
                RDBaseDllDummy.printesw(string.Format("width: {0} || height: {1}", data.mainTexture.width, data.mainTexture.height));
            }
            return;
        }

        UpdateTexture();

        if (currentClip == null)
        {
            return;
        }

        // Unscaled delta is used, but time still stops while the game timescale is zero, unless
        // ignoreTimescale is set, and while paused.
        if ((Time.timeScale > 0 || ignoreTimescale) && !paused)
        {
            time += Time.unscaledDeltaTime;
        }
        // Example: 12 fps at time 0.5 s gives frame 6.
        clipFrame = Mathf.FloorToInt(fps * time);
       
        if(currentClip.type == AnimationType.Default || currentClip.type == AnimationType.LoopOnBeat)
        {
            // Fires once, on the first frame past the end while the previous frame was still
            // inside the clip. UpdateMesh then holds the last frame.
            if (clipFrame >= currentClip.frames.Length && lastClipFrame < currentClip.frames.Length && onAnimationCompleted != null)
            {
                onAnimationCompleted(this, currentClip);
            }
        }
        else if(currentClip.type == AnimationType.Loop)
        {
            float clipLength = currentClip.frames.Length * 1f / fps;
            if(time > clipLength)
            {
                int loopCount = currentClip.frames.Length - currentClip.loopStart;
                // Example: 8 frames, loopStart 2, 8 fps and time 1.25 s give frame 10; 10 - 8 = 2,
                // 2 % 6 = 2, plus 2 gives frame 4.
                clipFrame = ((clipFrame - currentClip.frames.Length) % loopCount) + currentClip.loopStart;
            }
        }
       
        if (clipFrame != lastClipFrame || currentClip != lastClip || isNewData)
        {
            if (onClipFrameUpdate != null)
            {
                // Fires once for each frame passed since the last update, capped at the final
                // frame; going from 3 to 6 reports 4, 5 and 6. When the frame wraps backwards,
                // none fire. At int.MaxValue, adding 1 wraps negative and Max keeps int.MaxValue,
                // so none fire then either.
                for (int i = Mathf.Max(lastClipFrame, lastClipFrame + 1); i <= Mathf.Min(clipFrame, currentClip.frames.Length - 1); i++)
                {
                    onClipFrameUpdate(this, currentClip, i);
                }
            }

            lastClipFrame = clipFrame;
            lastClip = currentClip;
            isNewData = false;
            UpdateMesh();
        }
    }

    private void UpdateTexture()
    {
        var doRenderer = renderMode == RenderMode.MeshRenderer ? renderer.material : rawImage.material;
        if (renderMode == RenderMode.RawImage)
        {
            rawImage.texture = data.mainTexture;
        }

        doRenderer.mainTexture = data.mainTexture;
        doRenderer.SetTexture(RDShaderProperties.GlowTexID, data.glowTexture);
        doRenderer.SetTexture(RDShaderProperties.OutlineTexID, data.outlineTexture);
    }

    public void UpdateMesh()
    {
        if (currentClip == null)
        {
            return;
        }

        // A negative start time gives a negative frame, and the old image stays until time reaches
        // zero.
        if (clipFrame < 0)
        {
            return;
        }
        
        UpdateTexture();
        Material doRenderer = renderMode == RenderMode.MeshRenderer ? renderer.material : rawImage.material;

        Texture tex = doRenderer.mainTexture;
        // Clamping keeps Default and LoopOnBeat clips on their last frame after they end.
        var frameToDisplay = Mathf.Min(clipFrame, currentClip.frames.Length - 1);
        int spriteFrame = currentClip.frames[frameToDisplay];
        var uvsIter = data.GetUVsForSheetFrame(spriteFrame);

        if (renderMode == RenderMode.MeshRenderer)
        {
            Mesh mesh = filter.mesh;

            var pivotPixels = currentClip.pivotOffset;
            // Example: a 32x32 sprite with pivot offset (8, 0) and a centered pivot gives (0.75,
            // 0.5). Corner (0, 0) then lands at (-24, -16) in pixels.
            Vector3 pivot = new Vector3(
                pivotPixels.x * 1f / data.spriteSize.x,
                pivotPixels.y * 1f / data.spriteSize.y);
            pivot += new Vector3(pivotX, pivotY);

            Vector3 pixelsScale = new Vector3(data.spriteSize.x, data.spriteSize.y, 1f);
            mesh.vertices = new[]
            {
                Vector3.Scale(new Vector3(0, 0, 0) - pivot, pixelsScale),
                Vector3.Scale(new Vector3(1, 0, 0) - pivot, pixelsScale),
                Vector3.Scale(new Vector3(0, 1, 0) - pivot, pixelsScale),
                Vector3.Scale(new Vector3(1, 1, 0) - pivot, pixelsScale),
            };
            mesh.RecalculateBounds();

            int[] indicies = new int[]
            {
                0, 3, 1,
                0, 2, 3
            };
            mesh.SetIndices(indicies, MeshTopology.Triangles, 0);
            mesh.colors = new[]
            {
                Color.white, Color.white, Color.white, Color.white,
            };
            mesh.SetUVs(0, uvsIter);

            // UV entries 0 and 3 serve as the opposite corners of the frame's bounds for the
            // shader.
            doRenderer.SetVector(RDShaderProperties.UVBoundsID, new Vector4(uvsIter[0].x, uvsIter[0].y, uvsIter[3].x, uvsIter[3].y));
        }
        else if (renderMode == RenderMode.RawImage)
        {
            // Offsets and size are turned from pixels into UV by texture size. Example: a 16-pixel
            // x offset on a 256-wide texture is 0.0625. The rect size comes from portraitSize, not
            // from the sprite size.
            float uvXOffset = currentClip.portraitOffset.x * 1f / tex.width;
            float uvYOffset = currentClip.portraitOffset.y * 1f / tex.height;
            float uvWidth = currentClip.portraitSize.x * 1f / tex.width;
            float uvHeight = currentClip.portraitSize.y * 1f / tex.height;
            rawImage.uvRect = new Rect(uvsIter[0].x + uvXOffset, uvsIter[0].y + uvYOffset, uvWidth, uvHeight);
        }
    }

    /// <summary>
    /// An unknown name logs an error and leaves the current clip playing.
    /// </summary>
    public void Play(string animationName, float timeStart = 0, float fps = -1)
    {
        if (!data.clips.TryGetValue(animationName, out var clip))
        {   
            Debug.LogError("Animation name not found: " + animationName);
            return;
        }

        Setup();

        currentClip = clip;
        // An fps of -1 means the clip's own fps, and negative rates are raised to 0.
        this.fps = fps == -1 ? currentClip.fps : fps;
        this.fps = Mathf.Max(0, this.fps);
        time = timeStart;
        clipFrame = clipFrame = Mathf.FloorToInt(this.fps * time);
        // Matching lastClipFrame to the start frame keeps LateUpdate from re-reporting it. The
        // callback below always reports frame 0, whatever the start time.
        lastClipFrame = clipFrame;
        UpdateMesh();
        
        if (onClipFrameUpdate != null)
        {
            onClipFrameUpdate(this, currentClip, 0);
        }
    }

    public void PlayFromClip(CustomAnimationClip clip, float speedMultiplier = 1, float customCrotchet = 0, float timeStart = 0)
    {
        bool isLoop = clip.type == AnimationType.LoopOnBeat;
        // LoopOnBeat clips and clips with no fps run in frames per beat, so speedMultiplier is
        // ignored for them. Example: the default 4 frames per beat with a 0.5 s crotchet gives 8
        // fps.
        bool feelCrotchetSpeed = isLoop || clip.fps <= 0;
        float fps = clip.fps <= 0 ? CustomAnimation.DefaultFramesPerBeat : clip.fps;
        float crotchet = customCrotchet > 0 ? customCrotchet : (conductor ? conductor.visualCrotchet : 0.6f);
        float animFPS = feelCrotchetSpeed ? fps / crotchet : fps * speedMultiplier;

        // A LoopOnBeat replay begins at loopStart: 2 frames at 8 fps adds 0.25 s.
        timeStart += isLoop ? clip.loopStart * 1f / animFPS : 0;

        Play(clip.name, timeStart, animFPS);
    }

    public void AttemptLoopOnBeat(float customCrotchet = 0)
    {
        // Restarts only once the last frame has been reached, so earlier calls leave the clip
        // running.
        if (clipFrame >= currentClip.frames.Length - 1)
        {
            PlayFromClip(currentClip, 1, customCrotchet);
        }
    }

    public void Pause()
    {
        // Only time stops. LateUpdate still refreshes textures and redraws on new data.
        paused = true;
    }

    public void Resume()
    {
        paused = false;
    }
}
