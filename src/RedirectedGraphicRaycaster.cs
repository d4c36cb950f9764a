/*
 * Forwards UI raycasts that hit a rectangle on one canvas to another GraphicRaycaster, as if the
 * pointer were at the matching spot on the target's screen or render texture. Awake resolves both
 * canvas cameras. OnEnable can disable the target so it is only reached through this component.
 * Raycast converts the pointer to normalized coordinates inside the source rect, scales them to
 * the target size, swaps them into the event for the target's raycast, and then restores the
 * original positions.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RedirectedGraphicRaycaster : GraphicRaycaster
{
public RectTransform sourceRect;
public GraphicRaycaster targetRaycaster;
public bool overrideTarget = true;
private Camera sourceCam;
private Camera targetCam;

protected override void Awake()
{
base.Awake();

// When no source is assigned, this component's own RectTransform is used.
if (sourceRect == null)
{
sourceRect = transform as RectTransform;
}

// The source camera comes from the nearest parent Canvas, and the target camera from a Canvas on
// the target raycaster's own object.
sourceCam = sourceRect.GetComponentInParent<Canvas>().worldCamera;
targetCam = targetRaycaster.GetComponent<Canvas>().worldCamera;
}

protected override void OnEnable()
{
base.OnEnable();
if (overrideTarget)
{
// With the target disabled, the event system no longer raycasts it directly with unmapped pointer
// positions.
targetRaycaster.enabled = false;
}
}

public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
{
Rect sourceScreenRect = RectTransformToScreenSpace(sourceRect, sourceCam);
// Pointers outside the source rect add no results.
if (!sourceScreenRect.Contains(eventData.position)) return;

// For example, a source rect at (100, 50) sized 400x300 with the pointer at (300, 200) gives (0.5,
// 0.5). With a 1920x1080 target texture that becomes (960, 540).
Vector2 normalizedPosition = Rect.PointToNormalized(sourceScreenRect, eventData.position);
Vector2 targetScreenDimensions = targetCam.targetTexture != null
? new Vector2(targetCam.targetTexture.width, targetCam.targetTexture.height)
: new Vector2(Screen.width, Screen.height);
Vector2 targetScreenSpace = normalizedPosition * targetScreenDimensions;
Vector2 originalPosition = eventData.position;
Vector2 originalPressPosition = eventData.pressPosition;
// pressPosition is remapped too and both values are restored afterwards, so later raycasters and
// handlers see the real pointer.
eventData.position = targetScreenSpace;
eventData.pressPosition = targetScreenSpace;
targetRaycaster.Raycast(eventData, resultAppendList);
eventData.position = originalPosition;
eventData.pressPosition = originalPressPosition;
}

/// <summary>
/// GetWorldCorners returns the corners clockwise from the bottom-left. The rect spans from corner 0
/// (bottom-left) to corner 2 (top-right) in screen pixels.
/// </summary>
public static Rect RectTransformToScreenSpace(RectTransform transform, Camera cam)
{
Vector3[] worldCorners = new Vector3[4];
Vector3[] screenCorners = new Vector3[4];
transform.GetWorldCorners(worldCorners);
for (int i = 0; i < 4; i++)
{
screenCorners[i] = cam.WorldToScreenPoint(worldCorners[i]);
}
return new Rect(screenCorners[0].x, screenCorners[0].y,
screenCorners[2].x - screenCorners[0].x,
screenCorners[2].y - screenCorners[0].y);
}
}
