using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class RDTransitionPiece : RDBase
{
    [System.NonSerialized] public tk2dSprite sprite;
    [System.NonSerialized] public int sheetStartPos;
    [System.NonSerialized] public int sheetEndPos;
    
    private Coroutine animateLinealCoroutine = null;

    public void SetSpriteSheet(string spriteSourceName)
    {
        sprite = GetComponent<tk2dSprite>();
        sheetStartPos = sheetEndPos = sprite.spriteId;
        // The current sprite name must contain '/', otherwise Remove throws.
        string sheetName = sprite.CurrentSprite.name.Remove(sprite.CurrentSprite.name.LastIndexOf('/'));
        int index = sheetStartPos + 1;
        do
        {
            // The index is incremented before it is tested, so the sprite right after the start is
            // taken as part of the sheet without a name check.
            index++;
        } while (index < sprite.Collection.spriteDefinitions.Length && sprite.Collection.spriteDefinitions[index].name.Contains(sheetName));
        sheetEndPos = index - 1;
    }

    /// <summary> Starts a coroutine that will linearly transitions the sprites associated to this piece. So the full duration is evenly split between the number of sprites</summary>
    public void AnimateLineal(float duration, float startDelay = 0f, bool reverse = false)
    {
        if (animateLinealCoroutine != null)
        {
            // Stops any running animation first, so two coroutines never step the same sprite.
            StopCoroutine(animateLinealCoroutine);
        }
        animateLinealCoroutine =  StartCoroutine(AnimateLinealInternal(duration, startDelay, reverse));
    }
    
    /// <summary>Coroutine</summary>
    public IEnumerator AnimateLinealInternal(float duration, float startDelay = 0f, bool reverse = false)
    {
        // Realtime waits ignore Time.timeScale.
        yield return new WaitForSecondsRealtime(startDelay);
        // For example, sprites 10 to 14 over 2s give 0.5s per step. Because there is a wait after
        // both the first and the last frame, the run lasts 2.5s.
        float timeToChangeSprite = duration / (sheetEndPos - sheetStartPos);
        
        // The problem (ooh mildly infuriating!) is that the last sprite is on top of the list but at the bottom, lol
        // so we need to start at the bottom and work backwards
        int startIndex = reverse ? sheetEndPos : sheetStartPos;
        int endIndex = reverse ? sheetStartPos : sheetEndPos;
        sprite.SetSprite(startIndex);
        yield return new WaitForSecondsRealtime(timeToChangeSprite);
        // Steps by one each time until endIndex is reached, so endIndex must be reachable from the
        // start sprite.
        do
        {
            int changeSheetTo = reverse ? sprite.spriteId - 1 : sprite.spriteId + 1;
            sprite.SetSprite(changeSheetTo);
            yield return new WaitForSecondsRealtime(timeToChangeSprite);
        } while (sprite.spriteId != endIndex);
    }
}
