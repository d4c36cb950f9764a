/*
 * Produces an infinite zoom effect. The first room's camera renders into a double-resolution
 * texture that is shown on seven nested quads, each a factor smaller than the previous one and
 * shifted down. Each frame, Update lays the quads out again, scales the pivot along the curve from
 * 1 up to factor, and then advances time, so one cycle zooms by exactly one nesting level. With
 * beatSynced, OnBeat resets time and the curve is read without wrapping. EnableEffect switches the
 * room camera between the effect texture and its normal target.
 */
using System;
using UnityEngine;

public class RDGarveRixArmy : InvisibleEntity
{
    private const float StartingZ = 10f;
    /// <summary>
    /// Number of nested quads, and the length of mQuads.
    /// </summary>
    private const int Levels = 7;
    public float factor = 4f;
    public float speed = 1f;
    public float borderOffset = 1f;
    public float time;
    public GameObject quadPrefab;
    public Transform zoom;
    public Transform pivot;
    public Transform quadsContainer;
    public AnimationCurve curve;
    public Camera newFrontCam;
    public bool beatSynced;

    private RenderTexture mTexture;
    private GameObject[] mQuads = new GameObject[Levels];
    private Vector2 mResolution;

    public override void Awake()
    {
        base.Awake();

        mResolution = new Vector2(RDBase.Vfx.RDWidth, RDBase.Vfx.RDHeight);
        // Renders at twice the base resolution with point filtering, which keeps pixels sharp when
        // inner quads are magnified by the zoom.
        mTexture = new RenderTexture((int)mResolution.x * 2, (int)mResolution.y * 2, 16, RenderTextureFormat.ARGB32);
        mTexture.antiAliasing = 1;
        mTexture.filterMode = FilterMode.Point;
        mTexture.name = "GarveRixArmy";

        EnableEffect(true);

        gameObject.tag = "Beat";
        transform.position = new Vector3(mResolution.x / 2, mResolution.y / 2, StartingZ);
        transform.localScale = Vector3.one;

        for (int i = 0; i < Levels; i++)
        {
            GameObject newQuad = Instantiate(quadPrefab);
            newQuad.SetActive(true);
            newQuad.name = "Quad " + i;

            var newQuadTransform = newQuad.transform;
            newQuadTransform.parent = quadsContainer;

            var quadRenderer = newQuad.GetComponent<Renderer>();
            // material, unlike sharedMaterial, gives each quad its own material instance, and
            // every instance samples the same render texture.
            quadRenderer.material.mainTexture = mTexture;

            newQuad.layer = GC.InfiniteZoomLayer;

            mQuads[i] = newQuad;
        }
        
        PositionObjects();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        // Frees the GPU resources of the texture created in Awake.
        mTexture.Release();
    }

    private void Update()
    {
        PositionObjects();
        ZoomIn();
    }

    private void PositionObjects()
    {
        // spaceUsed is the margin on each side when a quad shrinks by factor. With factor 4 and
        // borderOffset 1 it is 0.375: quad 0 sits at offset 0, quad 1 at -0.375 with scale 0.25,
        // and quad 2 at -0.46875.
        var spaceUsed = (1 - 1 / factor) / 2;
        var currentScale = 1f;
        var currentOffset = 0f;

        for (float i = 0; i < Levels; i++)
        {
            var currentT = mQuads[(int)i].transform;
            currentT.localPosition = new Vector3(0, -currentOffset, -i);

            var scale = 1f / Mathf.Pow(factor, i);
            // Scales below 0.001 are flattened to zero; with factor 4 that starts at i = 5, since
            // 1/1024 is below the limit.
            if (scale < 0.001f) scale = 0f;
            currentT.localScale = Proportional2DScale(scale);

            currentScale = scale;
            currentOffset += currentScale * spaceUsed * borderOffset;
        }

        float z;
        
        // z runs from 1 at curve value 0 to factor at curve value 1. Without beat sync, time % 1
        // repeats the zoom every 1/speed seconds.
        if(!beatSynced)
            z = curve.Evaluate(time % 1) * (factor - 1) + 1;
        else
            z = curve.Evaluate(time) * (factor - 1) + 1;
        
        pivot.localScale = Proportional2DScale(z);
        
        pivot.localPosition = new Vector3(0, -mResolution.y / 2 * borderOffset, 0);
        
        quadsContainer.localPosition = -pivot.localPosition;
        // Scaling the container to the resolution turns the unit-based quad offsets above into
        // pixel units.
        quadsContainer.localScale = new Vector3(mResolution.x, mResolution.y, 1);
    }

    private void ZoomIn()
    {
        time += Time.deltaTime * speed;
    }

    public override void OnBeat()
    {
        // Restarts the zoom cycle on each beat.
        if (beatSynced) time = 0;
    }

    /// <summary>
    /// When disabled, the room camera goes back to its own renderTexture. In multi-room levels the
    /// room's render quad is hidden while the effect is on; otherwise the HUD camera clears to a
    /// solid colour while on and to depth only while off.
    /// </summary>
    public void EnableEffect(bool enabled)
    {
        newFrontCam.enabled = enabled;

        var isMultiRoom = game.currentLevel.multiroom;

        var room = game.rooms[0];
        var cam = room.camera;
        cam.targetTexture = enabled ? mTexture : room.renderTexture;
        cam.clearFlags = CameraClearFlags.SolidColor;
        cam.backgroundColor = Color.clear;

        var hudCam = gm.hudCamera;
        hudCam.backgroundColor = mainCamera.backgroundColor;
        
        if (isMultiRoom)
        {
            room.renderQuad.SetActive(!enabled);
        }
        else
        {
            hudCam.clearFlags = enabled ? CameraClearFlags.SolidColor : CameraClearFlags.Depth;
        }
    }

    private Vector3 Vector3ZeroWithZ(float z)
    {
        return new Vector3(0, 0, z);
    }

    private Vector3 Proportional2DScale(float scale)
    {
        return new Vector3(scale, scale, 1);
    }

    /// <summary>
    /// Freezes the effect on the first, full-size quad. Because the component is disabled, Update
    /// stops, so time and layout stay as they are left here.
    /// </summary>
    public void JustShowASimpleScreen()
    {
        //this disable all the other quads
        var i = 0;
        foreach (var quad in mQuads)
        {
            if (i > 0) quad.SetActive(false);
            i++;
        }
        
        //this is already done in other functions, but this sets the rendering queue
        var hudCam = gm.hudCamera;
        hudCam.depth = 0.9f;
        hudCam.clearFlags = CameraClearFlags.Depth;
        hudCam.backgroundColor = Color.black;
        
        newFrontCam.clearFlags = CameraClearFlags.SolidColor;
        newFrontCam.backgroundColor = Color.black;
        
        //make pivot scale 1x
        pivot.localScale = Vector3.one;

        //disable script
        enabled = false;
    }
}
