/*
 * Level event that, on its beat, hands the chosen hand or hands of each selected room to a
 * character. Room indices 0 to 3 map to that room's own hand controller, and any other index uses
 * the on-top controller. The controller decides whether the hand value targets its left arm, its
 * right arm or both.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

using DG.Tweening;
using UnityEngine;
using UnityEngine.Analytics;

namespace RDLevelEditor
{
    [LevelEventInfo(LevelEventExecutionTime.OnBar, 0, RoomsUsage.ManyRoomsAndOnTop, true, true, true, false, -10, false)]
    public class LevelEvent_SetHandOwner : LevelEvent_Base
    {
        [JsonProperty]
        [Hand]
        public Hand hand { get; set; } = Hand.Right;

        [JsonProperty]
        [CharacterPicker(new Character[] { Character.Player, Character.Ian, Character.Paige, Character.Edega }
        )]
        public Character character { get; set; } = Character.Player;

        public override void Run()
        {
            RunOnBeat(() =>
            {
                foreach (var i_room in rooms)
                {
                    // Starts from the on-top controller, which is kept for any index outside 0 to
                    // 3.
                    var hand_controller = game.handControllerOnTop;

                    if (i_room == 0)
                        hand_controller = game.handController0;
                    else if (i_room == 1)
                        hand_controller = game.handController1;
                    else if (i_room == 2)
                        hand_controller = game.handController2;
                    else if (i_room == 3)
                        hand_controller = game.handController3;

                    // The two checks are independent, so a value that both DoesEnumTarget methods
                    // accept changes both arms.
                    if (hand_controller.DoesEnumTargetLeftHand(hand))
                    {
                        hand_controller.leftArm.SetToCharacter(character);
                    }
                    if (hand_controller.DoesEnumTargetRightHand(hand))
                    {
                        hand_controller.rightArm.SetToCharacter(character);
                    }
                }
            });
        }

        public override string GetTooltipText()
        {
            // The tooltip shows the hand on the first line and the character on the second.
            return String.Join('\n',
                new List<String>() {
                    RDString.GetEnumValue(hand),
                    RDString.GetEnumValue(character)
                }
            );
        }
    }
}
