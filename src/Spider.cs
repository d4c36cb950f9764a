/*
 * Lowers or raises one of two spiders between set heights with configurable eases; both spiders
 * start at maxHeight.
 */
using UnityEngine;
using DG.Tweening;

public class Spider : RDBase
{
    public Transform smallSpiderTrans, bigSpiderTrans;
    public Transform handTrans;
    public float minHeight, maxHeight;
    public float animationDuration;
    public Ease lowerEase, raiseEase;

    scrExecuteOnUpdate handMovement;

    void Awake()
    {
        smallSpiderTrans.LocalMoveY(maxHeight);
        bigSpiderTrans.LocalMoveY(maxHeight);

        // The registered callback resets the hand's world rotation to identity, cancelling any
        // rotation inherited from its parents.
        handMovement = scrExecuteOnUpdate.Add(() =>
        {
            handTrans.rotation = Quaternion.identity;
        });
    }

    public void Lower(bool bigSpider)
    {
        Transform trans = bigSpider ? bigSpiderTrans : smallSpiderTrans;

        // Kills the spider's running move, so a lower and a raise never tween the same transform
        // at once.
        trans.DOKill();

        trans.DOLocalMoveY(minHeight, animationDuration).SetEase(lowerEase);
    }

    public void Raise(bool bigSpider)
    {
        Transform trans = bigSpider ? bigSpiderTrans : smallSpiderTrans;

        trans.DOKill();

        trans.DOLocalMoveY(maxHeight, animationDuration).SetEase(raiseEase);
    }
}
