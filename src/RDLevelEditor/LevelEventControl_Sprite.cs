/*
 * Draws a sprite event's timeline block: it places it by its sprite target and sets its icon. For
 * Tint events it also colours the icon by the tint and shows a second icon for the border style.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class LevelEventControl_Sprite : LevelEventControl_Base
    {
        public Image icon, iconSecondary;
        public Text label;

        public override void UpdateUIInternal()
        {
            base.UpdateUIInternal();
            SetPosWithSpriteTarget();
            icon.sprite = iconSprite;

            if (levelEvent is LevelEvent_Tint)
            {
                LevelEvent_Tint eventTint = levelEvent as LevelEvent_Tint;
                Color tintColor = Color.white;
                if (eventTint.tint == true)
                {
                    tintColor = eventTint.tintColor.ToColor();
                }
                // Adds the missing alpha to each channel, so lower alpha pushes the colour toward
                // white; for example red (1, 0, 0) at alpha 0.25 becomes (1.75, 0.75, 0.75) with
                // full alpha.
                Color tintColor_nohue = new Color(
                    r: tintColor.r + (1 - tintColor.a),
                    g: tintColor.g + (1 - tintColor.a),
                    b: tintColor.b + (1 - tintColor.a),
                    a: 1f
                    );

                icon.color = tintColor_nohue;
                if(eventTint.border != null)
                {
                    iconSecondary.color = eventTint.borderColor.ToColor();
                    // Builds the border icon name from the event name plus "_Glow" for a glow
                    // border and "_Outline" for any other border value.
                    iconSecondary.sprite = GetIconFromName(
                        levelEventName: levelEvent.name + (eventTint.border == BorderType.Glow ? "_Glow" : "_Outline"),
                        tryGetPrimary: false
                        ); //side effect: needs to load these sprites in level editor once
                }

                // The border icon shows only when a border is set and is not NoBorder.
                iconSecondary.gameObject.SetActive(eventTint.border != null && eventTint.border != BorderType.NoBorder);
            }
            else
            {
                icon.color = Color.white;
            }



        }

        void Update()
        {
        }
    }
}
