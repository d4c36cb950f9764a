/*
 * Button handlers for reordering rows and sprites, plus a lookup of a row's position among the
 * rows of its own room. Row buttons act on rowsData[selectedRowIndex]. Sprite buttons resolve
 * selectedSprite through SpriteHeader.GetSpriteData and go through MoveSprite, which can repeat
 * single steps until one fails. Each handler plays a click sound after moving.
 */
namespace RDLevelEditor
{
    public partial class scnEditor
    {
        /// <summary>
        /// Counts only rows that share the room. With rooms [0, 1, 0, 0], the row at index 3 gets
        /// 2. Logs and returns -1 when the row is not in rowsData.
        /// </summary>
        public int RowOrderInItsRoom(LevelEvent_MakeRow row)
        {
            int rowcount = 0;
            for (int i = 0; i < rowsData.Count; i++)
            {
                LevelEvent_MakeRow ev = rowsData[i];
                if (ev.room == row.room)
                {
                    if(ev == row)
                    {
                        return rowcount;
                    }
                    rowcount++;
                }
            }
            RDBaseDllDummy.printem("Not found!");
            return -1;
        }

        public void MoveRowDown_Unity()
        {
            MoveRowVertically(rowsData[selectedRowIndex], VerticalDirection.Down);
            // Moving down uses the plain click and moving up uses the "On" variant, both at pitch
            // 1.4.
            LevelEditorPlaySound("sndButtonClick", "LevelEditorActive", 1f, 1.4f);
        }

        public void MoveRowUp_Unity()
        {
            MoveRowVertically(rowsData[selectedRowIndex], VerticalDirection.Up);
            LevelEditorPlaySound("sndButtonClickOn", "LevelEditorActive", 1f, 1.4f);
        }

        public void MoveSpriteBottom_Unity()
        {
            MoveSprite("sndButtonClick", VerticalDirection.Down, true);
        }

        public void MoveSpriteDown_Unity()
        {
            MoveSprite("sndButtonClick", VerticalDirection.Down);
        }

        public void MoveSpriteUp_Unity()
        {
            MoveSprite("sndButtonClickOn", VerticalDirection.Up);
        }

        public void MoveSpriteTop_Unity()
        {
            MoveSprite("sndButtonClickOn", VerticalDirection.Up, true);
        }

        private void MoveSprite(string sound, VerticalDirection direction, bool goAllTheWay = false)
        {
            // MoveSpriteVertically returns false once no same-room sprite is left in that
            // direction, which ends the loop. The top and bottom buttons rely on this to move all
            // the way.
            if (goAllTheWay)
            {
                while (MoveSpriteVertically(SpriteHeader.GetSpriteData(selectedSprite), direction)) ;
            }
            else
            {
                MoveSpriteVertically(SpriteHeader.GetSpriteData(selectedSprite), direction);
            }
            LevelEditorPlaySound(sound, "LevelEditorActive", 1f, 1.4f);
        }
    }
}
