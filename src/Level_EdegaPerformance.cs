/*
 * Lets level events work on single arms of a room's hand controller. GetArm resolves an arm from a
 * room number and a left/right flag. The other methods then show its button, move the arm or
 * button with an eased tween, play a hand animation or toggle nervousness. FlipDialog moves the
 * dialog portrait to the right or left.
 */
using System;
using DG.Tweening;
using RDTools;
using UnityEngine;

public class Level_EdegaPerformance : LevelBase
{
    public Level_EdegaPerformance(RDLevelEditor.RDLevelData data) : base(data)
    { }

    public RDArm GetArm(int room, bool leftArm) {
        // The game maps the room number to its hand controller.
        scrHandController controller = game.GetHandControllerFromInt(room);
        if (leftArm) {
            return controller.leftArm;
        } else {
            return controller.rightArm;
        }
    }

    // BUTTON
    public void ShowButton(int room, bool leftArm, bool show) {
        RDArm arm = GetArm(room, leftArm);
        arm.button.gameObject.SetActive(show);
        // A hidden button also stops following the arm; a shown one follows it again.
        arm.moveButtonWithArm = show;
    }
    public void MoveArmX(int room, bool leftArm, float x, float duration, string easeString) {
        // Enum.Parse throws if easeString is not an exact Ease member name.
        Ease ease = Enum.Parse<Ease>(easeString);
        RDArm arm = GetArm(room, leftArm);
        arm.SetVisible(true);
        // Any earlier tween on the arm is killed so two moves don't fight over the same position.
        arm.transform.DOKill();
        arm.transform.DOLocalMoveX(x, duration).SetEase(ease).Done();
    }
    public void MoveArmY(int room, bool leftArm, float y, float duration, string easeString) {
        Ease ease = Enum.Parse<Ease>(easeString);
        RDArm arm = GetArm(room, leftArm);
        arm.SetVisible(true);
        arm.transform.DOKill();
        arm.transform.DOLocalMoveY(y, duration).SetEase(ease).Done();

    }
    public void MoveButtonX(int room, bool leftArm, int x, float duration, string easeString) {
        Ease ease = Enum.Parse<Ease>(easeString);
        RDArm arm = GetArm(room, leftArm);
        arm.SetVisible(true);
        // The button has its own transform and tweens, separate from the arm's movement.
        arm.button.transform.DOKill();
        arm.button.transform.DOLocalMoveX(x, duration).SetEase(ease).Done();
    }
    public void MoveButtonY(int room, bool leftArm, int y, float duration, string easeString) {
        Ease ease = Enum.Parse<Ease>(easeString);
        RDArm arm = GetArm(room, leftArm);
        arm.SetVisible(true);
        arm.button.transform.DOKill();
        arm.button.transform.DOLocalMoveY(y, duration).SetEase(ease).Done();
    }

    public void PlayArmAnim(int room, bool leftArm, string anim) {
        RDArm arm = GetArm(room, leftArm);
        arm.hand.PlayAnim(anim);
    }
    public void ToggleNervous(int room, bool leftArm, bool on) {
        RDArm arm = GetArm(room, leftArm);
        arm.ToggleNervous(on);
    }

    public void FlipDialog(bool flip)
    {
        game.ink.SetPortraitSide(flip ? RDInk.PortraitSide.Right : RDInk.PortraitSide.Left);
    }
}
