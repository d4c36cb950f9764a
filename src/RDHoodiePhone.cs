/*
 * Drives a phone prop with a weather icon, a stream view that mirrors one room's render texture,
 * and a hand whose finger presses toward its reflection. Update shows the target room's render
 * texture while that room's camera is enabled, and blanks the view to black otherwise. Each
 * tweening method first kills its own previous tween, so a new call overrides an unfinished one. A
 * zero duration sets the end state at once instead of tweening.
 */
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

public class RDHoodiePhone : RDBase
{
	const int fingerToReflectionDistance = 6;
	
	[Header ("Weather")]
	public SpriteRenderer weatherSprite;
	public Sprite weatherSun;
	public Sprite weatherStorm;
	[Header ("Stream")]
	public int streamRoomTarget;
	public RectTransform streamPivot;
	public RawImage streamImage;
	public Image streamUIImage;
	Tween streamUITween;
	[Header ("Hand")]
	public Transform handPivot;
	public Transform handFinger;
	public Transform handReflection;
	Tween handTween;
	Tween fingerTween;
	Tween reflectionTween;
	
	void Update()
	{
		if (game == null || game.rooms == null) return;
		
		RDRoom streamRoom = game.rooms[streamRoomTarget];
		if (streamRoom.camera.enabled)
		{
			streamImage.texture = streamRoom.renderTexture;
			// Point filtering samples the nearest texel, so the mirrored room is not smoothed when
			// scaled.
			streamImage.texture.filterMode = FilterMode.Point;
			streamImage.color = Color.white;
		}
		else
		{
			streamImage.texture = null;
			// A null texture with black tint shows a solid black screen while the room's camera is
			// off.
			streamImage.color = Color.black;
		}
	}
	
	public void SetWeather(bool sunny) => weatherSprite.sprite = sunny ? weatherSun : weatherStorm;
	public void ToggleStream(bool show) => streamPivot.gameObject.SetActive(show);
	public void ToggleStreamUI(bool show, float dur)
	{
		streamUITween?.Kill();
		float endAlpha = show ? 1f : 0f;
		// Only the alpha changes; the image keeps its current RGB.
		if (dur != 0f)
			streamUITween = streamUIImage.DOColor(streamUIImage.color.WithAlpha(endAlpha), dur);
        else
			streamUIImage.color = streamUIImage.color.WithAlpha(endAlpha);
	}
	public void MoveHand(Vector2 pos, float dur, Ease ease)
	{
		handTween?.Kill();
		if (dur != 0f)
			handTween = handPivot.DOLocalMove(pos, dur).SetEase(ease);
        else
			handPivot.LocalMoveXY(pos.x, pos.y);
	}
	public void ToggleHandPress(bool pressing, float dur, Ease ease)
	{
		fingerTween?.Kill();
		reflectionTween?.Kill();
		// Pressing sends the finger to local x -6 and the reflection to +6, in opposite
		// directions; releasing returns both to 0.
		int pressedXPos = pressing ? -fingerToReflectionDistance : 0;
		int reflectionPressedXPos = pressing ? fingerToReflectionDistance : 0;
		if (dur != 0f)
		{
			fingerTween = handFinger.DOLocalMoveX(pressedXPos, dur).SetEase(ease);
			reflectionTween = handReflection.DOLocalMoveX(reflectionPressedXPos, dur).SetEase(ease);
		}
		else
		{
			handFinger.LocalMoveX(pressedXPos);
			handReflection.LocalMoveX(reflectionPressedXPos);
		}
	}
}
