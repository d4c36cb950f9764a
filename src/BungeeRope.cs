/*
 * Bobs the rope endlessly between local y -2 and 2, then initializes the spotlight controller
 * before requesting subdivision 0.
 */
using UnityEngine;
using DG.Tweening;

public class BungeeRope : RDBase
{
    public SubdivisionSpotlightController lightsController;
    public Transform rope;

    void Awake() {
        rope.localPosition = Vector2.down * 2f;
        rope.DOLocalMoveY(2f, 1f)
            .SetEase(Ease.InOutSine)
            .SetLoops(-1, LoopType.Yoyo);

        lightsController.Init();
        lightsController.DoSubdiv(0, 0f);
    }
}
