/*
 * Fills one leaderboard row from a ScoreEntry. For the player's own row it also turns on the
 * highlight images and allows a timed flash of the row's text, which PlayBlink starts and
 * LateUpdate runs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RhythmWeightlifter
{
    public class ScoreEntryCell : RDBase
    {
        public Image background;
        public Text rank;
        public Image icon;
        public Text initials;
        public Text score;
        public Image foreground;

        bool isPlayer;
        float blinkingTime;

        public void Setup(bool isPlayer, int rank, ScoreEntry scoreEntry)
        {
            this.rank.text = $"{rank}.";
            this.icon.sprite = Resources.Load<Sprite>($"RWL_icon_{scoreEntry.character}");
            this.initials.text = RDString.Get(scoreEntry.initialsKey);
            this.score.text = scoreEntry.score.ToString();
            this.isPlayer = isPlayer;
            if(isPlayer)
            {
                this.background.enabled = true;
                this.background.rectTransform.SizeDeltaY(0);
                this.foreground.enabled = true;
            }
        }

        public void PlayBlink()
        {
            // LateUpdate counts this down by unscaled time, so the flash lasts 4.5 s. It has no
            // effect unless Setup marked this row as the player's.
            blinkingTime = 4.5f;
        }

        void LateUpdate()
        {
            if(isPlayer && blinkingTime > 0)
            {
                // The colour switches every 0.125 s of unscaled time, so the flash still runs when
                // Time.timeScale is zero.
                rank.color = initials.color = score.color = Time.unscaledTime % 0.25f < 0.125 ? Color.black : RXUtils.HexToColor("7C7AF7");
                blinkingTime -= Time.unscaledDeltaTime;
            }
        }
    }
}
