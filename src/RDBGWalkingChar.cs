/*
 * Sends a background character across the screen on each StartRunning call. Awake caches the
 * scrChar component, resets it to its neutral expression and caches the transform. StartRunning
 * picks a random direction and chooses or mirrors a run animation to match it. It then places the
 * character at one endpoint and tweens it linearly to the other while rotating it, calling the
 * caller's callback when the move ends. eligibleToWalk lets a caller check the dontAppear flag and
 * the unlock level's cleared state before choosing this character.
 */
using System;
using UnityEngine;
using DG.Tweening;

public class RDBGWalkingChar : MonoBehaviour
{
    public Level unlockLevel;
    public float speed;
    public float rotation;
    public bool bird;
    public string runRightAnimName;
    public string runLeftAnimName;

    scrChar character;
    Transform charTrans;
    const float endpointLeftX = -30f;
    const float endpointRightX = 390f;
    
    public bool dontAppear;
    
    bool hasLeftRunAnim => !RDUtils.IsNullOrEmpty(runLeftAnimName);
    bool hasRightRunAnim => !RDUtils.IsNullOrEmpty(runRightAnimName);
    /// <summary>
    /// Duration falls as speed rises; for example, a speed of 3 gives 5 seconds for both the move
    /// and the rotation.
    /// </summary>
    public float walkingDuration => 15f / speed;
    public bool eligibleToWalk => !dontAppear && ((unlockLevel == Level.none) || (Persistence.GetLevelClearedByAnySlot(unlockLevel)));
    
    void Awake()
    {
        character = GetComponent<scrChar>();
        character.Setup(character.character, "neutral");
        charTrans = transform;
    }
    
    public void StartRunning(TweenCallback onComplete)
    {
        // When last is true the run goes left to right, from endpointLeftX to endpointRightX;
        // otherwise it goes the other way.
        bool last = UnityEngine.Random.Range(0, 2) == 1;
        
        float scaleMult = 1f;
        
        if (hasRightRunAnim)
        {
            if (hasLeftRunAnim)
                character.PlayExpression(last ? runRightAnimName : runLeftAnimName);
            else
            {
                character.PlayExpression(runRightAnimName);
                // With only a right-facing animation, the sprite is mirrored with scale -1 when it
                // runs leftward.
                scaleMult = last ? 1 : -1;
            }
        }
        else
        {
            character.PlayExpression(runLeftAnimName);
            // This branch also runs when neither name is set, and it then plays the empty left
            // name.
            scaleMult = last ? -1 : 1;
        }
        
        charTrans.ScaleX(scaleMult);
        charTrans.MoveX(last ? endpointLeftX : endpointRightX);
        // The integer Range excludes its upper bound, so the offset is -10 to 2, and birds are
        // lifted a further 65 units.
        charTrans.LocalMoveY(UnityEngine.Random.Range(-10, 3) + (bird ? 65 : 0));
        charTrans.Rotate(Vector3.zero);

        charTrans.DOMoveX(last ? endpointRightX : endpointLeftX, walkingDuration)
            .SetEase(Ease.Linear)
            .OnComplete(onComplete);
        
        // LocalAxisAdd adds to the current angle, so a rightward run turns by -rotation over the
        // whole walk.
        charTrans.DORotate(new Vector3(0, 0, (last ? -1 : 1) * rotation), walkingDuration, RotateMode.LocalAxisAdd).SetEase(Ease.Linear);
    }
}
