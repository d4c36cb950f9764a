/*
 * One end of a two-ended barbell. Lift raises y by an amount divided by CurrentWeight and records
 * the time of the hit. Each frame, Update sinks y, plays a wobble sound and sets Inconsistency if
 * no new hit arrives in time, and then writes the position into the shared rod line. Setup must
 * run before any y assignment or Update, because both read barbell and otherWeight. Toggle and the
 * collar methods animate the plates with DOTween, and CalculateConsistency turns the recorded hit
 * times into a score.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace RhythmWeightlifter
{
    [Serializable]
    public class Weight
    {
        private static scnRhythmWeightlifter gameInstance => scnRhythmWeightlifter.gameInstance;

        /// <summary>
        /// Lift sets the grace period to the last interval times this value. For example, hits 0.5
        /// s apart allow 0.75 s before Update flags inconsistency.
        /// </summary>
        private const float intervalWaitMultiplierThreshold = 1.5f;

        private bool IsP1Weight => this == barbell.p1Weight;

        public Transform point;
        public Transform sprite;
        public GameObject[] weights;
        public Transform weightsContainer;
        public float showXPos;
        public float hideXPos;
        public Text text;

        public float collarInnerDefaultXPos;
        public Transform collarInner;
        public Transform collarOuter;

        [NonSerialized]
        public List<float> hitTimes;

        [NonSerialized]
        public float hitTimer;

        [NonSerialized]
        public bool showing;

        float lastY;
        [NonSerialized]
        Barbell barbell;
        /// <summary>
        /// Setup assigns the opposite end of the bar. UpdateSprites and CalculateConsistency read
        /// its position and hits.
        /// </summary>
        Weight otherWeight;

        float _y;
        public float y
        {
            get
            {
                return _y;
            }
            // Keeps the previous value in lastY for ShouldUpdate, clamps y to the range minY to
            // maxY + 1, and moves both point and sprite to it.
            set
            {
                lastY = y;
                _y = Mathf.Clamp(value, barbell.minY, barbell.maxY + 1);
                Position = Position.WithY(_y);
                if(!text.gameObject.activeSelf) return;
                gameInstance.CheckGameplayTextsFade();
            }
        }
        public Vector3 Position
        {
            get { return point.localPosition; }
            set
            {
                point.localPosition = value;
                sprite.localPosition = value;
            }
        }
        int _currentWeight;
        /// <summary>
        /// The value is 1-based: weight n shows only weights[n-1], and 0 hides them all. Assigning
        /// the current value returns early and leaves the objects untouched.
        /// </summary>
        public int CurrentWeight
        {
            get
            {
                return _currentWeight;
            }
            set
            {
                if(_currentWeight == value) return;
                _currentWeight = value;
                for(int i = 0; i < weights.Length; i++)
                {
                    weights[i].SetActive(i == _currentWeight - 1);
                }
            }
        }
        bool _inconsistency;
        public bool Inconsistency
        {
            get
            {
                return _inconsistency;
            }
            set
            {
                if(_inconsistency == value) return;
                _inconsistency = value;
            }
        }

        /// <summary>
        /// lastY changes only in the y setter, so this stays true until y is assigned again.
        /// </summary>
        public bool ShouldUpdate => lastY != y;

        public void Setup(Barbell barbell, bool p1)
        {
            this.barbell = barbell;
            this.otherWeight = p1 ? barbell.p2Weight : barbell.p1Weight;
            hitTimes = new List<float>();
        }

        /// <summary>
        /// Assigning y here also sets lastY, so ShouldUpdate reflects the reset.
        /// </summary>
        public void Reset(float minY)
        {
            y = minY;
            Inconsistency = false;
            hitTimes = new List<float>();
        }

        public void Update(bool levelWin)
        {
            if(y > barbell.minY)
            {
                float minRedValue = barbell.additiveWeight * 10f;
                // Below 60 the multiplier falls linearly from 2.5. For example, additiveWeight 3
                // gives minRedValue 30 and a multiplier of 1.75. At 60 and above the multiplier is
                // 1.
                float weightMultiplier = minRedValue < 60f ? -0.025f * minRedValue + 2.5f : 1f;
                
                // A won level divides by 25 instead of 5000, so the weight sinks 200 times faster.
                float time = levelWin ? 25f : 5000f;
                float additiveAmmount = 
                    (barbell.additiveWeight * 255f / time) * 0.8f 
                        * Time.deltaTime / 16f;
                // An inconsistent weight that has not won sinks 12 × weightMultiplier times
                // faster, for example 21 times at multiplier 1.75.
                additiveAmmount =
                    (Inconsistency && !levelWin ? (12f * weightMultiplier) : 1f) 
                        * (additiveAmmount / 305f)
                        * barbell.yDistance
                        * 1000f;
                y -= additiveAmmount;
                // On reaching the floor, the weight clears its hit history and inconsistency and
                // plays its side's drop sound.
                if(y <= barbell.minY)
                {
                    Inconsistency = false;
                    hitTimes = new List<float>();
                    AudioSource audioSource = IsP1Weight ? gameInstance.dropP1 : gameInstance.dropP2;
                    audioSource.Play();
                    if(IsP1Weight) barbell.p1AltSound = false;
                    else barbell.p2AltSound = false;
                }
            }
            // A hit interval exists only once there are two hits. When the timer runs out, the
            // wobble sound plays once and Inconsistency becomes true.
            if(hitTimes.Count > 1 && !levelWin)
            {
                if(hitTimer > 0)
                {
                    hitTimer -= Time.deltaTime;
                }
                else
                {
                    if(!Inconsistency)
                    {
                        AudioSource audioSource = IsP1Weight ? gameInstance.wobbleHigh : gameInstance.wobbleLow;
                        audioSource.Play();
                        Inconsistency = true;
                    }
                }
            }
            
            // The rod's first point follows the P1 weight and its second point follows the P2
            // weight.
            int index = this == barbell.p1Weight ? 0 : 1;
            barbell.weightRod.SetPosition(index, Position);

            UpdateSprites();
        }

        public void Lift()
        {
            // The base step is 0.5/3.05 of the bar's travel. Infinite mode scales it by 220/bpm,
            // so it doubles at 110 bpm. Dividing by CurrentWeight halves it at weight 2.
            float ammount = 0.5f / 3.05f * barbell.yDistance;
            if(gameInstance.isInfiniteMode)
            {
                ammount *= 220f / gameInstance.infiniteModeEffectiveBpm;
            }
            ammount /= CurrentWeight;
            y += ammount;
            // Inserting at the front keeps hitTimes in newest-first order.
            hitTimes.Insert(0, Time.time);
            if(hitTimes.Count > 1)
            {
                hitTimer = (hitTimes[0] - hitTimes[1]) * intervalWaitMultiplierThreshold;
            }
        }

        public void UpdateSprites()
        {
            // The angle points from the other weight to this one, so the sprite lines up with the
            // bar.
            Vector3 direction = Position - otherWeight.Position;
            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            sprite.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
        }

        const float WeightAnimDuration = 0.25f;
        /// <summary>
        /// Hiding reparents the inner collar at once and slides it home. Showing reparents it and
        /// sets showing only after the slide finishes, then runs a three-step wobble: overshoot by
        /// -0.5, rebound by +0.4, then settle. Its delays of 0.1 and 0.25 s chain each step after
        /// the one before.
        /// </summary>
        public void Toggle(bool show)
        {
            Transform collarInnerParent = show ? weightsContainer : sprite;
            if(!show)
            {
                showing = false;
                this.collarInner.DOKill();
                collarInner.SetParent(collarInnerParent);
                collarInner.DOLocalMoveX(collarInnerDefaultXPos, WeightAnimDuration).SetEase(Ease.OutExpo);
            }
            float targetXPos = show ? showXPos : hideXPos;
            weightsContainer.DOKill();
            Ease ease = show ? Ease.OutExpo : Ease.OutCirc;
            weightsContainer.DOLocalMoveX(targetXPos, WeightAnimDuration)
                .SetEase(ease)
                .OnComplete(() => {
                    if(show)
                    {
                        showing = true;
                        collarInner.DOKill();
                        collarInner.SetParent(collarInnerParent);
                        weightsContainer.DOLocalMoveX(targetXPos - .50f, 0.1f).SetEase(Ease.OutCirc);
                        weightsContainer.DOLocalMoveX(targetXPos + .4f, .15f).SetEase(Ease.OutCirc).SetDelay(0.1f);
                        weightsContainer.DOLocalMoveX(targetXPos, .2f).SetEase(Ease.InOutCirc).SetDelay(0.25f);
                    }
                });
            
        }

        public void AnimateOuterCollar() 
        {
            // Reads the entry for CurrentWeight - 1 and negates it for P2. The move is in world
            // space, and the collar is reparented to the container afterwards so that it then
            // moves with the plates.
            float collarOuterXPos = IsP1Weight ?
                barbell.collarOuterXPos[CurrentWeight - 1] : -barbell.collarOuterXPos[CurrentWeight - 1];

            this.collarOuter.DOMoveX(collarOuterXPos, 0.7f).SetEase(Ease.OutBounce).OnComplete(() => {
                collarOuter.SetParent(weightsContainer);
            });
        }

        public void UpdateOuterCollarPosition()
        {
            float collarOuterXPos = IsP1Weight ?
                barbell.collarOuterXPos[CurrentWeight - 1] : -barbell.collarOuterXPos[CurrentWeight - 1];
            collarOuter.position = collarOuter.position.WithX(collarOuterXPos);
        }

        /// <summary>
        /// hitTimes is newest-first, so each interval is negative, and each ratio of neighbouring
        /// intervals minus 1 is 0 at a steady tempo. For example, intervals of 0.5, 0.5 and 0.6
        /// give factors 0 and 0.2, an average of 0.1 and a deviation of 0.1. With up to 4 hits per
        /// second that maps (0.1-0.5)/(0.1-0.5)*50 to 50. A deviation of 0 maps to 62.5, which
        /// rounds to 62. The result is not clamped, and with fewer than three hits the deviation is
        /// 0.
        /// </summary>
        public int CalculateConsistency()
        {
            const float globalSdMin = 50f / 100f;
            const float globalSdMax = 10f / 100f;
            float lastHit;
            if(hitTimes.Count > 0 && otherWeight.hitTimes.Count > 0)
            {
                // The last element of each list is its oldest hit, so timing starts from whichever
                // side hit first.
                lastHit = Mathf.Min(hitTimes[hitTimes.Count-1], otherWeight.hitTimes[otherWeight.hitTimes.Count-1]);
            }
            else
            {
                Debug.Log($"cheat code used: {hitTimes.Count}, {otherWeight.hitTimes.Count}");
                // With no hits on one side, the elapsed time becomes the whole of Time.time.
                lastHit = 0;
            }
            float timeElapsed = Time.time - lastHit;

            List<float> intervals = new List<float>();
            List<float> factor = new List<float>();

            for(int i = 0; i < hitTimes.Count - 1; i++)
            {
                intervals.Add(hitTimes[i+1] - hitTimes[i]);
            }

            for(int i = 0; i < intervals.Count - 1; i++)
            {
                factor.Add(intervals[i+1] / intervals[i] - 1);
            }
            
            float average = 0;
            factor.ForEach(x => average += x);
            if(factor.Count > 0) average /= factor.Count;

            float count = 0;
            float runningDifference = 0;
            factor.ForEach(x => {
                runningDifference += Mathf.Pow(x - average, 2);
                count++;
            });

            float standardDeviation = count > 0 ? Mathf.Sqrt(runningDifference / count) : 0f;

            float hitsPerSecond = hitTimes.Count / timeElapsed;

            float minimumSd = Mathf.Max(globalSdMin, globalSdMin * hitsPerSecond / 4f);
            float maximumSd = Mathf.Max(globalSdMax, globalSdMax * hitsPerSecond / 4f);

            return Mathf.RoundToInt((standardDeviation - minimumSd) / (maximumSd - minimumSd) * 50);
        }

        const float TextsFadeAnimDuration = 0.3f;
        /// <summary>
        /// Replaces the placeholder with CurrentWeight × 10 and picks a font that suits the
        /// resulting string. It stops any running fade before fading the text in over 0.3 s.
        /// </summary>
        public void UpdateText()
        {
            text.text = RDString.Get("rhythmWeightlifter.kgNumber").Replace("[weightNumber]", (CurrentWeight * 10).ToString());
            text.font = RDString.GetAppropiateFontForString(text.text);
            text.DOKill();
            text.DOFade(1f, TextsFadeAnimDuration);
        }
    }
}
