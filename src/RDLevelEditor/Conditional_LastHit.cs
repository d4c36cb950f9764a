/*
 * Last-hit conditional and its editor panel. The row dropdown's first entry is "any row", so
 * dropdown index equals row + 1, and row -1 means all rows. The result dropdown lists
 * LastHitTypes, with each position mapping to the stored OffsetType. Check takes the most recent
 * hit offset in the chosen list and compares its type with resultType.
 */
using System.Collections.Generic;
using RDLevelEditor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class ConditionalInspector_LastHit : ConditionalInspector
    {
        private readonly OffsetType[] LastHitTypes = {
            OffsetType.Perfect,
            OffsetType.SlightlyEarly,
            OffsetType.SlightlyLate,
            OffsetType.VeryEarly,
            OffsetType.VeryLate,
            OffsetType.AnyEarlyOrLate,
            OffsetType.Missed,
        };

        public Dropdown lastHitRow;
        public Dropdown lastHitType;

        /// <summary>
        /// Result options are added once here, while row options are rebuilt on each enable from
        /// the current rows.
        /// </summary>
        private void Awake() {
            lastHitType.AddOptionsWithEnumArray(LastHitTypes);
            lastHitType.onValueChanged.AddListener(index =>
            {
                editor.conditionalsPanel.UpdateConditional();
                LevelEditorPlaySound("sndListClick");
            });
        }

        void OnEnable() {
            lastHitRow.ClearOptions();
            lastHitRow.AddOptions(new List<string> {
                RDString.Get("editor.Conditionals.anyRow")
            });
            lastHitRow.AddOptionsWithRowsList();
            lastHitRow.onValueChanged.RemoveAllListeners();
            lastHitRow.value = 0;
            lastHitRow.onValueChanged.AddListener(index =>
            {
                editor.conditionalsPanel.UpdateConditional();
                LevelEditorPlaySound("sndListClick");
            });
        }

        public override void UpdateData(Conditional rawConditional)
        {
            var conditional = (Conditional_LastHit) rawConditional;
            lastHitRow.value = conditional.row + 1;

            // A resultType that is not in LastHitTypes leaves i equal to the array length, 7.
            int i = 0;
            foreach (var type in LastHitTypes) {
                if (conditional.resultType == type) {
                    break;
                }
                i++;
            }
            
            lastHitType.value = i;
        }

        public override Conditional Save(int id)
        {
            return new Conditional_LastHit(id) {
                row = lastHitRow.value - 1,
                resultType = LastHitTypes[lastHitType.value]
            };
        }
    }

    [ConditionalInfo(false)]
    public class Conditional_LastHit : Conditional
    {
        [JsonProperty("row", "")]
        public int row { get; set; }
        [JsonProperty("result", "")]
        public OffsetType resultType { get; set; }
        
        public Conditional_LastHit(int id) : base(id) { }
        
        public override bool Check(LevelEvent_Base levelEvent, bool negated)
        {
            // Row -1 reads the combined list for all rows; any other value indexes rowsHitOffsets
            // directly.
            var offsetList = (row == -1) ? game.allHitOffsets : game.rowsHitOffsets[row];
            if (offsetList.Count == 0)
            {
                // With no hits yet, the result is false whether or not the check is negated.
                return false;
            }
            var lastHitType = offsetList.GetLastObject().offsetType;
            // AnyEarlyOrLate groups the four early and late types. Its negation is Perfect or
            // Missed, not a plain inequality.
            if (resultType == OffsetType.AnyEarlyOrLate) {
                return (!negated) ? (lastHitType == OffsetType.SlightlyEarly || lastHitType == OffsetType.SlightlyLate || lastHitType == OffsetType.VeryEarly || lastHitType == OffsetType.VeryLate) : (lastHitType == OffsetType.Perfect || lastHitType == OffsetType.Missed);
            }
            // A negated check is true only for a last hit of a different type, and a Null offset
            // never satisfies it.
            return !negated ? lastHitType == resultType : (lastHitType != OffsetType.Null && lastHitType != resultType);
        }

        public override string ToString() {
            string s = RDString.Get("enum.OffsetType."+resultType.ToString());
            return RDString.Get("editor.Conditionals.lastHitDescription")+" "+s;
        }
    }
}
