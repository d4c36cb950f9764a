/*
 * Drives the level editor's timeline panel. It converts between bar/beat positions, grid columns
 * and pixels using the crotchets-per-bar events, and keeps the horizontal and vertical scroll
 * views, zoom levels, playhead, bookmarks, bar numbers and song waveforms in step with each other.
 * Layout changes go through UpdateUI, which only raises flags; LateUpdate then starts
 * UpdateUIInternalCo when no run is active, and that coroutine resizes the content, grid and
 * number strip and rebuilds barColumns. Update handles Alt-drag box selection with edge
 * auto-scrolling and a few key combos. LateUpdate culls off-screen controls and places the
 * playhead from the conductor each frame.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using RDTools;

using UnityEngine;

namespace RDLevelEditor
{
    /// <summary>
    /// Most editor state it reads (editor, conductor, game, gc, tab sections) comes from
    /// RDEditorBase. All pixel positions here are in the scroll content's space, where x grows to
    /// the right from bar 1 beat 1.
    /// </summary>
    public class Timeline : RDEditorBase
    {
        public const int DefaultCellWidth = 14;
        public const int DefaultCellHeight = 14;
        const int DefaultCrotchetsPerBar = 8;
        /// <summary>
        /// The fraction of the remaining gap to whereToGo covered by each UpdateContentX call. At
        /// 0.8, a 1000 px gap shrinks to 200 px after one frame and to 40 px after the next.
        /// </summary>
        public const float ContentLerpSpeed = 0.8f;
        /// <summary>
        /// Index into zoomFactors. previousZoomIndex holds the index used by the last finished
        /// layout, so the coroutine can rescale the view centre by the ratio between the two.
        /// </summary>
        int zoomIndex = 1;
        int previousZoomIndex = 1;
        int zoomVertIndex = 1;
        int previousZoomVertIndex = 1;
        /// <summary>
        /// Horizontal zoom levels. cellWidth is (int)(14 * factor), giving 7, 14, 21, 28, 42, 56 or
        /// 112 px per beat column.
        /// </summary>
        readonly float[] zoomFactors = new float[] { 0.5f, 1f, 1.5f, 2f, 3f, 4f, 8f };
        /// <summary>
        /// Vertical zoom levels. cellHeight is 7 or 14 px, and ZoomVert flips between the two
        /// indices.
        /// </summary>
        readonly float[] zoomVertFactors = new float[] { 0.5f, 1f };
        /// <summary>
        /// The number of rows that fit in the panel. The panel height is set in default 14 px rows,
        /// so at vertical factor 0.5 twice as many fit; for example, 4 rows / 0.5 = 8.
        /// </summary>
        public int scaledRowCellCount => Mathf.RoundToInt((rowCellCount / zoomVertFactor));
        /// <summary>
        /// On the Rows, Rooms and Windows tabs only the visible rows count. Other tabs grow to the
        /// lowest used row plus one spare row below it. Example: scaled count 4 and maxUsedY 6 give
        /// 8 rows, which makes the vertical content scrollable.
        /// </summary>
        public int usedRowCount => (editor.currentTab == Tab.Rows || editor.currentTab == Tab.Rooms || editor.currentTab == Tab.Windows) ? scaledRowCellCount : Mathf.Max(scaledRowCellCount, maxUsedY + 2);
        /// <summary>
        /// Presets that CycleExpanded steps through. Reaching 12 switches the expand button to its
        /// contract sprite.
        /// </summary>
        const int VisibleRowsDefault = 4,
                  VisibleRowsExpanded1 = 8,
                  VisibleRowsExpanded2 = 12;
        /// <summary>
        /// The panel height measured in default-height rows. UpdateTimelineHeight clamps it to
        /// between 1 and what the screen can fit.
        /// </summary>
        public int rowCellCount = 4;
        /// <summary>
        /// The reference point for PreviousBookmark and NextBookmark. When it is null, they measure
        /// from x = 0.
        /// </summary>
        [NonSerialized]
        public tlBookmark currentBookmark;
        [Header("Debug")]
        public bool debugData;

        public RectTransform playhead;
        public RectTransform playheadLine;
        public ScrollRect scrollRect;
        public RectTransform scrollview;
        public RectTransform scrollviewContent;
        public RectTransform scrollViewVert;
        public RectTransform scrollViewVertContent;
        public tlVerticalScrollRect verticalScrollRect;
        public GameObject wavePrefab;
        public GameObject bookmarkPrefab;
        public GameObject bookmarkLinePrefab;
        public Material materialPrefab;
        public RectTransform scrollbarLinesContainer;
        public RectTransform wavesContainer;
        public Transform numbersContainer;
        public Transform grid;
        public Transform beatLines;
        public GameObject beatNumberPrefab;
        public GameObject barNumberPrefab;
        public RectTransform disabledRowsQuad;
        public Image followPlayheadIcon;
        public Image bookmarkPrevIcon;
        public Image bookmarkNextIcon;
        public Text copiedLabel;
        public RectTransform scrollBarSlidingArea;
        public RectTransform rectTransform;
        public Image expandButtonImage;
        public Sprite expandButtonSprite;
        public Sprite contractButtonSprite;
        public Image zoomVertButtonImage;
        public Sprite zoomInVertButtonSprite;
        public Sprite zoomOutVertButtonSprite;
        /// <summary>
        /// While true, LateUpdate recomputes whereToGo from the playhead every frame and eases the
        /// content towards it. Paging and UnfollowPlayhead turn it off so the view is not pulled
        /// back.
        /// </summary>
        public bool followPlayhead;
        /// <summary>
        /// The target anchored x of scrollviewContent. It is never positive and is rounded to whole
        /// pixels by UpdateWhereToGo.
        /// </summary>
        [NonSerialized]
        public float whereToGo;
        /// <summary>
        /// Set by the zoom methods and consumed by UpdateUIInternalCo. That coroutine then
        /// refreshes every event control and recentres the view.
        /// </summary>
        bool hasZoomed;
        bool hasZoomedVert;
        /// <summary>
        /// Prebuilt grid tile textures, indexed first by vertical zoom and then by horizontal zoom.
        /// Setup fills this array.
        /// </summary>
        Texture[][] gridTextures;
        bool clickedInsideTimeline;
        /// <summary>
        /// The highest y used by events on the current tab. It is recomputed by UpdateMaxUsedY and
        /// by the layout coroutine, and it feeds usedRowCount.
        /// </summary>
        int maxUsedY;

        /// <summary>
        /// Entry z is the label for bar z + 1. Labels are created on demand by CreateNumbers and
        /// reused across layouts rather than destroyed.
        /// </summary>
        public List<RectTransform> cachedBarNumbers = new List<RectTransform>();
        [NonSerialized]
        public Dictionary<string, Texture> cachedWaveTextures = new Dictionary<string, Texture>();
        [NonSerialized]
        public List<tlBookmark> bookmarks = new List<tlBookmark>();

        /// <summary>
        /// The content-space x at the middle of the viewport. Scrolling right makes the content's
        /// anchored x negative, so it is negated; for example, anchored -300 with a 600 px view
        /// gives 600.
        /// </summary>
        public float center => -scrollviewContent.anchoredPosition.x + (scrollview.rect.width / 2f);
        /// <summary>
        /// The vertical counterpart of center. It uses the vertical content's anchored y plus half
        /// the viewport height.
        /// </summary>
        public float centerVert => scrollViewVertContent.anchoredPosition.y + (scrollViewVert.rect.height / 2f);
        /// <summary>
        /// Pixel height of the visible rows. Because scaledRowCellCount compensates for vertical
        /// zoom, this stays close to rowCellCount * 14 at both zoom levels.
        /// </summary>
        public float height => scaledRowCellCount * cellHeight;
        public float width => rectTransform.rect.width;
        public float leftPosition => rectTransform.offsetMin.x;

        public Int2 CellSize => new Int2(cellWidth, cellHeight);
        /// <summary>
        /// Truncated to an int, so every column boundary falls on a whole pixel.
        /// </summary>
        public int cellWidth => (int)(DefaultCellWidth * zoomFactor);
        public int cellHeight => (int)(DefaultCellHeight * zoomVertFactor);
        public float zoomFactor => zoomFactors[zoomIndex];
        public float zoomVertFactor => zoomVertFactors[zoomVertIndex];

        /// <summary>
        /// Converts the editor mouse position into content coordinates. x runs right from the
        /// content's left edge, after removing the panel offsets and the horizontal scroll. y runs
        /// downward from the top of the row area, with the vertical scroll offset added, so it
        /// lines up with row indices.
        /// </summary>
        public Vector2 MousePositionOnTimeline
        {
            get
            {
                float y = rectTransform.offsetMin.y;
                float yVert = scrollViewVertContent.offsetMax.y;

                return new Vector2(editor.mousePosition.x - leftPosition - scrollviewContent.localPosition.x - editor.bottomPanel.offsetMin.x, DefaultCellHeight * rowCellCount - editor.mousePosition.y + y + yVert);
            }
        }

        /// <summary>
        /// True when the pointer is above the first row, in the bar-number strip. Any floored row
        /// index at or below -1 collapses to -1 here. Vertical scroll is ignored, because the strip
        /// does not scroll vertically.
        /// </summary>
        public bool mouseIsOnNumbers
        {
            get
            {
                float y = rectTransform.offsetMin.y;
                return Mathf.Max(Mathf.FloorToInt(((DefaultCellHeight * rowCellCount - editor.mousePosition.y + y) / cellHeight)), -1) == -1;
            }
        }
        /// <summary>
        /// Column and row under the pointer. The column is at least 0. The row is clamped to
        /// -1..usedRowCount-1, where -1 means the number strip. Example: cellWidth 14 and x 45 give
        /// column 3.
        /// </summary>
        public Int2 cellPointedByMouse
        {
            get
            {
                var mousePos = MousePositionOnTimeline;
                int column = Mathf.FloorToInt(mousePos.x / cellWidth);
                int row = Mathf.FloorToInt(mousePos.y / cellHeight);

                return new Int2(Mathf.Max(column, 0), Mathf.Clamp(row, -1, usedRowCount - 1));
            }
        }


        /// <summary>
        /// Compares the pointer's distance to the cell's left and right boundaries. Example:
        /// cellWidth 14 and x 45 give a left boundary of 42 (distance 3) and a right boundary of 56
        /// (distance 11), so the result is false. A tie also returns false.
        /// </summary>
        public bool IsMousePointerCloserToCellOnRight
        {
            get
            {
                bool isMouseCloserOnRight = false;
                var mousePos = MousePositionOnTimeline;

                int columnFloor = Mathf.FloorToInt(mousePos.x / cellWidth);

                int distOnLeft = columnFloor * cellWidth;
                int distOnRight = (columnFloor + 1) * cellWidth;

                if (Math.Abs(mousePos.x - distOnLeft) > Math.Abs(mousePos.x - distOnRight))
                {
                    isMouseCloserOnRight = true;
                }

                return isMouseCloserOnRight;
            }
        }

        /// <summary>
        /// Creates the built-in 8-crotchet signature at bar 1. setCrotchetsPerBarEvents always adds
        /// it, so the bar conversions normally have an event at or before any bar. Also cross-links
        /// the horizontal and vertical scroll rects so each can reach the other.
        /// </summary>
        void Awake()
        {
            defaultCPB = new LevelEvent_SetCrotchetsPerBar()
            {
                bar = 1,
                beat = 1,
                crotchetsPerBar = 8,
            };

            verticalScrollRect.horizontalScrollRect = scrollRect;
            verticalScrollRect.timelineEventTrigger = GetComponentInChildren<TimelineEventTrigger>();

            scrollRect.GetComponent<tlHorizontalScrollRect>().verticalScrollRect = verticalScrollRect;
        }

        /// <summary>
        /// Builds a grid texture for every vertical and horizontal zoom pair, so that later zoom
        /// changes only swap textures. It must run before the first layout, because ResizeGrid and
        /// ApplyNewMaxUsedY index gridTextures.
        /// </summary>
        public void Setup()
        {
            gridTextures = new Texture[zoomVertFactors.Length][];

            int i = 0;
            foreach (var scaleVert in zoomVertFactors)
            {
                Texture[] textures = new Texture[zoomFactors.Length];

                int j = 0;
                foreach (var scaleHoriz in zoomFactors)
                {
                    textures[j] = GetGridTexture(Mathf.RoundToInt(cellWidth * scaleHoriz), Mathf.RoundToInt(cellHeight * scaleVert));
                    j++;
                }

                gridTextures[i] = textures;
                i++;
            }

            RawImage gridImage = grid.GetComponent<RawImage>();
            // The grid lines are drawn as white at 7% alpha over the tile's alpha channel.
            gridImage.color = Color.white.WithAlpha(0.07f);
            gridImage.texture = gridTextures[zoomVertIndex][zoomIndex];

            UpdateUI(true);

            // The beat lines start with the grid texture. ResizeGrid later gives them the
            // default-vertical-zoom tile for the current horizontal zoom.
            beatLines.GetComponent<RawImage>().texture = gridImage.texture;
        }

        /// <summary>
        /// Chooses the content offset that puts the playhead at the viewport centre. Min(0, ...)
        /// stops it from scrolling left of the start. Example: a 600 px view with the playhead at
        /// 200 gives 100, so 0 is used; with the playhead at 1000 the result is -700.
        /// </summary>
        public void UpdateWhereToGo()
        {
            float newWheretogoX = Mathf.Min(0, scrollview.rect.width / 2 - playhead.anchoredPosition.x);
            whereToGo = Mathf.RoundToInt(newWheretogoX);
        }

        /// <summary>
        /// Eases the content towards whereToGo and snaps once within 4 px, so the view settles
        /// instead of creeping forever. The result is negated because ScrollTo takes a positive
        /// scroll distance.
        /// </summary>
        public void UpdateContentX(float lerpSpeed = ContentLerpSpeed)
        {
            var x = Mathf.Lerp(scrollviewContent.anchoredPosition.x, whereToGo, lerpSpeed);
            if (Mathf.Abs(x - whereToGo) < 4)
            {
                x = whereToGo;
            }
            ScrollTo(-x);
        }

        #region scrolling

        /// <summary>
        /// Offsets x by half the view width so that x ends up in the middle. ScrollTo clamps the
        /// result to the scrollable range.
        /// </summary>
        public void CenterOnPosition(float x, float duration = 0f)
        {
            ScrollTo(x - (scrollview.rect.width / 2), duration);
        }

        public void CenterOnVertPosition(float y, float duration = 0f)
        {
            ScrollToVert(y - (scrollViewVert.rect.height / 2), duration);
        }

        /// <summary>
        /// The scroll area percentage constant (0.1) is passed here as the tween duration in
        /// seconds.
        /// </summary>
        public void CenterOnPlayhead()
        {
            CenterOnPosition(playhead.anchoredPosition.x, DefaultScrollAreaWidthPercentage);
        }

        /// <summary>
        /// Converts a pixel scroll distance into the ScrollRect's normalized position over the
        /// scrollable range. Example: 2000 px of content and a 600 px view give a maximum of 1400,
        /// so x = 700 becomes 0.5. A new tween starts only if the position changes, and it kills
        /// any running one. SetUpdate(true) makes it run regardless of time scale.
        /// </summary>
        public void ScrollTo(float x, float duration = 0f)
        {
            var maxX = scrollviewContent.sizeDelta.x - scrollview.rect.width;
            x = Mathf.Clamp(x, 0, maxX);
            var pos = x / maxX;

            if (scrollRect.horizontalNormalizedPosition != pos)
            {
                if (positionXTween != null) positionXTween.Kill();
                positionXTween = scrollRect
                    .DOHorizontalNormalizedPos(pos, duration)
                    .SetEase(Ease.OutExpo)
                    .SetUpdate(true)
                    .Done();
            }
        }

        /// <summary>
        /// A vertical normalized position of 1 is the top, so the offset is inverted: y = 0 maps to
        /// 1. The range used is the full content height. Any running vertical tween is always
        /// replaced.
        /// </summary>
        public void ScrollToVert(float y, float duration = 0f)
        {
            var maxY = scrollViewVertContent.sizeDelta.y;
            y = Mathf.Clamp(y, 0, maxY);
            var pos = (maxY - y) / maxY;

            positionYTween?.Kill();
            positionYTween = verticalScrollRect
                .DOVerticalNormalizedPos(pos, duration)
                .SetEase(Ease.OutExpo)
                .SetUpdate(true)
                .Done();
        }
        #endregion

        /// <summary>
        /// Scrolls left by one viewport width from the current offset. Following is turned off so
        /// LateUpdate does not pull the view back to the playhead.
        /// </summary>
        public void PreviousPage()
        {
            followPlayhead = false;
            ScrollTo(-scrollviewContent.anchoredPosition.x - scrollview.rect.width);
        }

        /// <summary>
        /// Scrolls right by one viewport width, with following turned off for the same reason.
        /// </summary>
        public void NextPage()
        {
            followPlayhead = false;
            ScrollTo(-scrollviewContent.anchoredPosition.x + scrollview.rect.width);
        }

        /// <summary>
        /// Finds the bookmark nearest to the left of the current one, which is the negative
        /// distance closest to zero. Example: current at 300 with bookmarks at 100 and 250 gives
        /// distances -200 and -50, so 250 wins. With nothing to the left, an error sound plays.
        /// </summary>
        public void PreviousBookmark()
        {
            if (bookmarks.Count == 0)
            {
                scrConductor.PlayImmediately("sndEditorErrorSmall", 1, RDUtils.GetMixerGroup("LevelEditorActive"), 1, 0);
                return;
            }

            float currentPos = 0;
            if (currentBookmark != null)
            {
                currentPos = currentBookmark.rt.anchoredPosition.x;
            }

            float closestDist = float.NegativeInfinity;
            tlBookmark closest = null;
            foreach (var bookmark in bookmarks)
            {
                float dist = bookmark.rt.anchoredPosition.x - currentPos;
                if (dist < 0 && dist > closestDist)
                {
                    closest = bookmark;
                    closestDist = dist;
                }
            }
            if (closest != null)
            {
                SelectBookmark(closest);
                // The jump sound plays at pitch 0.9 here and 1.1 in NextBookmark.
                scrConductor.PlayImmediately("sndEditorBookmarkJump", 1, RDUtils.GetMixerGroup("LevelEditorActive"), 0.9f, 0);
            }
            else
            {
                scrConductor.PlayImmediately("sndEditorErrorSmall", 1, RDUtils.GetMixerGroup("LevelEditorActive"), 1, 0);
                printe("not found");
            }
        }

        /// <summary>
        /// Mirror of PreviousBookmark that takes the smallest positive distance. A bookmark at
        /// exactly the current x is never chosen.
        /// </summary>
        public void NextBookmark()
        {
            if (bookmarks.Count == 0)
            {
                scrConductor.PlayImmediately("sndEditorErrorSmall", 1, RDUtils.GetMixerGroup("LevelEditorActive"), 1, 0);
                return;
            }

            float currentPos = 0;
            if (currentBookmark != null)
            {
                currentPos = currentBookmark.rt.anchoredPosition.x;
            }

            float closestDist = float.PositiveInfinity;
            tlBookmark closest = null;
            foreach (var bookmark in bookmarks)
            {
                float dist = bookmark.rt.anchoredPosition.x - currentPos;
                if (dist > 0 && dist < closestDist)
                {
                    closest = bookmark;
                    closestDist = dist;
                }
            }
            if (closest != null)
            {
                scrConductor.PlayImmediately("sndEditorBookmarkJump", 1, RDUtils.GetMixerGroup("LevelEditorActive"), 1.1f, 0);
                SelectBookmark(closest);
            }
            else
            {
                scrConductor.PlayImmediately("sndEditorErrorSmall", 1, RDUtils.GetMixerGroup("LevelEditorActive"), 1, 0);
                printe("not found");
            }
        }

        /// <summary>
        /// Moves the content transform directly, with no tween and no clamping, and leaves
        /// followPlayhead unchanged.
        /// </summary>
        public void FirstPage()
        {
            scrollviewContent.LocalMoveX(0);
        }

        /// <summary>
        /// Clears the highlight on every bookmark, then centres on and highlights the given one.
        /// Passing null only clears the highlights and keeps currentBookmark as it was.
        /// </summary>
        public void SelectBookmark(tlBookmark bookmark)
        {
            foreach (var b in bookmarks)
            {
                b.SetHighlighted(false);
            }
            if (bookmark != null)
            {
                CenterOnPosition(bookmark.rt.anchoredPosition.x);
                currentBookmark = bookmark;
                currentBookmark.SetHighlighted(true);
            }
        }

        /// <summary>
        /// Destroys each bookmark's scrollbar line as well as the marker itself. currentBookmark is
        /// not reset here.
        /// </summary>
        public void ClearBookmarks()
        {
            foreach (var b in bookmarks)
            {
                var bookmark = b.gameObject;
                Destroy(b.lineRect.gameObject);
                Destroy(bookmark);
            }
            bookmarks.Clear();
        }

        /// <summary>
        /// Keeps each bookmark on the same column after a zoom by rescaling its x with the new cell
        /// width. Example: an old width of 14 and x 70 give factor 5, so a new width of 28 puts it
        /// at 140. The y is reset to 8, matching AddBookmark.
        /// </summary>
        private void UpdateBookmarks(int previousCellWidth)
        {
            foreach (var bookmark in bookmarks)
            {
                float pos = bookmark.rt.anchoredPosition.x;
                float factor = pos / previousCellWidth;
                bookmark.rt.anchoredPosition = new Vector2(cellWidth * factor, 8);
            }
        }

        /// <summary>
        /// The bookmark is parented to the scroll content so it scrolls with the events. Its
        /// scrollbar line is positioned on the next layout run.
        /// </summary>
        public void AddBookmark(float xPos)
        {
            var bookmark = Instantiate(bookmarkPrefab, scrollviewContent.transform, false).GetComponent<tlBookmark>();
            bookmark.rt.anchoredPosition = new Vector2(xPos, 8);
            bookmarks.Add(bookmark);
        }

        /// <summary>
        /// The cell width is captured before the index changes so UpdateBookmarks can rescale
        /// positions. UpdateUI(false) only queues the layout, but hasZoomed still makes the
        /// coroutine refresh every control. At the largest zoom, only the error sound plays.
        /// </summary>
        public void ZoomIn()
        {
            int oldCellWidth = cellWidth;
            int oldZoomIndex = zoomIndex;
            zoomIndex = Math.Min(zoomIndex + 1, zoomFactors.Length - 1);
            if (oldZoomIndex != zoomIndex)
            {
                scrollRect.StopMovement();
                hasZoomed = true;
                UpdateUI(false);
                UpdateBookmarks(oldCellWidth);
                // The pitch rises 2 semitones per zoom step, with index 3 at normal pitch. For
                // example, index 1 plays 4 semitones low.
                float pitch = RDUtils.PitchSemitonesToPercent((zoomIndex - 3) * 2);
                scrConductor.PlayImmediately("sndEditorZoomIn", 1, RDUtils.GetMixerGroup("LevelEditorTimeline"), pitch, 0);
            }
            else
            {
                scrConductor.PlayImmediately("sndEditorErrorSmall", 1, RDUtils.GetMixerGroup("LevelEditorActive"), 1, 0);
            }
        }

        /// <summary>
        /// Same sequence as ZoomIn, stepping down and stopping at index 0.
        /// </summary>
        public void ZoomOut()
        {
            int oldCellWidth = cellWidth;
            int oldZoomIndex = zoomIndex;
            zoomIndex = Math.Max(zoomIndex - 1, 0);
            if (oldZoomIndex != zoomIndex)
            {
                scrollRect.StopMovement();
                hasZoomed = true;
                UpdateUI(false);
                UpdateBookmarks(oldCellWidth);
                float pitch = RDUtils.PitchSemitonesToPercent((zoomIndex - 3) * 2);
                scrConductor.PlayImmediately("sndEditorZoomOut", 1, RDUtils.GetMixerGroup("LevelEditorTimeline"), pitch, 0);
            }
            else
            {
                scrConductor.PlayImmediately("sndEditorErrorSmall", 1, RDUtils.GetMixerGroup("LevelEditorActive"), 1, 0);
            }
        }
        /// <summary>
        /// Abs(index - 1) toggles between 0 and 1. The button sprite shows the action that the next
        /// press will perform. Unlike horizontal zoom there is no limit case, so this always
        /// changes the zoom and always plays a zoom sound.
        /// </summary>
        public void ZoomVert()
        {
            int oldZoomVertIndex = zoomVertIndex;
            zoomVertIndex = Math.Abs(zoomVertIndex - 1);
            verticalScrollRect.StopMovement();
            hasZoomedVert = true;
            UpdateUI(false);
            bool zoomedIn = zoomVertIndex > oldZoomVertIndex;
            zoomVertButtonImage.sprite = zoomedIn ? zoomOutVertButtonSprite : zoomInVertButtonSprite;
            var audioKey = zoomedIn ? "sndEditorZoomIn" : "sndEditorZoomOut";
            float pitch = RDUtils.PitchSemitonesToPercent((zoomVertIndex - 3) * 2);
            scrConductor.PlayImmediately(audioKey, 1, RDUtils.GetMixerGroup("LevelEditorTimeline"), pitch, 0);
        }

        /// <summary>
        /// Steps through 4 → 8 → 12 → 4, and any value below 4 goes to 4. UpdateUI clamps the count
        /// to what the screen fits. If that clamp returns the old value, the count is reset to 0
        /// and the cycle retried, which yields 4. Example: a screen that fits 8 rows, starting at
        /// 8, gives 12 → clamped 8 → retry → 4.
        /// </summary>
        public void CycleExpanded(bool playSound = true)
        {
            int rowsCellCountOld = rowCellCount;
            if (rowCellCount < VisibleRowsDefault)
            {
                rowCellCount = VisibleRowsDefault;
            }
            else if (rowCellCount < VisibleRowsExpanded1)
            {
                rowCellCount = VisibleRowsExpanded1;
            }
            else if (rowCellCount < VisibleRowsExpanded2)
            {
                rowCellCount = VisibleRowsExpanded2;
            }
            else
            {
                rowCellCount = VisibleRowsDefault;
            }

            UpdateUI(false);
            if (rowCellCount == rowsCellCountOld)
            {
                rowCellCount = 0;
                CycleExpanded(playSound);
                return;
            }

            if (playSound)
            {
                // Plays 3 semitones up above 8 rows, unchanged at 8, and 2 semitones down below 8.
                float pitch = RDUtils.PitchSemitonesToPercent(rowCellCount > 8 ? 3 : rowCellCount == 8 ? 0 : -2);
                LevelEditorPlaySound("sndEditorTogglePanelExpand", "LevelEditorActive", 1, pitch);
            }
        }

        /// <summary>
        /// Fits the panel to the screen in canvas units, keeping 36 units for other UI and at least
        /// one row. Example: 720 px at scale 1 gives (720 - 36) / 14 = 48 rows. The panel height is
        /// 16 plus 14 per row, so 4 rows give 72.
        /// </summary>
        void UpdateTimelineHeight()
        {
            float screenHeight = Screen.height / editor.scaleFactor;
            int availableRows = Mathf.FloorToInt(((screenHeight - 36) / DefaultCellHeight));
            rowCellCount = Mathf.Max(1, Mathf.Min(availableRows, rowCellCount));
            expandButtonImage.sprite = rowCellCount >= VisibleRowsExpanded2 ? contractButtonSprite : expandButtonSprite;
            RectTransform panel = editor.bottomPanel;
            float panelHeight = 16 + (rowCellCount * DefaultCellHeight);
            panel.SizeDeltaY(panelHeight);
        }

        void Update()
        {
            if (editor.fullscreen) return;
            // These combos change the row count by one. UpdateUI then clamps the result into
            // 1..screen rows.
            if (RDEditorUtils.CheckForKeyCombo(true, true, KeyCode.UpArrow))
            {
                rowCellCount += 1;
                UpdateUI(false);
            }
            else if (RDEditorUtils.CheckForKeyCombo(true, true, KeyCode.DownArrow))
            {
                rowCellCount -= 1;
                UpdateUI(false);
            }

            // disableBoxSelection only blocks box selection until no Alt key is held, so its
            // effect lasts for a single Alt press.
            if (!Input.GetKey(KeyCode.LeftAlt) && !Input.GetKey(KeyCode.RightAlt))
            {
                disableBoxSelection = false;
            }

            if (disableBoxSelection) return;
            // Box selection runs while left Alt and the left mouse button are both held.
            if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKey(KeyCode.Mouse0))
            {
                Vector3[] worldCorners = new Vector3[4];
                scrollview.GetWorldCorners(worldCorners);
                Vector2 min = worldCorners[0];
                Vector2 max = worldCorners[2];

                Vector3[] worldContentCorners = new Vector3[4];
                scrollviewContent.GetWorldCorners(worldContentCorners);

                // The top of the hit area is raised to the content's top edge, so the region
                // extends over the full height of the scroll content.
                max.y = worldContentCorners[1].y;

                Vector3 mousePos = Input.mousePosition;
                Vector2 mousePosTimeline = MousePositionOnTimeline;
                float viewWidth = max.x - min.x;
                bool mouseIsInsideScrollView = mousePos.x > min.x && mousePos.x < max.x && mousePos.y > min.y && mousePos.y < max.y;
                // Collected every frame, including inactive controls, because culling may have
                // switched off controls that the box still covers.
                LevelEventControl_Base[] eventControls = editor.currentTabSection.containerTransform.GetComponentsInChildren<LevelEventControl_Base>(true);

                if (mouseIsInsideScrollView)
                {
                    // A selection starts on the frame Alt or the mouse goes down inside the view.
                    // Without Shift, the existing selection is cleared first.
                    if (Input.GetKeyDown(KeyCode.LeftAlt) || Input.GetKeyDown(KeyCode.Mouse0))
                    {
                        if (!Input.GetKey(KeyCode.LeftShift))
                        {
                            editor.DeselectAllEventControls();
                        }
                        startedSelection = true;
                        selectionBoxStartPos = mousePosTimeline;
                        // Content y runs downward while anchored y runs upward, so the stored y is
                        // negated.
                        selectionBox.anchoredPosition = new Vector2(mousePosTimeline.x, mousePosTimeline.y * -1);
                        float scrollAreaWidth = viewWidth * DefaultScrollAreaWidthPercentage;
                        // Auto-scroll zones are normally 10% of the view width at each edge. If
                        // the drag begins inside a zone, that zone shrinks to the distance from
                        // the edge so it does not start scrolling at once. Example: in a 1000 px
                        // view, a start 50 px from the right edge gives a 5% right zone.
                        rightScrollAreaWidthPercentage = mousePos.x > max.x - scrollAreaWidth ? (max.x - mousePos.x) / viewWidth : DefaultScrollAreaWidthPercentage;
                        leftScrollAreaWidthPercentage = mousePos.x < min.x + scrollAreaWidth ? (mousePos.x - min.x) / viewWidth : DefaultScrollAreaWidthPercentage;
                    }
                }

                // Once started, this continues every frame while both keys are held, even if the
                // pointer leaves the view.
                if (startedSelection)
                {
                    // compute scroll direction
                    float scrollAreaWidthRight = viewWidth * rightScrollAreaWidthPercentage;
                    float rightScrollAreaStart = max.x - scrollAreaWidthRight;
                    float scrollAreaWidthLeft = viewWidth * leftScrollAreaWidthPercentage;
                    float leftScrollAreaStart = min.x + scrollAreaWidthLeft;
                    float maxScrollAreaWidth = viewWidth * MinScrollAreaWidthPercentage;
                    int scrollDirection = 0;
                    float scrollZoneBlendFactor = 0;
                    // The blend grows from 0 at the zone's inner edge to 1 at the view edge, and
                    // is always 1 within the outer 2%. Example: a 100 px zone with the pointer 50
                    // px from the edge gives 0.5.
                    if (Input.mousePosition.x > rightScrollAreaStart)
                    {
                        scrollDirection = 1;
                        scrollZoneBlendFactor = mousePos.x > max.x - maxScrollAreaWidth ? 1f : (mousePos.x - rightScrollAreaStart) / scrollAreaWidthRight;
                    }
                    else if (Input.mousePosition.x < leftScrollAreaStart)
                    {
                        scrollDirection = -1;
                        scrollZoneBlendFactor = mousePos.x < min.x + maxScrollAreaWidth ? 1f : (leftScrollAreaStart - mousePos.x) / scrollAreaWidthLeft;
                    }
                    if (scrollDirection != 0)
                    {
                        scrollZoneBlendFactor = Mathf.Clamp(scrollZoneBlendFactor, 0, 1) * scrollDirection;
                        // selectionScrollSpeed is in pixels per second of unscaled time. It is
                        // divided by the content width to get a normalized step, and the result is
                        // clamped to 0..1.
                        float scrollvalue = selectionScrollSpeed * scrollZoneBlendFactor * RDTime.unscaledDeltaTime;
                        scrollRect.horizontalNormalizedPosition += scrollvalue / scrollviewContent.sizeDelta.x;
                        scrollRect.horizontalNormalizedPosition = Mathf.Clamp(scrollRect.horizontalNormalizedPosition, 0, 1);
                    }

                    // These hold the pointer's current corner clamped to the content, not sizes.
                    // The box runs from the smaller to the larger of the start and current
                    // coordinates.
                    float selectionWidth = Mathf.Clamp(mousePosTimeline.x, 0, scrollviewContent.sizeDelta.x);
                    float selectionHeight = Mathf.Clamp(mousePosTimeline.y, 0, usedRowCount * cellHeight);
                    float currentX = Mathf.Min(selectionWidth, selectionBoxStartPos.x);
                    float currentY = -Mathf.Min(selectionHeight, selectionBoxStartPos.y);

                    float width = Mathf.Abs(selectionWidth - selectionBoxStartPos.x);
                    float height = Mathf.Abs(selectionHeight - selectionBoxStartPos.y);

                    selectionBox.anchoredPosition = new Vector2(currentX, currentY);
                    selectionBox.sizeDelta = new Vector2(width, height);
                    // The box and each event rectangle are built in the same y-down space so that
                    // Overlaps can compare them. allowInverse below accepts negative sizes.
                    Rect selection = new Rect(selectionBox.anchoredPosition.x, selectionBox.anchoredPosition.y * -1, selectionBox.rect.width, selectionBox.rect.height);

                    foreach (var eventControl in eventControls)
                    {
                        RectTransform rtEvent = eventControl.GetComponent<RectTransform>();
                        Rect evCtrl = new Rect(rtEvent.anchoredPosition.x, rtEvent.anchoredPosition.y * -1, rtEvent.sizeDelta.x, rtEvent.sizeDelta.y);

                        if (selection.Overlaps(evCtrl, true))
                        {
                            // Only visible events that are not already shown as selected are
                            // picked. Advance-text events are picked only when their floating text
                            // shows its children.
                            if (!eventControl.isShownAsSelected && editor.EventIsVisible(eventControl.levelEvent))
                            {
                                bool show = true;
                                if (eventControl.levelEvent is LevelEvent_AdvanceText advanceText)
                                {
                                    show = advanceText.floatingText.showChildren;
                                }
                                if (show)
                                {
                                    eventControl.ShowAsSelected(true);
                                    PlayPassiveSoundIfCooldown("sndEditorEventSelectAdditional");
                                }
                            }
                        }
                        else // outside selection area
                        {
                            // Without Shift, controls that leave the box are deselected and
                            // removed from selectedControls right away. Newly covered ones are
                            // only added to selectedControls when the keys are released.
                            if (eventControl.isShownAsSelected && !Input.GetKey(KeyCode.LeftShift))
                            {
                                eventControl.ShowAsDeselected();
                                PlayPassiveSoundIfCooldown("sndEditorEventDeselect");
                                editor.selectedControls.Remove(eventControl);
                            }
                        }
                    }
                }
            }
            else if (Input.GetKeyUp(KeyCode.LeftAlt) || Input.GetKeyUp(KeyCode.Mouse0))
            {
                // On release, every control still shown as selected but not yet recorded is
                // committed to the editor's selection, and the box collapses.
                startedSelection = false;
                LevelEventControl_Base[] eventControls = editor.currentTabSection.containerTransform.GetComponentsInChildren<LevelEventControl_Base>(true);

                foreach (var evCtrl in eventControls)
                {
                    if (evCtrl.isShownAsSelected && !editor.selectedControls.Contains(evCtrl))
                    {
                        editor.AddEventControlToSelection(evCtrl, false);
                    }
                }

                selectionBox.sizeDelta = Vector2.zero;
            }

            // Selects every event, on all tabs, whose bar is the bar at the viewport centre.
            if (RDEditorUtils.CheckForKeyCombo(true, true, KeyCode.A))
            {
                float viewWidth = scrollview.rect.width;
                float centerScroll = -scrollviewContent.anchoredPosition.x + (viewWidth / 2f);
                int centerBar = GetBarAndBeatWithPosX(centerScroll).bar;
                foreach (var tabSection in editor.tabSections)
                {
                    foreach (LevelEventControl_Base evCtrl in tabSection.containerTransform.GetComponentsInChildren<LevelEventControl_Base>(true))
                    {
                        if (evCtrl.bar == centerBar && !editor.selectedControls.Contains(evCtrl))
                        {
                            evCtrl.ShowAsSelected(true);
                            editor.AddEventControlToSelection(evCtrl, false);
                        }

                    }
                }
                scrConductor.PlayImmediately("sndEditorEventSelectMultiple", 1, RDUtils.GetMixerGroup("LevelEditorActive"), 1, 0);
            }

            // Hides the scrollbar handle area when its track is 10 units wide or less.
            float scrollbarTotalWidth = scrollBarSlidingArea.transform.parent.GetComponent<RectTransform>().rect.width;
            scrollBarSlidingArea.gameObject.SetActive(scrollbarTotalWidth > 10f);

            // The cooldown uses unscaled time. The per-frame flag is reset here, at the end of
            // Update, so the next frame may play one passive sound again.
            soundTriggerTimer -= Time.unscaledDeltaTime;
            soundTriggeredThisFrame = false;
        }

        /// <summary>
        /// Activates only the bar numbers (with a 10 px margin) and event controls (with a 5 px
        /// margin) that overlap the viewport. Only the current tab's controls are considered. Each
        /// object's active state is changed only when it differs, avoiding redundant SetActive
        /// calls.
        /// </summary>
        void CullMaskedObjects()
        {
            Vector2 contentPos = scrollviewContent.anchoredPosition;
            Vector2 contentPosVert = scrollViewVertContent.anchoredPosition;
            float contentMinX = -contentPos.x;
            float contentMaxX = contentMinX + scrollview.rect.width;
            float contentMinY = contentPosVert.y;
            float contentMaxY = contentMinY + scrollViewVert.rect.height;

            foreach (var nr in cachedBarNumbers)
            {
                float numberX = nr.transform.localPosition.x;
                bool visible = numberX >= (contentMinX - 10) && numberX <= (contentMaxX + 10);
                nr.gameObject.SetActive(visible);
            }

            List<LevelEventControl_Base> eventControls = null;

            switch (editor.currentTab)
            {
                case Tab.Song:
                    eventControls = editor.eventControls_sounds;
                    break;

                case Tab.Rows:
                    if (editor.eventControls_rows.Any())
                    {
                        int currentRoom = editor.selectedRowsTabPageIndex;
                        int lastRowOfRoom = editor.LastRowOfRoom(currentRoom);
                        // A room's rows run from one past the previous room's last row up to its
                        // own last row. Example: if room 0 ends at row 3 and room 1 at row 6, room
                        // 1 covers rows 4..6. The sprite case below uses the same scheme.
                        int firstRowOfRoom = currentRoom == 0 ? 0 : editor.LastRowOfRoom(currentRoom - 1) + 1;
                        eventControls = editor.eventControls_rows.Where((_, index) => index <= lastRowOfRoom && index >= firstRowOfRoom).SelectMany(list => list).ToList();
                    }
                    break;

                case Tab.Actions:
                    eventControls = editor.eventControls_actions;
                    break;

                case Tab.Sprites:
                    if (editor.eventControls_sprites.Any())
                    {
                        int currentSprite = editor.selectedSpritesTabPageIndex;
                        int lastSpriteOfRoom = editor.LastSpriteOfRoom(currentSprite);
                        int firstSpriteOfRoom = currentSprite == 0 ? 0 : editor.LastSpriteOfRoom(currentSprite - 1) + 1;
                        eventControls = editor.eventControls_sprites.Where((_, index) => index <= lastSpriteOfRoom && index >= firstSpriteOfRoom).SelectMany(list => list).ToList();
                    }
                    break;

                case Tab.Rooms:
                    eventControls = editor.eventControls_rooms;
                    break;

                case Tab.Windows:
                    eventControls = editor.eventControls_windows;
                    break;
            }

            // Tabs with no case above, or empty lists, leave eventControls null, so only the bar
            // numbers are culled.
            if (eventControls == null) return;
            foreach (LevelEventControl_Base eventControl in eventControls)
            {
                var levelEvent = eventControl.levelEvent;
                RectTransform eventRT = eventControl.rt;
                Vector3 eventPos = eventRT.localPosition;
                Vector2 eventSize = eventRT.sizeDelta;
                float eventMinX = eventPos.x;
                float eventMaxX = eventMinX + eventSize.x;
                float eventMinY = -eventPos.y;
                float eventMaxY = eventMinY + eventSize.y;

                // Beat controls draw borders past their own rect: skipshot and subdivision borders
                // for oneshots, the held-beat border for classic and free-time beats, and the
                // duration border (minus 1) for actions. Their widths extend the right edge used
                // for the visibility test.
                if (levelEvent is LevelEvent_AddOneshotBeat oneshot)
                {
                    float skipWidth = ((LevelEventControl_AddClassicBeat)eventControl).skipshotBorder.rectTransform.sizeDelta.x;
                    eventMaxX += oneshot.skipshot ? skipWidth : 0;

                    float subdivWidth = ((LevelEventControl_AddClassicBeat)eventControl).subdivBorder.rectTransform.sizeDelta.x;
                    eventMaxX += oneshot.subdivisions > 1 ? subdivWidth : 0;
                }
                else if (levelEvent is LevelEvent_AddClassicBeat || levelEvent is LevelEvent_AddFreeTimeBeat || levelEvent is LevelEvent_PulseFreeTimeBeat)
                {
                    float heldbeatWidth = ((LevelEventControl_AddClassicBeat)eventControl).heldbeatBorder.rectTransform.sizeDelta.x;
                    eventMaxX += Mathf.Max(heldbeatWidth, 0);
                }
                else if (eventControl is LevelEventControl_Action actionCtrl && actionCtrl.durationBorder)
                {
                    eventMaxX += Mathf.Max(actionCtrl.durationBorder.rectTransform.sizeDelta.x - 1, 0);
                }

                const float padding = 5f;
                bool visible = eventMaxX + padding >= contentMinX && eventMinX - padding <= contentMaxX &&
                    eventMinY - padding <= contentMaxY && eventMaxY + padding >= contentMinY && 
                    eventControl.visible && editor.EventIsVisible(levelEvent);

                GameObject eventRTObj = eventControl.gameObject;
                if (!visible && eventRTObj.activeInHierarchy)
                {
                    eventRTObj.SetActive(false);
                }
                else if (visible && !eventRTObj.activeInHierarchy)
                {
                    eventRTObj.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Positions the playhead. During play, past the start bar and while not scrubbing, the
        /// position comes from the conductor's bar plus its progress through that bar. Otherwise it
        /// sits at the start of the start bar. Follow scrolling, the icon colours, the disabled-row
        /// overlay and the queued layout are handled afterwards.
        /// </summary>
        void LateUpdate()
        {
            if (editor.fullscreen) return;
            CullMaskedObjects();

            if (game != null && game.levelFinishedLoading && conductor != null && conductor.barNumber >= editor.startBar && !editor.scrubbing)
            {
                if (conductor.barNumberUpdateOnBar > 0)
                {
                    var updateBar = conductor.barNumberUpdateOnBar;
                    var setCPBEvent = GetClosestSetCPBEventWithBar(updateBar, setCrotchetsPerBarEvents);
                    if (setCPBEvent != null)
                    {
                        // Example: bar 3 with progress 0.5 and 8 crotchets per bar gives 3.5, so
                        // bar 3 and beat 8 × 0.5 + 1 = 5.
                        float currentBarAndBeatAsFloat = updateBar + Mathf.Clamp01(conductor.progressOnCurrentBar);
                        int bar = (int)currentBarAndBeatAsFloat;
                        float beat = setCPBEvent.crotchetsPerBar * (currentBarAndBeatAsFloat % 1) + 1;
                        if (bar < 1)
                        {
                            bar = 1;
                            beat = 1;
                        }
                        BarAndBeat currentBarAndBeat = new BarAndBeat(bar, beat);

                        float x = GetPosXFromBarAndBeat(currentBarAndBeat);
                        // Rounded so the playhead sits on a whole pixel.
                        x = Mathf.Round(x);
                        MovePlayHead(x);

                        if (followPlayhead)
                        {
                            UpdateWhereToGo();
                        }
                    }
                }
                else
                {
                    MovePlayHead(0);
                }
            }
            else
            {
                // The start bar is raised to at least 1 so the conversion always has a valid bar.
                int startBar = Math.Max(1, editor.startBar);
                float startX = GetPosXFromBarAndBeat(new BarAndBeat(startBar, 1));
                MovePlayHead(startX);
            }
            if (followPlayhead)
            {
                UpdateContentX(ContentLerpSpeed);
            }

            followPlayheadIcon.color = followPlayhead ? gc.followPlayhead_onColor : gc.followPlayhead_offColor;

            // First and Last follow the order in which AddBookmark added the bookmarks. The
            // previous icon also needs a current bookmark.
            bool hasBookmarks = bookmarks.Count > 0;
            bool hasPrevBookmark = hasBookmarks && currentBookmark != null && !bookmarks.First().isSelected;
            bool haveNextBookmark = hasBookmarks && !bookmarks.Last().isSelected;
            bookmarkPrevIcon.color = hasPrevBookmark ? gc.selectBookmark_onColor : gc.selectBookmark_offColor;
            bookmarkNextIcon.color = haveNextBookmark ? gc.selectBookmark_onColor : gc.selectBookmark_offColor;

            // The number of rows holding content. The rest of the visible rows are covered by
            // disabledRowsQuad. Example: 3 rows on the Rows tab with 4 visible rows gives one
            // empty row, so a 14 px quad.
            int cellCount;
            switch (editor.currentTab)
            {
                case Tab.Rows:
                    cellCount = editor.currentPageRowsData.Count;
                    break;

                case Tab.Rooms:
                    cellCount = VisibleRowsDefault;
                    break;

                case Tab.Sprites:
                    // Capped one row below the visible count.
                    cellCount = Mathf.Min(editor.currentPageSpritesData.Count, scaledRowCellCount - 1);
                    break;

                case Tab.Windows:
                    cellCount = VisibleRowsDefault;
                    break;

                default:
                    cellCount = scaledRowCellCount;
                    break;
            }

            int emptyRows = scaledRowCellCount - cellCount;
            int quadHeight = emptyRows * cellHeight;
            disabledRowsQuad.GetComponent<RectTransform>().sizeDelta = new Vector2(0, quadHeight);

            // The coroutine starts only when none is running, and the request flag is cleared
            // first. A request made while a run is in progress stays set and starts another run on
            // a later frame.
            if (!isUpdatingUI && shouldUpdateUI)
            {
                shouldUpdateUI = false;
                isUpdatingUI = true;
                StartCoroutine(UpdateUIInternalCo());
            }
        }

        /// <summary>
        /// Moves the playhead in content space and mirrors it on the scrollbar track at the same
        /// fraction of the content width, clamped to the track. Example: x 500 on 2000 px of
        /// content with a 400 px track gives 100.
        /// </summary>
        public void MovePlayHead(float pos)
        {
            playhead.LocalMoveX(pos);

            float playlineParentWidth = scrollbarLinesContainer.rect.width;
            float factor = playlineParentWidth / scrollviewContent.sizeDelta.x;

            playheadLine.AnchorPosX(Mathf.Clamp(playhead.anchoredPosition.x * factor, 0, playlineParentWidth));
        }

        public void ToggleFollowPlayhead()
        {
            followPlayhead = !followPlayhead;
            scrConductor.PlayImmediately(followPlayhead ? "sndEditorToggleFollowOn" : "sndEditorToggleFollowOff", 1, RDUtils.GetMixerGroup("LevelEditorTimeline"), 1, 0);
        }

        public void UnfollowPlayhead()
        {
            followPlayhead = false;
        }

        /// <summary>
        /// Treats the rect as extending downward from its anchored position. The bounds are strict,
        /// so points on an edge are outside.
        /// </summary>
        bool PointInsideRect(RectTransform rect, Vector2 point)
        {
            if (point.x > rect.anchoredPosition.x && point.x < rect.anchoredPosition.x + rect.sizeDelta.x &&
                point.y > rect.anchoredPosition.y - rect.sizeDelta.y && point.y < rect.anchoredPosition.y)
            {
                return true;
            }
            return false;
        }
        #region grid

        /// <summary>
        /// Builds a single-cell tile: transparent, with a one-pixel white column at x = 0 and a
        /// one-pixel white row at y = 0. Repeat wrap lets a uvRect measured in cells tile it once
        /// per cell, and point filtering keeps the lines one pixel sharp.
        /// </summary>
        public static Texture2D GetGridTexture(int cellWidth, int cellHeight)
        {
            Texture2D texture = new Texture2D(cellWidth, cellHeight, TextureFormat.Alpha8, false);
            for (int y = 0; y < texture.height; y++)
            {
                for (int x = 0; x < texture.width; x++)
                {
                    texture.SetPixel(x, y, Color.clear);
                }
            }

            for (int y = 0; y < texture.height; y++)
            {
                for (int xOffset = 0; xOffset < 1; xOffset++)
                {
                    texture.SetPixel(xOffset, y, Color.white);
                }
            }

            for (int x = 0; x < texture.width; x++)
            {
                for (int yOffset = 0; yOffset < 1; yOffset++)
                {
                    texture.SetPixel(x, yOffset, Color.white);
                }
            }

            texture.wrapMode = TextureWrapMode.Repeat;
            texture.filterMode = FilterMode.Point;
            texture.Apply();
            return texture;
        }

        /// <summary>
        /// A uvRect of beatCount by rows tiles the grid cell once per beat and row. The beat lines
        /// cover only 0.2 of a tile vertically and always use the default-vertical-zoom texture.
        /// </summary>
        void ResizeGrid(int beatCount)
        {
            int rows = usedRowCount;

            grid.GetComponent<RectTransform>().sizeDelta = new Vector2(beatCount * cellWidth, rows * cellHeight);
            var gridImage = grid.GetComponent<RawImage>();
            gridImage.uvRect = new Rect(0, 0, beatCount, rows);
            gridImage.texture = gridTextures[zoomVertIndex][zoomIndex];

            var beatLinesRT = beatLines.GetComponent<RectTransform>();
            beatLinesRT.sizeDelta = new Vector2(beatCount * cellWidth, beatLinesRT.sizeDelta.y);
            var beatLinesImage = beatLines.GetComponent<RawImage>();
            beatLinesImage.uvRect = new Rect(0, 0, beatCount, 0.2f);
            beatLinesImage.texture = gridTextures[1][zoomIndex];
        }

        #endregion

        /// <summary>
        /// The Sprites tab derives the lowest row from its header count minus 2. Rows and Actions
        /// scan their events, skipping plain LevelEvent_Base instances. Every other tab gets 0. The
        /// grid is then resized immediately rather than through the coroutine.
        /// </summary>
        public void UpdateMaxUsedY()
        {
            maxUsedY = 0;

            if (editor.currentTab == Tab.Sprites)
            {
                maxUsedY = tabSection_sprites.spriteHeaders.Count - 2;
            }
            else if (editor.currentTab == Tab.Rows || editor.currentTab == Tab.Actions)
            {
                foreach (LevelEventControl_Base eventControl in editor.eventControls)
                {
                    if (eventControl.tabSection.tab == editor.currentTab && eventControl.levelEvent.GetType() != typeof(LevelEvent_Base))
                    {
                        maxUsedY = Mathf.Max(eventControl.levelEvent.y, maxUsedY);
                    }
                }
            }

            ApplyNewMaxUsedY();
        }

        /// <summary>
        /// Changes only the grid height and keeps the uv widths from the last layout. The vertical
        /// content is sized to the rows beyond the visible ones; for example, 8 used rows with 4
        /// visible at 14 px give 56.
        /// </summary>
        private void ApplyNewMaxUsedY()
        {
            int rows = usedRowCount;

            var gridRect = grid.GetComponent<RectTransform>();
            gridRect.SizeDeltaY(rows * cellHeight);
            var gridImage = grid.GetComponent<RawImage>();
            gridImage.uvRect = new Rect(0, 0, gridImage.uvRect.width, rows);
            gridImage.texture = gridTextures[zoomVertIndex][zoomIndex];

            var beatLinesRT = beatLines.GetComponent<RectTransform>();
            beatLinesRT.SizeDeltaY(beatLinesRT.sizeDelta.y);
            var beatLinesImage = beatLines.GetComponent<RawImage>();
            beatLinesImage.uvRect = new Rect(0, 0, beatLinesImage.uvRect.width, 0.2f);
            beatLinesImage.texture = gridTextures[1][zoomIndex];

            scrollViewVertContent.SizeDeltaY((rows - scaledRowCellCount) * cellHeight);
        }

        /// <summary>
        /// The panel height and the SetRowXs cache are updated immediately, and the rest is left to
        /// the coroutine. Each call overwrites shouldUpdateUIControls, so the latest caller decides
        /// whether all controls refresh.
        /// </summary>
        public void UpdateUI(bool updateControls = true)
        {
            UpdateTimelineHeight();
            UpdateSetBeatModifiersCache();
            shouldUpdateUIControls = updateControls;
            shouldUpdateUI = true;
        }

        /// <summary>
        /// Refreshes only the classic-beat controls in eventControls_rows[row].
        /// </summary>
        public void UpdateClassicControlsForRow(int row)
        {
            foreach (LevelEventControl_Base eventControl in editor.eventControls_rows[row])
            {
                if (eventControl is LevelEventControl_AddClassicBeat)
                {
                    eventControl.UpdateUI();
                }
            }
        }

        #region helpers

        /// <summary>
        /// Expects the list in ascending bar order. It scans from the end and returns the last
        /// event whose bar is at or before the given bar. Example: events at bars 1 and 5 give the
        /// first for bar 4 and the second for bar 5. It returns null if none qualifies.
        /// </summary>
        public static LevelEvent_SetCrotchetsPerBar GetClosestSetCPBEventWithBar(int bar, List<LevelEvent_SetCrotchetsPerBar> cpbEvents)
        {
            for (int i = cpbEvents.Count - 1; i >= 0; i--)
            {
                if ((bar - cpbEvents[i].bar) >= 0)
                {
                    return cpbEvents[i];
                }
            }
            Debug.LogWarning("this should never happen");
            return null;
        }

        /// <summary>
        /// Returns the latest active SetRowXs event on the row at or before the position. Positions
        /// are compared as x, so unnormalized bar/beat pairs compare correctly.
        /// </summary>
        public LevelEvent_SetRowXs GetClosestSetBeatModifiersEventWithRow(int row, BarAndBeat barAndBeat)
        {
            for (int i = setBeatModifiersEvents.Count - 1; i >= 0; i--)
            {
                LevelEvent_SetRowXs evt = setBeatModifiersEvents[i];
                if (row == evt.row &&
                    GetPosXFromBarAndBeat(barAndBeat) >= GetPosXFromBarAndBeat(evt.barAndBeat) && 
                    evt.active)
                {
                    return evt;
                }
            }
            return null;
        }

        /// <summary>
        /// A round trip through pixels that normalizes beats spilling past the bar. Example: with 8
        /// crotchets, bar 1 beat 10 is column 9, which becomes bar 2 beat 2.
        /// </summary>
        public BarAndBeat FixBarAndBeat(BarAndBeat barAndBeat)
        {
            return GetBarAndBeatWithPosX(GetPosXFromBarAndBeat(barAndBeat));
        }

        public float GetPosXFromBarAndBeat(int bar, float beat, bool debug = false)
        {
            return GetColumnFromBarAndBeat(bar, beat, setCrotchetsPerBarEvents, debug) * cellWidth;
        }

        public float GetPosXFromBarAndBeat(BarAndBeat position, bool debug = false)
        {
            return GetColumnFromBarAndBeat(position, setCrotchetsPerBarEvents, debug) * cellWidth;
        }

        public float GetPosXFromBarAndBeat(BarAndBeat position, List<LevelEvent_SetCrotchetsPerBar> cpbEvents, bool debug = false)
        {
            return GetColumnFromBarAndBeat(position, cpbEvents, debug) * cellWidth;
        }

        public static float GetColumnFromBarAndBeat(BarAndBeat position, List<LevelEvent_SetCrotchetsPerBar> cpbEvents, bool debug)
        {
            return GetColumnFromBarAndBeat(position.bar, position.beat, cpbEvents, debug);
        }

        /// <summary>
        /// The column is the bars since the governing event times its crotchets, plus each earlier
        /// segment's length times its own crotchets, plus beat - 1. Example: events at bar 1 (8)
        /// and bar 5 (4), and bar 6 beat 2: (6 - 5) × 4 = 4, plus (5 - 1) × 8 = 32, plus 1, giving
        /// 37.
        /// </summary>
        public static float GetColumnFromBarAndBeat(int bar, float beat, List<LevelEvent_SetCrotchetsPerBar> cpbEvents, bool debug)
        {
            if (debug)
            {
                print("bar: " + bar + ",  beat:" + beat);
            }

            LevelEvent_SetCrotchetsPerBar closestEvent = GetClosestSetCPBEventWithBar(bar, cpbEvents);
            int column = 0;
            int indexOfClosest = cpbEvents.IndexOf(closestEvent);

            column = (bar - closestEvent.bar) * closestEvent.crotchetsPerBar;
            for (int i = indexOfClosest; i > 0; i--)
            {
                column += (cpbEvents[i].barAndBeat.bar - cpbEvents[i - 1].barAndBeat.bar) * cpbEvents[i - 1].crotchetsPerBar;
            }

            return (column + (beat - 1));
        }

        /// <summary>
        /// Row y values are zero or negative going down, and positive input is treated as 0.
        /// Integer division truncates, and the result is clamped to the used rows. Example:
        /// cellHeight 14 and y -30 give row 2.
        /// </summary>
        public int GetRowIndexWithPosY(int y)
        {
            y = Math.Min(0, y);
            int maxRowIndex = usedRowCount - 1;
            return Math.Max(Math.Min(Math.Abs(y / cellHeight), maxRowIndex), 0);
        }

        /// <summary>
        /// Returns the top edge of the row, with y negative going down.
        /// </summary>
        public float GetPosYFromRowIndex(int rowIndex)
        {
            return -cellHeight * rowIndex;
        }

        /// <summary>
        /// Walks the events from last to first and uses the first one starting at or before posX.
        /// The beat keeps its fraction. Example: one event at bar 1 with 8 crotchets and cellWidth
        /// 14 gives posX 140 → column 10 → bar 2 beat 3. posX is first raised to minX.
        /// </summary>
        public BarAndBeat GetBarAndBeatWithPosX(float posX, List<LevelEvent_SetCrotchetsPerBar> cpbEvents = null, float minX = 0)
        {
            posX = Mathf.Max(minX, posX);

            if (cpbEvents == null)
            {
                cpbEvents = setCrotchetsPerBarEvents;
            }

            for (int cpbePopi = 0; cpbePopi < cpbEvents.Count; cpbePopi++)
            {
                int i = cpbEvents.Count - 1 - cpbePopi;

                LevelEvent_SetCrotchetsPerBar evt = cpbEvents[i];
                float evtPos = GetPosXFromBarAndBeat(new BarAndBeat(evt.bar, 1), cpbEvents);

                if (posX >= evtPos)
                {
                    int bar = evt.bar + Mathf.FloorToInt((posX - evtPos) / (cellWidth * evt.crotchetsPerBar));
                    float beat = (((posX - evtPos) / cellWidth) % (evt.crotchetsPerBar)) + 1;
                    return new BarAndBeat(bar, beat);
                }
            }
            Debug.LogError("this should never happen!");
            return new BarAndBeat(1, 1);
        }

        /// <summary>
        /// Same walk as GetBarAndBeatWithPosX, but in columns, so it needs no cell width and can be
        /// static. It works on a reversed copy so the caller's list is left in its order.
        /// </summary>
        public static BarAndBeat GetBarAndBeatWithColumn(float column, List<LevelEvent_SetCrotchetsPerBar> cpbEvents)
        {
            column = Mathf.Max(0, column);

            List<LevelEvent_SetCrotchetsPerBar> reversed = new List<LevelEvent_SetCrotchetsPerBar>(cpbEvents);
            reversed.Reverse();

            foreach (LevelEvent_SetCrotchetsPerBar evt in reversed)
            {
                float evtPos = GetColumnFromBarAndBeat(new BarAndBeat(evt.bar, 1), cpbEvents, false);

                if (column >= evtPos)
                {
                    int bar = evt.bar + Mathf.FloorToInt((column - evtPos) / evt.crotchetsPerBar);
                    float beat = ((column - evtPos) % (evt.crotchetsPerBar)) + 1;
                    return new BarAndBeat(bar, beat);
                }
            }
            Debug.LogError("this should never happen!");
            return new BarAndBeat(1, 1);
        }

        LevelEvent_SetCrotchetsPerBar defaultCPB;
        /// <summary>
        /// When set, this list replaces the one built from the Song tab, so conversions can run
        /// against a substitute signature list.
        /// </summary>
        public List<LevelEvent_SetCrotchetsPerBar> setCrotchetsPerBarEventsTemp;
        /// <summary>
        /// Rebuilt on every read from the default event plus each SetCrotchetsPerBar control on the
        /// Song tab, then ordered by sortOrder. Callers that loop should read it once.
        /// </summary>
        public List<LevelEvent_SetCrotchetsPerBar> setCrotchetsPerBarEvents
        {
            get
            {
                if (setCrotchetsPerBarEventsTemp != null) return setCrotchetsPerBarEventsTemp;

                List<LevelEvent_SetCrotchetsPerBar> cpbList = new List<LevelEvent_SetCrotchetsPerBar>();
                cpbList.Add(defaultCPB);

                foreach (LevelEventControl_Base eventControl in editor.eventControls_sounds)
                {
                    var evBase = eventControl.GetComponent<LevelEventControl_Base>().levelEvent;
                    if (evBase is LevelEvent_SetCrotchetsPerBar)
                    {
                        cpbList.Add(evBase as LevelEvent_SetCrotchetsPerBar);
                    }
                }

                return cpbList.OrderBy(i => i.sortOrder).ToList();
            }
        }

        /// <summary>
        /// Rebuilt on every read. Each PlaySong contributes a temporary BPM entry at its own
        /// position with its own BPM. The layout coroutine finds a song's starting tempo by
        /// matching this entry's sortOrder to the song's.
        /// </summary>
        public List<LevelEvent_SetBeatsPerMinute> setBeatsPerMinuteEvents
        {
            get
            {
                List<LevelEvent_SetBeatsPerMinute> bpmList = new List<LevelEvent_SetBeatsPerMinute>();

                foreach (LevelEventControl_Base eventControl in editor.eventControls_sounds)
                {
                    var evBase = eventControl.GetComponent<LevelEventControl_Base>().levelEvent;
                    if (evBase is LevelEvent_SetBeatsPerMinute)
                    {
                        bpmList.Add((LevelEvent_SetBeatsPerMinute)evBase);
                    }
                    else if (evBase is LevelEvent_PlaySong)
                    {
                        LevelEvent_SetBeatsPerMinute temp = new LevelEvent_SetBeatsPerMinute()
                        {
                            bar = evBase.bar,
                            beat = evBase.beat,
                            beatsPerMinute = (evBase as LevelEvent_PlaySong).beatsPerMinute,
                        };
                        bpmList.Add(temp);
                    }
                }

                return bpmList.OrderBy(i => i.sortOrder).ToList();
            }
        }

        /// <summary>
        /// Built lazily on first access, and rebuilt by every UpdateUI.
        /// </summary>
        List<LevelEvent_SetRowXs> _setBeatModifiersEvents;
        public List<LevelEvent_SetRowXs> setBeatModifiersEvents
        {
            get
            {
                if (_setBeatModifiersEvents == null)
                {
                    UpdateSetBeatModifiersCache();
                }
                return _setBeatModifiersEvents;
            }
        }

        /// <summary>
        /// Collects every SetRowXs event from all rows, ordered by sortOrder.
        /// GetClosestSetBeatModifiersEventWithRow relies on this order.
        /// </summary>
        public void UpdateSetBeatModifiersCache()
        {
            List<LevelEvent_SetRowXs> temp = new List<LevelEvent_SetRowXs>();

            foreach (List<LevelEventControl_Base> rowList in editor.eventControls_rows)
            {
                foreach (LevelEventControl_Base eventControl in rowList)
                {
                    var evBase = eventControl.GetComponent<LevelEventControl_Base>().levelEvent;
                    if (evBase is LevelEvent_SetRowXs)
                    {
                        temp.Add(evBase as LevelEvent_SetRowXs);
                    }
                }
            }

            _setBeatModifiersEvents = temp.OrderBy(i => i.sortOrder).ToList();
        }

        /// <summary>
        /// Widens the number strip to cover the bars, then lays out one label per bar starting at
        /// columnStart. Example: columnStart 0, 4 bars of 8 and cellWidth 14 give (1 + 32) × 14 =
        /// 462 px. Label z is bar z + 1, reused from the cache when present, and bar 1 is nudged
        /// right by 5 px.
        /// </summary>
        private void CreateNumbers(int columnStart, int barNumberStart, int barCount, int crotchetsPerBar)
        {
            RectTransform numbersRT = numbersContainer as RectTransform;
            int cpbStart = columnStart + 1;
            int percentageNumberX = (cpbStart + barCount * crotchetsPerBar) * cellWidth;
            numbersRT.sizeDelta = new Vector2(percentageNumberX, numbersRT.sizeDelta.y);

            int barsLoop = barNumberStart - 1;
            for (int z = barsLoop; z < barsLoop + barCount; z++)
            {
                bool createdNewBarNumberGO = cachedBarNumbers.Count <= z;
                RectTransform numberTransform = createdNewBarNumberGO ?
                    Instantiate(barNumberPrefab).GetComponent<RectTransform>() :
                    cachedBarNumbers[z];

                if (createdNewBarNumberGO)
                {
                    string number = (z + 1).ToString();
                    numberTransform.gameObject.name = "Bar " + number;
                    numberTransform.SetParent(numbersContainer, false);
                    numberTransform.GetComponent<Text>().text = number;
                    cachedBarNumbers.Add(numberTransform);
                }
                else
                {
                    numberTransform.gameObject.SetActive(true);
                }

                float xOffset = z == 0 ? BarNumberHalfWidth / 2f : 0;
                float xPos = (columnStart + (z - barsLoop) * crotchetsPerBar) * cellWidth + xOffset;
                numberTransform.anchoredPosition = numberTransform.anchoredPosition.WithX(xPos);
            }
        }

        /// <summary>
        /// shouldUpdateUI requests a layout, isUpdatingUI marks a run in progress, and
        /// shouldUpdateUIControls asks the run to refresh every control.
        /// </summary>
        bool shouldUpdateUIControls = false;
        bool shouldUpdateUI = false;
        bool isUpdatingUI;
        /// <summary>
        /// The layout pass. It walks all events to lay out song waveforms and find the last bar and
        /// lowest row, then sizes the content, scrollbar lines, grid and row lists. It restores the
        /// zoomed view centre and rebuilds the bar numbers and barColumns. Clip loads yield, so the
        /// run can span several frames.
        /// </summary>
        private IEnumerator UpdateUIInternalCo()
        {
            float maxWidth = width;
            int maxBar = 0;
            maxUsedY = 0;
            int waveIndex = 0;
            foreach (var eventControl in editor.eventControls)
            {
                var levelEvent = eventControl.levelEvent;
                if (hasZoomed || hasZoomedVert)
                {
                    eventControl.UpdateUI();
                }

                // Clip loading yields until it finishes. A failed load skips the rest of this
                // event's handling, including its row contribution.
                if (levelEvent is LevelEvent_PlaySong && !string.IsNullOrEmpty(((LevelEvent_PlaySong)levelEvent).song.filename))
                {
                    LevelEvent_PlaySong playSong = (LevelEvent_PlaySong)levelEvent;

                    CoroutineWithData loadAudio = new CoroutineWithData(this, RDEditorUtils.AudioClipFromFilename(playSong.song.filename));
                    yield return loadAudio.coroutine;
                    RDAudioLoadResult result = (RDAudioLoadResult)loadAudio.result;
                    var clip = result.clip;

                    var loadType = result.type;
                    if (loadType != RDAudioLoadType.SuccessInternalClipLoaded && loadType != RDAudioLoadType.SuccessStreamingClipLoaded)
                    {
                        printe("clip wasn't loaded successfully: " + playSong.song.filename);
                        continue;
                    }

                    var evBpmEvents = setBeatsPerMinuteEvents;

                    float bpmValueInSeconds = clip.length;
                    float offset = playSong.song.offsetInSeconds;
                    // The fraction of the clip hidden by the song offset, which is where the first
                    // waveform segment starts.
                    float uvX = offset / clip.length;

                    LevelEvent_SetBeatsPerMinute currentBpmEvt = null;
                    int index = 0;
                    // From the song's own BPM entry onward, each later BPM change closes a segment
                    // drawn at the previous tempo. widthOfOneSecond is actually the whole clip's
                    // width at that tempo. Example: a 120 s clip at 120 bpm with 14 px cells is
                    // 3360 px, so a 336 px segment covers 0.1 of the clip.
                    foreach (LevelEvent_SetBeatsPerMinute bpmEvt in evBpmEvents)
                    {
                        if (bpmEvt.sortOrder == playSong.sortOrder)
                        {
                            currentBpmEvt = bpmEvt;
                            continue;
                        }

                        if (currentBpmEvt != null && bpmEvt.sortOrder > currentBpmEvt.sortOrder)
                        {
                            float bpm = (currentBpmEvt.beatsPerMinute / 60f);
                            float widthOfOneSecond = bpmValueInSeconds * bpm * cellWidth;

                            float quadX = GetPosXFromBarAndBeat(bpmEvt.barAndBeat);
                            float quadXCurrent = GetPosXFromBarAndBeat(currentBpmEvt.barAndBeat);

                            float waveWidth = quadX - quadXCurrent;
                            float uvWidth = waveWidth / widthOfOneSecond;

                            SetWaveTexture(waveIndex, quadXCurrent, uvX, uvWidth, clip, waveWidth);
                            uvX += uvWidth;

                            maxWidth = Mathf.Max(quadX + waveWidth, maxWidth);
                            waveIndex++;

                            currentBpmEvt = bpmEvt;
                        }

                        index++;
                    }

                    // Whatever the BPM segments did not cover is drawn at the last tempo from its
                    // start position.
                    if (uvX < 1) // set last wave
                    {
                        float bpm = (currentBpmEvt.beatsPerMinute / 60f);
                        float widthOfOneSecond = bpmValueInSeconds * bpm * cellWidth;

                        float quadX = GetPosXFromBarAndBeat(currentBpmEvt.barAndBeat);

                        float restWidth = (1 - uvX);
                        float waveWidth = widthOfOneSecond * restWidth;
                        float uvWidth = restWidth;

                        SetWaveTexture(waveIndex, quadX, uvX, uvWidth, clip, waveWidth);

                        maxWidth = Mathf.Max(quadX + waveWidth, maxWidth);
                        waveIndex++;
                    }
                }
                else
                {
                    // Songs are measured by their waveforms, and every other event by its bar.
                    maxBar = Mathf.Max(maxBar, levelEvent.bar);
                }

                if (eventControl.tabSection.tab == editor.currentTab && eventControl.levelEvent.GetType() != typeof(LevelEvent_Base))
                {
                    maxUsedY = Mathf.Max(eventControl.levelEvent.y, maxUsedY);
                }
            }

            if (editor.currentTab == Tab.Sprites)
            {
                maxUsedY = tabSection_sprites.spriteHeaders.Count - 2;
            }

            if (editor.eventControls.Count > 0)
            {
                // Beat 0 is one column before the start of the last used bar.
                maxWidth = Mathf.Max(maxWidth, GetPosXFromBarAndBeat(maxBar, 0));
            }

            // Adds two 8-cell bars of padding after the furthest content.
            maxWidth += 2 * cellWidth * 8;

            // Removes wave objects left over from a previous layout that had more segments.
            while (waveIndex < wavesContainer.childCount)
            {
                Destroy(wavesContainer.GetChild(waveIndex).gameObject);
                waveIndex++;
            }

            // Captured before resizing, because the zoom recentring below scales these old
            // centres.
            float previousCenter = center;
            float previousCenterVert = centerVert;

            scrollviewContent.sizeDelta = scrollviewContent.sizeDelta.WithX(maxWidth);
            scrollViewVertContent.SizeDeltaY((usedRowCount - scaledRowCellCount) * cellHeight);

            float totalWidth = scrollbarLinesContainer.rect.width;
            float factor = totalWidth / scrollviewContent.sizeDelta.x;

            // Each bookmark's scrollbar line sits at the same fraction of the track as the
            // bookmark does of the content.
            foreach (var bookmark in bookmarks)
            {
                bookmark.lineRect.AnchorPosX(Mathf.Clamp(bookmark.rt.anchoredPosition.x * factor, 0, totalWidth));
            }

            if (hasZoomed)
            {
                // Keeps the same musical point centred. Example: centre 700 at factor 1 becomes
                // 1400 at factor 2.
                CenterOnPosition((zoomFactors[zoomIndex] / zoomFactors[previousZoomIndex]) * previousCenter, 0);
                previousZoomIndex = zoomIndex;
                hasZoomed = false;
            }

            if (hasZoomedVert)
            {
                CenterOnVertPosition((zoomVertFactors[zoomVertIndex] / zoomVertFactors[previousZoomVertIndex]) * previousCenterVert, 0);
                previousZoomVertIndex = zoomVertIndex;
                hasZoomedVert = false;
            }

            // Rounded up so the grid covers the whole content width.
            int beats = Mathf.CeilToInt(maxWidth / cellWidth);
            ResizeGrid(beats);

            RectTransform classic = tabSection_rows.rowsListRect, freetime = tabSection_rooms.listRect, misc = tabSection_windows.listRect;
            // Moves the bottom of the row lists down by the height beyond four rows.
            float yOffset = this.height - (4 * cellHeight);
            classic.offsetMin = classic.offsetMin.WithY(yOffset);
            freetime.offsetMin = freetime.offsetMin.WithY(yOffset);
            misc.offsetMin = misc.offsetMin.WithY(yOffset);

            tabSection_sprites.headersListRect.SizeDeltaY(cellHeight * (editor.currentPageSpritesData.Count + 1));

            // Every label is hidden first. CreateNumbers reactivates the bars it lays out, and
            // culling then hides those off screen.
            foreach (Transform transform in numbersContainer)
            {
                transform.gameObject.SetActive(false);
            }

            // Bars between two signature events are laid out with the earlier event's crotchets.
            // The last event runs to two bars past the content's end. barColumns gains one start
            // column per bar; for example, events at bar 1 (8) and bar 3 (4) give 0, 8, 16, 20,
            // and so on.
            int cpbIndex = 0;
            int columnStart = 0;
            List<LevelEvent_SetCrotchetsPerBar> cpbEvents = setCrotchetsPerBarEvents;

            barColumns = new List<int>();
            barColumns.Add(0);

            foreach (LevelEvent_SetCrotchetsPerBar num in cpbEvents)
            {
                if (cpbIndex != 0)
                {
                    var prevCPB = cpbEvents[cpbIndex - 1];
                    int barCount = num.bar - prevCPB.bar;
                    CreateNumbers(columnStart, prevCPB.bar, barCount, prevCPB.crotchetsPerBar);

                    int barsLoop = prevCPB.bar;
                    for (int z = barsLoop; z < barsLoop + barCount; z++)
                    {
                        barColumns.Add(barColumns.Last() + prevCPB.crotchetsPerBar);
                    }

                    columnStart += barCount * prevCPB.crotchetsPerBar;
                }
                if (cpbIndex == cpbEvents.Count - 1)
                {
                    int lastBar = GetBarAndBeatWithPosX((int)maxWidth, cpbEvents).bar + 2;
                    int barCount = lastBar - num.bar;
                    CreateNumbers(columnStart, num.bar, barCount, num.crotchetsPerBar);

                    int barsLoop = num.bar;
                    for (int z = barsLoop; z < barsLoop + barCount; z++)
                    {
                        barColumns.Add(barColumns.Last() + num.crotchetsPerBar);
                    }

                    // hide rest numbers
                    for (int i = lastBar - 1; i < cachedBarNumbers.Count; i++)
                    {
                        // Cached labels beyond the laid-out bars are parked at x = -100.
                        RectTransform number = cachedBarNumbers[i];
                        number.anchoredPosition = new Vector2(-100, number.anchoredPosition.y);
                    }
                }

                cpbIndex++;
            }

            // A full refresh happens only if the latest UpdateUI asked for it.
            if (shouldUpdateUIControls)
            {
                foreach (var eventControl in editor.eventControls)
                {
                    eventControl.UpdateUI();
                }
            }

            // Cleared before the final yield, so LateUpdate may start the next queued run.
            isUpdatingUI = false;

            yield return null;
        }

        /// <summary>
        /// Entry bar - 1 holds the column where that bar starts, built by the layout coroutine.
        /// </summary>
        [NonSerialized]
        public List<int> barColumns;

        /// <summary>
        /// Reuses the wave child at this index or instantiates a new one. It places and sizes it,
        /// then shows the slice uvX..uvX + uvWidth of the clip's cached texture. Each call assigns
        /// a fresh material copy, so segments keep separate _width values. That value is the full
        /// clip width scaled by the screen width over 352.
        /// </summary>
        private void SetWaveTexture(int index, float quadX, float uvX, float uvWidth, AudioClip clip, float waveWidth)
        {
            GameObject waveGO = index < wavesContainer.childCount ?
                wavesContainer.GetChild(index).gameObject :
                Instantiate(wavePrefab);

            RectTransform waveRT = waveGO.GetComponent<RectTransform>();
            waveRT.anchoredPosition = new Vector3(quadX, 0);
            waveRT.sizeDelta = waveRT.sizeDelta.WithX(waveWidth);
            waveRT.SetParent(wavesContainer, false);

            string clipName = clip.name;

            if (!cachedWaveTextures.ContainsKey(clipName))
            {
                cachedWaveTextures[clipName] = AudioSamplesToTexture.AudioClipToTexture(clip);
            }

            const float CanvasWaveTextureWidth = 352f;
            float wavePowerfulness = Screen.width / CanvasWaveTextureWidth;
            float materialWidth = waveWidth / uvWidth * wavePowerfulness;
            RawImage waveImage = waveGO.GetComponent<RawImage>();
            waveImage.texture = cachedWaveTextures[clipName];
            waveImage.material = Instantiate(waveImage.material);
            waveImage.material.name = "WaveMaterial";
            waveImage.material.SetFloat("_width", materialWidth);
            waveImage.uvRect = new Rect(uvX, 0, uvWidth, 1);
        }
        #endregion

        #region selection box
        /// <summary>
        /// Box-selection state used by Update. The zone percentages are set when a drag starts, and
        /// startedSelection stays true until Alt or the mouse is released.
        /// </summary>
        public RectTransform selectionBox;
        public float selectionScrollSpeed;
        private Vector2 selectionBoxStartPos;
        private float leftScrollAreaWidthPercentage;
        private float rightScrollAreaWidthPercentage;
        public bool disableBoxSelection;
        /// <summary>
        /// The default edge-scroll zone as a fraction of the view width. CenterOnPlayhead also uses
        /// it as a tween duration.
        /// </summary>
        const float DefaultScrollAreaWidthPercentage = 0.1f;
        /// <summary>
        /// Within this outer fraction of the view width, auto-scroll always runs at full speed.
        /// </summary>
        const float MinScrollAreaWidthPercentage = 0.02f;
        private bool useMaxSpeedForLeftScrolling;
        private bool useMaxSpeedForRightScrolling;
        private bool startedSelection;

        #endregion

        const int BarNumberHalfWidth = 10;

        /// <summary>
        /// Counts down in Update. A passive sound can play only once it reaches zero.
        /// </summary>
        public float soundTriggerTimer;
        public float soundTriggerCooldown = 0.075f;
        private bool soundTriggeredThisFrame;
        /// <summary>
        /// Limits passive sounds to one per frame and one per 0.075 s. Dragging a box across many
        /// events therefore does not play a burst of sounds.
        /// </summary>
        public void PlayPassiveSoundIfCooldown(string sound, float pitch = 1.0f)
        {
            if (soundTriggeredThisFrame) return;
            if (soundTriggerTimer <= 0)
            {
                scrConductor.PlayImmediately(sound, 1, RDUtils.GetMixerGroup("LevelEditorPassive"), pitch, 0);
                soundTriggerTimer = soundTriggerCooldown;
                soundTriggeredThisFrame = true;
            }
        }

        #region scrolling

        /// <summary>
        /// Kept so that a new scroll request can kill the running tween on the same axis.
        /// </summary>
        Tween positionXTween, positionYTween;
        #endregion
    }
}
