/*
 * Lines up floating-text lyrics with classic beats. Each classic beat in the row lists is paired
 * by order with an action floating text, and missing texts are created. Each text then moves to
 * its beat's bar, beat and row and gets six advance-text events at the beat's subbeat positions,
 * reusing advance texts that share its id. All edits share one save-state scope, and the timeline
 * refreshes at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RDLevelEditor
{
    public partial class scnEditor
    {
        public void SyncLyricsToBeats()
        {
            HideMenuDropdown();

            List<LevelEvent_AddClassicBeat> beats = new List<LevelEvent_AddClassicBeat>();
            List<LevelEvent_FloatingText> floatTexts = new List<LevelEvent_FloatingText>();

            // Beats are gathered row by row, so pairing follows row order and then order within
            // each row.
            foreach (var row in eventControls_rows)
            {
                foreach(var c in row.Where(c => c.levelEvent is LevelEvent_AddClassicBeat))
                {
                    beats.Add(c.levelEvent as LevelEvent_AddClassicBeat);
                }
            }
            foreach (var floatText in eventControls_actions.Where(c => c.levelEvent is LevelEvent_FloatingText))
            {
                floatTexts.Add(floatText.levelEvent as LevelEvent_FloatingText);
            }

            // With no beats, an error sound plays and nothing is created.
            if (beats.Count == 0)
            {
                LevelEditorPlaySound("sndEditorErrorSmall");
                return;
            }

            using (new SaveStateScope())
            {
                //create missing float texts
                int toCreate = beats.Count - floatTexts.Count;
                // Only the shortfall is filled. Floating texts beyond the beat count are left as
                // they are.
                if (toCreate > 0)
                {
                    for (int i = 0; i < toCreate; i++)
                    {
                        LevelEvent_FloatingText ft = new LevelEvent_FloatingText();
                        // A fresh uid and id give the new text its own advance-text group.
                        ft.GenerateNewUID();
                        ft.GenerateNewID();
                        editor.CreateEventControl(ft, Tab.Actions, false);
                        floatTexts.Add(ft);
                    }
                }

                for (int beatIndex = 0; beatIndex < beats.Count; beatIndex++)
                {
                    LevelEvent_AddClassicBeat beat = beats[beatIndex];
                    LevelEvent_FloatingText floatingText = floatTexts[beatIndex];

                    floatingText.barAndBeat = timeline.FixBarAndBeat(beat.barAndBeat);
                    // The beat's row number becomes the text's y.
                    floatingText.y = beat.row;

                    //get the advance texts, if there's some
                    List<LevelEvent_AdvanceText> advanceTexts = new List<LevelEvent_AdvanceText>();
                    foreach (LevelEventControl_Base c in eventControls_actions)
                    {
                        if (c.levelEvent is LevelEvent_AdvanceText advanceText)
                        {
                            if (advanceText.id == floatingText.id)
                            {
                                advanceTexts.Add(advanceText);
                            }
                        }
                    }

                    // Indices 1 to 6 give six advance texts. With no swing and a tick of 0.5, they
                    // sit 0.5, 1.0, up to 3.0 beats after the text.
                    for (int subbeatIndex = 1; subbeatIndex < 7; subbeatIndex++)
                    {
                        LevelEvent_AdvanceText ev;
                        bool newEvent = false;
                        if (subbeatIndex - 1 < advanceTexts.Count)
                        {
                            // Existing advance texts with this id are reused in the order found.
                            // New ones are made only when fewer exist.
                            ev = advanceTexts[subbeatIndex - 1];
                        }
                        else
                        {
                            ev = new LevelEvent_AdvanceText();
                            newEvent = true;
                        }

                        bool hasSwing = beat.swing != 0f;
                        float currentSubbeatPos = subbeatIndex * beat.tick;

                        if (hasSwing)
                        {
                            // Swing shifts subbeats 1, 3 and 5 by tick minus swing. A tick of 0.5
                            // with swing 0.25 gives 0.75, 1.0, 1.75, 2.0, 2.75 and 3.0.
                            if ((subbeatIndex - 1) % 2 == 0) //on-notes
                            {
                                currentSubbeatPos += beat.tick - beat.swing;
                            }
                        }
                        ev.y = floatingText.y;
                        ev.id = floatingText.id;
                        BarAndBeat bab = floatingText.barAndBeat;
                        bab.beat += currentSubbeatPos;
                        ev.barAndBeat = timeline.FixBarAndBeat(bab);

                        if (newEvent)
                        {
                            // Only newly built events need a control; reused ones already have
                            // one.
                            editor.CreateEventControl(ev, Tab.Actions, false);
                        }
                    }
                }
            }

            timeline.UpdateUI(true);
        }
    }
}
