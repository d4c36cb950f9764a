/*
 * Hosts the simulated windows of a virtual window dance inside a UI canvas. Setup instantiates one
 * view prefab per window under viewContainer and hands each view its index. LateUpdate then keeps
 * every scalable panel at canvas size divided by PixelScaleMultiplier, scaled back up by the same
 * factor, so panel content is laid out at a lower resolution and drawn with larger pixels.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SimulateWDController : RDBase
{
[Header("Components")]
public RectTransform canvasRT;

public Image background;
public GraphicRaycaster graphicRaycaster;
public RectTransform[] scalablePanels;
public RectTransform viewContainer;
public GameObject virtualWindowPrefab;
public Shader viewShader;
public Camera camera;

[Header("Tweakables")]
public float PixelScaleMultiplier = 2;

[NonSerialized]
public VirtualWindowView[] views;

/// <summary>
/// Builds a new offset on every access: 2 left, 2 right, 12 top, 2 bottom.
/// </summary>
public RectOffset border => new RectOffset(2, 2, 12, 2);

public void Setup(int windowCount)
{
views = new VirtualWindowView[windowCount];
for (int i = 0; i < windowCount; i++)
{
GameObject go = Instantiate(virtualWindowPrefab, viewContainer);
// Each new view goes before all earlier ones, so view 0 ends up as the last sibling and is drawn
// above the others.
go.transform.SetAsFirstSibling();
go.name = $"VirtualWindow{i}";
VirtualWindowView view = go.GetComponent<VirtualWindowView>();
view.Setup(this, i);
views[i] = view;
}
}

void LateUpdate()
{
foreach (RectTransform transform in scalablePanels)
{
// For example, a 1920x1080 canvas with multiplier 2 gives 960x540 panels scaled by 2, which still
// cover the canvas.
transform.sizeDelta = canvasRT.sizeDelta / PixelScaleMultiplier;
transform.localScale = new Vector3(PixelScaleMultiplier, PixelScaleMultiplier, 1);
}
}
}
