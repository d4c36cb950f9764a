/*
 * Breaks a captured frame of a room into falling shards. Shatter copies the room's render texture
 * into every shard material, then gives each shard a delayed jump and spin whose timing and height
 * depend on its position. The first call records each shard's resting position; later calls stop
 * the running tweens and restore the shards from those positions before animating again.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class ShatteredGlass : MonoBehaviour
{
    [HideInInspector]
    public List<MeshRenderer> shards;
    public List<Vector3> shardPositions;

    bool shattered = false;

    public void Shatter(RDRoom room) {
        gameObject.SetActive(true);

        RenderTexture renderTexture = room.renderTexture;
        Texture2D screenshot = new Texture2D(renderTexture.width, renderTexture.height, renderTexture.graphicsFormat, UnityEngine.Experimental.Rendering.TextureCreationFlags.None);
        Graphics.CopyTexture(room.renderTexture, screenshot);

        ApplyTexture(screenshot);

        System.Random rnd = new System.Random();

        int n = 0;
        foreach(var shard in shards) {
            var tr = shard.transform;
             if(!shattered) {
                shardPositions.Add(tr.localPosition);
            } else {
                // Stops the previous tweens without completing them, so the restore below takes
                // effect.
                tr.DOKill(false);

                tr.localPosition = shardPositions[n];
                tr.localRotation = Quaternion.identity;
                shard.material.color = Color.white;
            }

            // A shard at (352, 99) gives maxDist 1, so its jump and spin start 0.2s late.
            float maxDist = Vector2.Distance(tr.localPosition - new Vector3(176f, 99f), Vector3.zero) / 176f;
            // This is 0 at x 176 and 1 at x 0 or 352; for example, x 264 gives 0.5, which lowers
            // the jump height and widens the random part of the duration.
            float yDist = Mathf.Abs((tr.localPosition.x - 176f) / 352f * 2f);

            Vector3 p0 = tr.localPosition + new Vector3(yDist * 0.25f, -325 + rnd.Next(0,100));
            Vector3 p1 = new Vector3(rnd.Next(-720,720),rnd.Next(-720,720),rnd.Next(-720,720));

            float max = (float)(rnd.NextDouble()*yDist * 1f);

            float duration = 0.75f + max;
            float rotationDelay = maxDist * 0.2f;

            Material cachedMaterial = shard.material;
            tr.DOLocalJump(
                p0,
                tr.localPosition.y + rnd.Next(5, 20) + ((1f - yDist)*40f), 1,
                duration)
            .SetEase(Ease.Linear)
            .SetDelay(rotationDelay);

            tr.DOLocalRotate(
                p1,
                duration, RotateMode.Fast)
            .SetRelative()
            .SetEase(Ease.Linear)
             .SetDelay(rotationDelay)
             .OnUpdate(() => {
                // Upright shards (dot -1) stay white and fully inverted ones (dot 1) darken to
                // half gray, since Lerp clamps its factor.
                float dot = Vector3.Dot(tr.up, Vector3.down);
                float col = Mathf.Lerp(1f, 0.5f, dot);
                cachedMaterial.color = new Color(col, col, col);
             });

            rnd.Next();

            n++;
        }

        shattered = true;
    }

    public void ApplyTexture(Texture texture) {
        foreach(var shard in shards) {
            shard.material.mainTexture = texture;
        }
    }
}
