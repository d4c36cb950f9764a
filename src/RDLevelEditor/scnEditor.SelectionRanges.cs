/*
 * Extends a selection in time from the first selected control. SelectAllSubsequentEvents picks
 * controls at or after its bar and beat, and SelectAllPrecedingEvents picks those at or before.
 * With onlyInTab the search keeps to the same tab, and on the rows or sprites tabs it keeps to the
 * same row's list. SelectLevelEventControlsWithIds rebuilds a selection from event uids, which
 * undo uses.
 */
using System.Collections.Generic;

namespace RDLevelEditor
{
    public partial class scnEditor : RDEditorBase
    {
        private void SelectAllSubsequentEvents(bool onlyInTab)
        {
            if (selectedControls.Count == 0)
                return;

            // Only the first selected control is the anchor; the others are replaced by the
            // result.
            LevelEventControl_Base selectedControl = selectedControls[0];
            TabSection tabSection = selectedControl.tabSection;

            bool inRowsTabSection = selectedControl.tabSection is TabSection_Rows && onlyInTab;
            bool inSpritesTabSection = selectedControl.tabSection is TabSection_Sprites && onlyInTab;

            List<LevelEventControl_Base> subsequentControls = new List<LevelEventControl_Base>();

            List<LevelEventControl_Base> contextEvents;
            if (inRowsTabSection)
            {
                // eventControls_rows and eventControls_sprites are indexed by the event's row, so
                // this limits the search to the anchor's row.
                contextEvents = eventControls_rows[selectedControl.levelEvent.row];
            }
            else if (inSpritesTabSection)
            {
                contextEvents = eventControls_sprites[selectedControl.levelEvent.row];
            }
            else
            {
                contextEvents = eventControls;
            }

            foreach (LevelEventControl_Base control in contextEvents)
            {
                // Bar is compared first, and beat only within the same bar. Ties are kept, so the
                // anchor and events at the same time are selected. For an anchor at bar 3 beat 2,
                // bar 3 beat 1 is skipped, while bar 3 beat 2 and bar 4 beat 1 are kept.
                if (control.bar < selectedControl.bar)
                    continue;
                if (control.bar == selectedControl.bar && control.beat < selectedControl.beat)
                    continue;
                if (control.tabSection != tabSection && onlyInTab)
                    continue;

                subsequentControls.Add(control);
            }

            SelectEventControls(subsequentControls);
        }

        private void SelectAllPrecedingEvents(bool onlyInTab)
        {
            if (selectedControls.Count == 0)
                return;

            LevelEventControl_Base selectedControl = selectedControls[0];
            TabSection tabSection = selectedControl.tabSection;

            bool inRowsTabSection = selectedControl.tabSection is TabSection_Rows && onlyInTab;
            bool inSpritesTabSection = selectedControl.tabSection is TabSection_Sprites && onlyInTab;

            List<LevelEventControl_Base> subsequentControls = new List<LevelEventControl_Base>();

            List<LevelEventControl_Base> contextEvents;
            if (inRowsTabSection)
            {
                contextEvents = eventControls_rows[selectedControl.levelEvent.row];
            }
            else if (inSpritesTabSection)
            {
                contextEvents = eventControls_sprites[selectedControl.levelEvent.row];
            }
            else
            {
                contextEvents = eventControls;
            }

            foreach (LevelEventControl_Base control in contextEvents)
            {
                // Mirrors the subsequent test: later bars, and later beats in the same bar, are
                // dropped, while ties stay.
                if (control.bar > selectedControl.bar)
                    continue;
                if (control.bar == selectedControl.bar && control.beat > selectedControl.beat)
                    continue;
                if (control.tabSection != tabSection && onlyInTab)
                    continue;

                subsequentControls.Add(control);
            }

            SelectEventControls(subsequentControls);
        }

        private void SelectLevelEventControlsWithIds(List<int> ids)
        {
            List<LevelEventControl_Base> result = new List<LevelEventControl_Base>();
            // Each id is looked up linearly. The result follows the order of ids, and only the
            // first control with a matching uid is taken.
            foreach (int id in ids)
            {
                bool found = false;
                foreach (LevelEventControl_Base control in eventControls)
                {
                    if (control.levelEvent.uid == id)
                    {
                        result.Add(control);
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    // Missing ids are logged and skipped, so the remaining ones are still
                    // selected.
                    printe("level event with id: " + id + " not found");
                }
            }
            SelectEventControls(result);
        }
    }
}
