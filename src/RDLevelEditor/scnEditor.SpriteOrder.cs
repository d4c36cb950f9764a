/*
 * Reorders sprites within a room, mirroring row ordering. MoveSpriteVertically finds the nearest
 * same-room sprite in the chosen direction. SwapSpritePositions then swaps the two entries in
 * spritesData and eventControls_sprites and sets the row field of their events to the new indices.
 * Selection is kept in selectedSprite, a string, so no selected index changes here.
 */
using System;
using UnityEngine;

namespace RDLevelEditor
{
    public partial class scnEditor
    {
        public bool MoveSpriteVertically(LevelEvent_MakeSprite sprite, VerticalDirection direction)
        {
            using (new SaveStateScope())
            {
                // Returns false when no sprite is selected; the sprite to move is passed in
                // separately.
                if (String.IsNullOrEmpty(selectedSprite))
                {
                    printe("no row was selected");
                    return false;
                }
                int selectedRow = spritesData.IndexOf(sprite);
                LevelEvent_MakeSprite rowToSwap = null;
                if (direction == VerticalDirection.Down)
                {
                    // Sprites of other rooms are skipped. With rooms [1, 0, 1], the sprite at
                    // index 0 moving down swaps with index 2.
                    for (int i = selectedRow + 1; i < spritesData.Count; i++)
                    {
                        LevelEvent_MakeSprite loopSprite = spritesData[i];
                        if (loopSprite.room == sprite.room)
                        {
                            rowToSwap = loopSprite;
                            break;
                        }
                    }
                }
                else
                {
                    for (int i = selectedRow - 1; i >= 0; i--)
                    {
                        LevelEvent_MakeSprite loopSprite = spritesData[i];
                        if (loopSprite.room == sprite.room)
                        {
                            rowToSwap = loopSprite;
                            break;
                        }
                    }
                }
                // Returning false here is what ends MoveSprite's repeat loop at the top or bottom.
                if (rowToSwap == null)
                {
                    printe("Can't move further in the " + direction.ToString() + " direction.");
                    return false;
                }
                printe("SpriteToSwap: " + rowToSwap.filename);
                SwapSpritePositions(sprite, rowToSwap);
                return true;
            }
        }

        public void SwapSpritePositions(LevelEvent_MakeSprite a, LevelEvent_MakeSprite b)
        {
            int indexSprite1 = spritesData.IndexOf(a);
            int indexSprite2 = spritesData.IndexOf(b);
            spritesData[indexSprite1] = b;
            spritesData[indexSprite2] = a;
            // The per-sprite control lists move along with their data, so both stay indexed alike
            // and each event's row matches its list.
            var tempEventControl = eventControls_sprites[indexSprite1];
            eventControls_sprites[indexSprite1] = eventControls_sprites[indexSprite2];
            eventControls_sprites[indexSprite2] = tempEventControl;
            foreach (LevelEventControl_Base control in eventControls_sprites[indexSprite1])
            {
                control.levelEvent.row = indexSprite1;
                control.UpdateUI();
            }
            foreach (LevelEventControl_Base control in eventControls_sprites[indexSprite2])
            {
                control.levelEvent.row = indexSprite2;
                control.UpdateUI();
            }
            tabSection_sprites.UpdateUI();
        }
    }
}
