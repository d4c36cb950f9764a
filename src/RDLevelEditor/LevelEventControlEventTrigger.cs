/*
 * Turns pointer input on one timeline event control into editor actions: hover highlights,
 * selection, enabling and disabling, deletion, moving, and stretching of beat events. A press
 * fixes the grab point (control position, cell and grabbed region), and later drag and hover calls
 * measure the mouse against it. Beginning a drag marks every selected control as dragging and
 * copies the timeline's crotchets-per-bar events into a temporary list. Dragging either moves the
 * whole selection, horizontally by whole snap cells and vertically by whole rows, or resizes
 * classic and oneshot beat controls from an edge. Ending the drag clears the flags and the
 * temporary copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RDLevelEditor
{
	public class LevelEventControlEventTrigger : RDEventTrigger
	{
		/// <summary>
		/// Left x of the control at the last recalculation, read from currentTransform's local
		/// position; the X-inside-cell measurements and horizontal snapping are relative to it.
		/// </summary>
		private float currentPosX;

		/// <summary>
		/// Absolute value of the control's local y, truncated to an int, so row offsets are counted
		/// from it as positive whole pixels.
		/// </summary>
		private int currentPosY;

		/// <summary>
		/// Snap-cell index of the grab point inside the control, set on press; a drag moves the
		/// control only once the mouse leaves this cell.
		/// </summary>
		private int currentCellX;

		/// <summary>
		/// Row index of the grab point inside the control, used by the vertical drag the same way
		/// currentCellX is used by the horizontal one.
		/// </summary>
		private int currentCellY;

		/// <summary>
		/// Region grabbed on press (Left, Middle, Right or TopRight); it decides between moving the
		/// selection and stretching beat controls.
		/// </summary>
		private LevelEventControlEventTrigger.DraggingPosition draggingPosition;

		/// <summary>
		/// Region under the hovering pointer, refreshed every frame by Update and used only to
		/// choose which beat handle gets highlighted.
		/// </summary>
		private LevelEventControlEventTrigger.DraggingPosition mouseOverPosition;

		/// <summary>
		/// Set on pointer enter and cleared on pointer exit, so Update does its per-frame work only
		/// while the pointer is over this control.
		/// </summary>
		private bool updateMouseOverPosition;

		/// <summary>
		/// Shared by every trigger: the controls hit by the raycast on the last plain click, kept
		/// so repeated clicks on the same stack of overlapping controls step through them.
		/// </summary>
		private static List<LevelEventControl_Base> eventControls;

		/// <summary>
		/// Stays null until the first left press; until then RecalculateCurrentPos leaves the
		/// stored position as it is.
		/// </summary>
		public Transform currentTransform;

		/// <summary>
		/// Row header whose type icon is tinted during a vertical drag; -1 means none.
		/// </summary>
		private int _lastRowHeaderIndex;

		/// <summary>
		/// Minimum gap in seconds between passive move and stretch sounds.
		/// </summary>
		public float soundTriggerCooldown = 0.075f;

		/// <summary>
		/// Seconds left before another passive sound may play; Update counts it down in unscaled
		/// time.
		/// </summary>
		public float soundTriggerTimer;

		[NonSerialized]
		public LevelEventControl_Base control;

		[NonSerialized]
		public float lastClickTime;

		/// <summary>
		/// The setter ignores an unchanged value and any value of 4 or more. Before storing a new
		/// value, it resets the icon of the previous header if that index is 0 or above. So the
		/// tint follows the hovered row but never reaches header index 4 or beyond.
		/// </summary>
		private int LastRowHeaderIndex
		{
			get
			{
				return this._lastRowHeaderIndex;
			}
			set
			{
				bool flag = this._lastRowHeaderIndex == value;
				if (!flag)
				{
					bool flag2 = value >= 4;
					if (!flag2)
					{
						bool flag3 = this.LastRowHeaderIndex >= 0;
						if (flag3)
						{
							this.LastRowHeaderTypeIcon.color = RDConstants.data.rowHeaderDefaultColor;
						}
						this._lastRowHeaderIndex = value;
					}
				}
			}
		}

		/// <summary>
		/// Reads rowsTab.rowHeaders at LastRowHeaderIndex, so it must only be used while the index
		/// is 0 or above.
		/// </summary>
		private Image LastRowHeaderTypeIcon
		{
			get
			{
				return this.rowsTab.rowHeaders[this.LastRowHeaderIndex].GetComponent<RowHeader>().rowTypeIcon;
			}
		}

		/// <summary>
		/// Mouse x on the timeline minus the stored left edge. For example, mouse at 57 and
		/// currentPosX at 40 gives 17, meaning the pointer is 17 units into the control.
		/// </summary>
		public float XPositionInsideCell
		{
			get
			{
				return this.timeline.MousePositionOnTimeline.x - this.currentPosX;
			}
		}

		/// <summary>
		/// Mouse y minus the stored absolute row position: the pointer's vertical offset inside the
		/// control, used for row snapping and for the oneshot top-right handle.
		/// </summary>
		public float YPositionInsideCell
		{
			get
			{
				return this.timeline.MousePositionOnTimeline.y - (float)this.currentPosY;
			}
		}

		private void Awake()
		{
			this.control = base.GetComponent<LevelEventControl_Base>();
			// Starts with no tinted row header. The setter reads the old value first, so this runs
			// before any drag can tint a header.
			this.LastRowHeaderIndex = -1;
		}

		/// <summary>
		/// Truncates toward zero to a multiple of cellWidthSnap. With a snap of 10, 57 becomes 50,
		/// and -3 becomes 0 rather than -10.
		/// </summary>
		private float SnapXPositionToGrid(float x)
		{
			return (float)((int)(x / this.cellWidthSnap)) * this.cellWidthSnap;
		}

		/// <summary>
		/// Integer row snap: with cellHeight 20, 47 becomes 40.
		/// </summary>
		private int SnapYPositionToGrid(float y)
		{
			return (int)(y / (float)this.cellHeight) * this.cellHeight;
		}

		private void Update()
		{
			// Nothing below runs while the pointer is outside this control.
			bool flag = !this.updateMouseOverPosition;
			if (!flag)
			{
				// With Alt held the hover highlights are left untouched, since Alt-drag clones the
				// selection instead of grabbing a handle.
				bool flag2 = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
				LevelEvent_Base levelEvent = this.control.levelEvent;
				float xPositionInsideCell = this.XPositionInsideCell;
				// Distance from the pointer to the control's right edge, taken from the rect
				// width.
				float num = this.control.rt.sizeDelta.x - xPositionInsideCell;
				bool flag3 = !flag2;
				if (flag3)
				{
					// The cast below assumes oneshot beat events are also shown by
					// LevelEventControl_AddClassicBeat.
					bool flag4 = levelEvent is LevelEvent_AddClassicBeat || levelEvent is LevelEvent_AddOneshotBeat;
					if (flag4)
					{
						this.mouseOverPosition = this.DetermineDraggingPosition(levelEvent, num, this.YPositionInsideCell);
						LevelEventControl_AddClassicBeat levelEventControl_AddClassicBeat = this.control as LevelEventControl_AddClassicBeat;
						// All three handle highlights are cleared first, so at most one stays lit
						// each frame.
						levelEventControl_AddClassicBeat.LeftPointerExit();
						levelEventControl_AddClassicBeat.HitPulsePointerExit();
						levelEventControl_AddClassicBeat.LoopPointerExit();
						bool flag5 = this.mouseOverPosition == LevelEventControlEventTrigger.DraggingPosition.Right;
						if (flag5)
						{
							levelEventControl_AddClassicBeat.HitPulsePointerEnter();
						}
						else
						{
							bool flag6 = this.mouseOverPosition == LevelEventControlEventTrigger.DraggingPosition.TopRight;
							if (flag6)
							{
								levelEventControl_AddClassicBeat.LoopPointerEnter();
							}
							else
							{
								bool flag7 = this.mouseOverPosition == LevelEventControlEventTrigger.DraggingPosition.Left;
								if (flag7)
								{
									levelEventControl_AddClassicBeat.LeftPointerEnter();
								}
							}
						}
					}
				}
				// The cooldown for PlayPassiveSoundIfCooldown runs down here, in unscaled time so
				// it keeps going when the time scale changes.
				bool flag8 = this.soundTriggerTimer > 0f;
				if (flag8)
				{
					this.soundTriggerTimer -= Time.unscaledDeltaTime;
				}
			}
		}

		/// <summary>
		/// Handle regions are 2 units wide at each edge. Right is tested before Left, so on a
		/// control narrower than 4 units the right handle wins where the two overlap. Oneshot beats
		/// also have a top-right corner 5 wide and 4 high, tested first, which grabs the loop
		/// count. Other event types are always Middle, which means a plain move.
		/// </summary>
		private LevelEventControlEventTrigger.DraggingPosition DetermineDraggingPosition(LevelEvent_Base levelEvent, float rightPosition, float yPosition)
		{
			bool flag = levelEvent is LevelEvent_AddClassicBeat;
			LevelEventControlEventTrigger.DraggingPosition result;
			if (flag)
			{
				bool flag2 = rightPosition < 2f;
				if (flag2)
				{
					result = LevelEventControlEventTrigger.DraggingPosition.Right;
				}
				else
				{
					// The left-edge test reads XPositionInsideCell again rather than using a
					// parameter.
					bool flag3 = this.XPositionInsideCell < 2f;
					if (flag3)
					{
						result = LevelEventControlEventTrigger.DraggingPosition.Left;
					}
					else
					{
						result = LevelEventControlEventTrigger.DraggingPosition.Middle;
					}
				}
			}
			else
			{
				bool flag4 = levelEvent is LevelEvent_AddOneshotBeat;
				if (flag4)
				{
					bool flag5 = rightPosition < 5f && this.YPositionInsideCell < 4f;
					if (flag5)
					{
						result = LevelEventControlEventTrigger.DraggingPosition.TopRight;
					}
					else
					{
						bool flag6 = rightPosition < 2f;
						if (flag6)
						{
							result = LevelEventControlEventTrigger.DraggingPosition.Right;
						}
						else
						{
							bool flag7 = this.XPositionInsideCell < 2f;
							if (flag7)
							{
								result = LevelEventControlEventTrigger.DraggingPosition.Left;
							}
							else
							{
								result = LevelEventControlEventTrigger.DraggingPosition.Middle;
							}
						}
					}
				}
				else
				{
					result = LevelEventControlEventTrigger.DraggingPosition.Middle;
				}
			}
			return result;
		}

		/// <summary>
		/// Borders and cached position are refreshed on entry so Update's first hover test uses the
		/// current layout. The hovered control is not reassigned while a drag is running.
		/// </summary>
		public override void OnPointerEnter(PointerEventData data)
		{
			this.control.ShowBorders(true);
			this.updateMouseOverPosition = true;
			this.RecalculateCurrentPos();
			this.RecalculateCurrentCell();
			bool flag = !this.isDragging;
			if (flag)
			{
				this.editor.SetHoveredEventControl(this.control);
			}
		}

		public override void OnPointerExit(PointerEventData data)
		{
			// Borders stay visible if the pointer leaves during a drag, and the beat handle
			// highlights also stay lit until the drag ends.
			this.editor.ClearHoveredEventControl();
			bool flag = !this.isDragging;
			if (flag)
			{
				this.control.ShowBorders(false);
			}
			this.updateMouseOverPosition = false;
			LevelEvent_Base levelEvent = this.control.levelEvent;
			bool flag2 = levelEvent is LevelEvent_AddClassicBeat || levelEvent is LevelEvent_AddOneshotBeat;
			if (flag2)
			{
				bool flag3 = !this.isDragging;
				if (flag3)
				{
					LevelEventControl_AddClassicBeat levelEventControl_AddClassicBeat = this.control as LevelEventControl_AddClassicBeat;
					levelEventControl_AddClassicBeat.LoopPointerExit();
					levelEventControl_AddClassicBeat.HitPulsePointerExit();
				}
			}
		}

		public override void OnPointerDown(PointerEventData data)
		{
			// PointerEventData.InputButton has Left as its lowest value, so any greater value
			// (Right or Middle) is ignored here and in the drag handlers.
			bool flag = data.button > PointerEventData.InputButton.Left;
			if (!flag)
			{
				// The grab reference is set here, and every later position recalculation reads
				// this transform.
				this.currentTransform = base.transform;
				this.RecalculateCurrentPos();
				this.RecalculateCurrentCell();
				bool flag2 = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
				if (flag2)
				{
					// Alt-press turns off timeline box selection so the following drag clones
					// rather than drawing a selection box.
					this.timeline.disableBoxSelection = true;
				}
				float xPositionInsideCell = this.XPositionInsideCell;
				float num = this.control.rt.sizeDelta.x - xPositionInsideCell;
				// The grab region is fixed now and copied to the other selected triggers when the
				// drag begins.
				this.draggingPosition = this.DetermineDraggingPosition(this.control.levelEvent, num, this.YPositionInsideCell);
			}
		}

		public void RecalculateCurrentPos()
		{
			bool flag = this.currentTransform == null;
			if (!flag)
			{
				// Only the transform is read; nothing is written to it.
				this.currentPosX = this.currentTransform.localPosition.x;
				this.currentPosY = (int)Mathf.Abs(this.currentTransform.localPosition.y);
			}
		}

		public void RecalculateCurrentCell()
		{
			// Floor rounding keeps negative offsets in negative cells. For example, offset 17 with
			// a snap of 10 gives cell 1, and -3 gives cell -1.
			this.currentCellX = Mathf.FloorToInt(this.XPositionInsideCell / this.cellWidthSnap);
			this.currentCellY = Mathf.FloorToInt(this.YPositionInsideCell / (float)this.cellHeight);
		}

		public override void OnBeginDrag(PointerEventData data)
		{
			bool flag = data.button > PointerEventData.InputButton.Left;
			if (!flag)
			{
				bool flag2 = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
				// Dragging an unselected control first selects it, so the drag always acts on a
				// selection containing it.
				bool flag3 = !this.editor.selectedControls.Contains(this.control);
				if (flag3)
				{
					this.editor.SelectEventControl(this.control, true);
				}
				bool setAlpha = false;
				bool flag4 = flag2;
				if (flag4)
				{
					this.timeline.disableBoxSelection = true;
					setAlpha = true;
					// With Alt held the selection is cloned before the drag, and the clone call's
					// second argument is true.
					this.editor.Clone(this, setAlpha);
				}
				foreach (LevelEventControl_Base eventControl in this.editor.selectedControls)
				{
					bool flag5 = flag2;
					if (flag5)
					{
						// With Alt held, each selected trigger re-reads its own transform position
						// and cell, so every one tracks the drag from its own current place.
						eventControl.trigger.currentTransform = eventControl.trigger.transform;
						eventControl.trigger.RecalculateCurrentPos();
						eventControl.trigger.RecalculateCurrentCell();
					}
					eventControl.levelEvent.isDragging = true;
					eventControl.trigger.isDragging = true;
					// Every selected trigger takes this trigger's grab region, so all of them are
					// treated as grabbed the same way.
					eventControl.trigger.draggingPosition = this.draggingPosition;
				}
				this.timeline.setCrotchetsPerBarEventsTemp = null;
				List<LevelEvent_SetCrotchetsPerBar> item = this.timeline.setCrotchetsPerBarEvents;
				// The timeline's crotchets-per-bar events are copied one by one with Clone into a
				// fresh temporary list; OnEndDrag sets it back to null.
				this.timeline.setCrotchetsPerBarEventsTemp = new List<LevelEvent_SetCrotchetsPerBar>();
				foreach (LevelEvent_SetCrotchetsPerBar levelEvent_SetCrotchetsPerBar in item)
				{
					this.timeline.setCrotchetsPerBarEventsTemp.Add((LevelEvent_SetCrotchetsPerBar)levelEvent_SetCrotchetsPerBar.Clone());
				}
				bool flag6 = !setAlpha;
				if (flag6)
				{
					// An undo state is saved only for a plain drag; the Alt clone path skips this
					// call.
					this.editor.SaveState(true, false);
				}
			}
		}

		public override void OnDrag(PointerEventData data)
		{
			bool flag = data.button > PointerEventData.InputButton.Left;
			if (!flag)
			{
				// An edge or corner grab on a beat control resizes instead of moving. DragBeat is
				// called on every selected trigger, and each one ignores it unless its event's
				// type and row match this one's.
				bool flag2 = this.draggingPosition != LevelEventControlEventTrigger.DraggingPosition.Middle && this.control is LevelEventControl_AddClassicBeat;
				if (flag2)
				{
					foreach (LevelEventControl_Base levelEventControl_Base in this.editor.selectedControls)
					{
						levelEventControl_Base.trigger.DragBeat(this, this.draggingPosition);
					}
				}
				else
				{
					// Rows whose SetRowXs events changed; the classic controls of these rows are
					// rebuilt once at the end.
					List<int> list = new List<int>();
					this.RecalculateCurrentPos();
					// Pointer offset from the left of the grabbed cell. Staying within 0 to
					// cellWidthSnap means no horizontal move yet.
					float num = this.XPositionInsideCell - (float)this.currentCellX * this.cellWidthSnap;
					bool flag3 = num > this.cellWidthSnap || num < 0f;
					if (flag3)
					{
						// Shift in whole snap cells. For example, with snap 10, currentPosX 40 and
						// the mouse 15 past the grabbed cell, SnapXPositionToGrid(55) = 50, so the
						// shift is 10.
						float num2 = this.SnapXPositionToGrid(this.currentPosX + num) - this.currentPosX;
						float num3 = float.MaxValue;
						foreach (LevelEventControl_Base levelEventControl_Base2 in this.editor.selectedControls)
						{
							num3 = Mathf.Min(levelEventControl_Base2.transform.localPosition.x, num3);
						}
						// The shift is clamped so the leftmost selected control cannot go below x
						// = 0. A leftmost control at 20 with a shift of -30 moves by only -20.
						bool flag4 = num3 + num2 < 0f;
						if (flag4)
						{
							num2 = -num3;
						}
						// Shifts that clamp to almost zero do nothing and play no sound.
						bool flag5 = Mathf.Abs(num2) > 0.001f;
						if (flag5)
						{
							foreach (LevelEventControl_Base levelEventControl_Base3 in this.editor.selectedControls)
							{
								LevelEvent_Base levelEvent = levelEventControl_Base3.levelEvent;
								float laggyTicks = 0f;
								bool flag6 = levelEvent is LevelEvent_AddOneshotBeat;
								if (flag6)
								{
									LevelEvent_AddOneshotBeat levelEvent_AddOneshotBeat = levelEvent as LevelEvent_AddOneshotBeat;
									// Freezeshots, and holds whose cue is not Late, pass interval
									// minus tick. Burnshots pass the whole interval. These ticks
									// are scaled by cellWidth and given as the third argument when
									// the shifted x is turned into bar and beat.
									bool flag7 = levelEvent_AddOneshotBeat.freezeBurnMode == FreezeBurnMode.Freezeshot || (levelEvent_AddOneshotBeat.hold && levelEvent_AddOneshotBeat.holdCue != HoldCueType.Late);
									if (flag7)
									{
										laggyTicks = levelEvent_AddOneshotBeat.interval - levelEvent_AddOneshotBeat.tick;
									}
									else
									{
										bool flag8 = levelEvent_AddOneshotBeat.freezeBurnMode == FreezeBurnMode.Burnshot;
										if (flag8)
										{
											laggyTicks = levelEvent_AddOneshotBeat.interval;
										}
									}
								}
								else
								{
									// Active SetRowXs events record their row, so that row's
									// classic controls are rebuilt after the move.
									bool flag9 = levelEvent is LevelEvent_SetRowXs && levelEvent.active && !list.Contains(levelEvent.row);
									if (flag9)
									{
										list.Add(levelEvent.row);
									}
								}
								// Each control's new bar and beat come from its own x plus the
								// shared shift, so the whole selection keeps its spacing.
								BarAndBeat barAndBeatWithPosX = this.timeline.GetBarAndBeatWithPosX(levelEventControl_Base3.transform.localPosition.x + num2, null, laggyTicks * this.cellWidth);
								levelEventControl_Base3.bar = barAndBeatWithPosX.bar;
								levelEventControl_Base3.beat = barAndBeatWithPosX.beat;
								levelEventControl_Base3.UpdateUI();
							}
							this.UpdateInspectorPanelIfNecessary();
							string sndName = (this.editor.selectedControls.Count > 1) ? "sndEditorEventMoveMultiple" : "sndEditorEventMove";
							this.PlayPassiveSoundIfCooldown(sndName, 1f);
						}
					}
					// Same scheme vertically: once the pointer leaves the grabbed row, the shift
					// is a whole multiple of cellHeight.
					float num4 = this.YPositionInsideCell - (float)this.currentCellY * (float)this.cellHeight;
					bool flag10 = num4 > (float)this.cellHeight || num4 < 0f;
					if (flag10)
					{
						int num5 = this.SnapYPositionToGrid((float)this.currentPosY + num4) - this.currentPosY;
						// All selected controls are checked before any moves. A single invalid
						// target row cancels the vertical move for the whole selection.
						bool flag11 = true;
						foreach (LevelEventControl_Base levelEventControl_Base4 in this.editor.selectedControls)
						{
							// Row shift in rows: a pixel shift of 40 with cellHeight 20 adds 2 to
							// each event's y.
							int num6 = levelEventControl_Base4.levelEvent.y + num5 / this.cellHeight;
							bool flag12 = num6 < 0 || (float)num6 > this.timeline.usedRowCount - 1f;
							if (flag12)
							{
								flag11 = false;
							}
							// On the Rooms and Windows tabs only rows 0 to 3 are allowed. On the
							// Sprites tab the row must be below the number of sprites on the
							// current page.
							bool flag13 = this.editor.currentTab == Tab.Rooms && num6 >= 4;
							if (flag13)
							{
								flag11 = false;
							}
							else
							{
								bool flag14 = this.editor.currentTab == Tab.Windows && num6 >= 4;
								if (flag14)
								{
									flag11 = false;
								}
								else
								{
									bool flag15 = this.editor.currentTab == Tab.Sprites && num6 >= this.editor.currentPageSpritesData.Count;
									if (flag15)
									{
										flag11 = false;
									}
								}
							}
						}
						bool flag16 = flag11;
						if (flag16)
						{
							foreach (LevelEventControl_Base eventControl in this.editor.selectedControls)
							{
								LevelEvent_Base levelEvent2 = eventControl.levelEvent;
								int num7 = (int)Mathf.Abs(eventControl.transform.localPosition.y);
								// Timeline y values here are the negatives of the stored absolute
								// positions, so the target row is found at minus (current absolute
								// y plus shift).
								int rowIndexWithPosY = this.timeline.GetRowIndexWithPosY((int)(-(float)num7 - num5));
								this.LastRowHeaderIndex = rowIndexWithPosY;
								bool rowUpdated = false;
								// The row-compatibility checks below depend on the type of the
								// grabbed control, not the type of each selected control.
								bool flag17 = this.control is LevelEventControl_AddClassicBeat || this.control is LevelEventControl_SetRowXs || this.control is LevelEventControl_RowAction;
								if (flag17)
								{
									bool flag18 = this.editor.currentPageRowsData.Count > rowIndexWithPosY;
									if (flag18)
									{
										LevelEvent_MakeRow levelEvent_MakeRow = this.editor.currentPageRowsData[rowIndexWithPosY];
										bool flag19 = levelEvent_MakeRow.rowType == RowType.Classic || levelEvent_MakeRow.rowType == RowType.Hold;
										bool flag20 = levelEvent_MakeRow.rowType == RowType.Oneshot;
										// Events fit classic or hold rows only if they are
										// classic-row events, and oneshot rows only if they are
										// oneshot-row events. Advanced mode accepts any pairing.
										bool flag21 = (flag19 && levelEvent2.isClassicRowEvent) || (flag20 && levelEvent2.isOneshotRowEvent);
										bool isAdvanced = RDBase.isAdvanced;
										if (isAdvanced)
										{
											flag21 = true;
										}
										bool flag22 = !flag21;
										if (flag22)
										{
											this.LastRowHeaderTypeIcon.color = RDConstants.data.rowHeaderIncompatibleColor;
											// An incompatible row tints the hovered header and
											// skips this control entirely, so its y and UI are not
											// updated.
											continue;
										}
										int row = levelEvent2.row;
										int rowDataIndex = RowHeader.GetRowDataIndex(rowIndexWithPosY, this.rowsTab.pageIndex);
										// Moving an active SetRowXs changes both its old row and
										// its new row, so both are queued for rebuilding.
										bool flag23 = levelEvent2 is LevelEvent_SetRowXs && levelEvent2.active;
										if (flag23)
										{
											bool flag24 = !list.Contains(row);
											if (flag24)
											{
												list.Add(row);
											}
											bool flag25 = !list.Contains(rowDataIndex);
											if (flag25)
											{
												list.Add(rowDataIndex);
											}
										}
										// The control leaves its container before the row changes
										// and is added back after, so the container holds it under
										// its new row.
										eventControl.container.Remove(eventControl);
										levelEvent2.row = rowDataIndex;
										levelEvent2.inspectorPanel.UpdateUI(levelEvent2);
										eventControl.container.Add(eventControl);
										rowUpdated = true;
									}
								}
								if (!rowUpdated)
								{
									bool flag26 = this.control is LevelEventControl_Sprite || (this.control.levelEvent is LevelEvent_Comment && this.control.levelEvent.tab == Tab.Sprites);
									if (flag26)
									{
										// For sprite-tab controls the target row picks a sprite:
										// the n-th sprite whose room matches the current sprites
										// page becomes the new target.
										string target = levelEvent2.target;
										int pageIndex = this.spritesTab.pageIndex;
										int num8 = 0;
										foreach (LevelEvent_MakeSprite levelEvent_MakeSprite in this.editor.spritesData)
										{
											bool flag27 = pageIndex != levelEvent_MakeSprite.room;
											if (!flag27)
											{
												bool flag28 = num8 == rowIndexWithPosY;
												if (flag28)
												{
													levelEvent2.target = levelEvent_MakeSprite.spriteId;
													break;
												}
												num8++;
											}
										}
										bool flag29 = target != levelEvent2.target;
										if (flag29)
										{
											// An event with no previous target has no sprite data
											// index. In that case the sprite control lists are
											// searched for the one holding this control, and it is
											// removed from that list.
											bool flag30 = string.IsNullOrEmpty(target);
											int num10;
											if (flag30)
											{
												int num9 = 0;
												foreach (List<LevelEventControl_Base> list2 in this.editor.eventControls_sprites)
												{
													bool flag31 = list2.FindIndex(new Predicate<LevelEventControl_Base>(delegate(LevelEventControl_Base ec)
													{
														return ec == eventControl;
													})) != -1;
													if (flag31)
													{
														break;
													}
													num9++;
												}
												this.editor.eventControls_sprites[num9].Remove(eventControl);
											}
											else
											{
												int spriteDataIndex = SpriteHeader.GetSpriteDataIndex(target);
												this.editor.eventControls_sprites[spriteDataIndex].Remove(eventControl);
											}
											// The control joins the list of its new sprite, and
											// its row becomes that sprite's data index.
											num10 = SpriteHeader.GetSpriteDataIndex(levelEvent2.target);
											this.editor.eventControls_sprites[num10].Add(eventControl);
											levelEvent2.row = num10;
										}
									}
									else
									{
										bool flag32 = this.control.levelEvent.tab == Tab.Windows;
										if (flag32)
										{
											// On the Windows tab the target row index becomes the
											// event's only room.
											levelEvent2.rooms = new int[]
											{
												rowIndexWithPosY
											};
										}
									}
								}
								levelEvent2.y = rowIndexWithPosY;
								eventControl.UpdateUI();
								string sndName2 = (this.editor.selectedControls.Count > 1) ? "sndEditorEventMoveMultiple" : "sndEditorEventMove";
								this.PlayPassiveSoundIfCooldown(sndName2, 1f);
							}
							this.UpdateInspectorPanelIfNecessary();
						}
					}
					// Each recorded row is rebuilt once, even when several moved events touched
					// it.
					foreach (int num11 in list)
					{
						this.timeline.UpdateClassicControlsForRow(num11);
					}
				}
			}
		}

		/// <summary>
		/// The inspector is refreshed only when exactly one control is selected and its event is
		/// not a base event.
		/// </summary>
		private void UpdateInspectorPanelIfNecessary()
		{
			bool flag = this.editor.selectedControls.Count == 1;
			if (flag)
			{
				LevelEvent_Base levelEvent = this.editor.selectedControl.levelEvent;
				bool flag2 = !levelEvent.isBaseEvent;
				if (flag2)
				{
					levelEvent.inspectorPanel.UpdateUI(levelEvent);
				}
			}
		}

		public override void OnEndDrag(PointerEventData data)
		{
			// The temporary crotchets-per-bar copy made when the drag began is dropped.
			this.timeline.setCrotchetsPerBarEventsTemp = null;
			foreach (LevelEventControl_Base levelEventControl_Base in this.editor.selectedControls)
			{
				levelEventControl_Base.levelEvent.isDragging = false;
				levelEventControl_Base.trigger.isDragging = false;
				// When the dragged control's event is a oneshot beat, that event's Validate runs
				// after the resize or move.
				bool flag = this.control is LevelEventControl_AddClassicBeat && this.control.levelEvent is LevelEvent_AddOneshotBeat;
				if (flag)
				{
					(this.control.levelEvent as LevelEvent_AddOneshotBeat).Validate();
				}
				levelEventControl_Base.UpdateUI();
				levelEventControl_Base.ShowBorders(false);
				// The timeline is refreshed once for each selected control's event type.
				this.editor.UpdateTimelineAccordingToLevelEventType(levelEventControl_Base.levelEvent.type);
			}
			bool flag2 = this.LastRowHeaderIndex > 0;
			if (flag2)
			{
				this.LastRowHeaderTypeIcon.color = RDConstants.data.rowHeaderDefaultColor;
			}
			// The tinted header index goes back to -1, so the next drag starts with none.
			this.LastRowHeaderIndex = -1;
		}

		public override void OnPointerClick(PointerEventData data)
		{
			bool playSound = true;
			// A click that ends a drag is ignored entirely.
			bool flag = this.isDragging;
			if (!flag)
			{
				bool flag2 = data.button == PointerEventData.InputButton.Right;
				if (flag2)
				{
					// Right-click clears a multi-selection; with one control or none selected, it
					// deletes this control instead.
					bool flag3 = this.editor.selectedControls.Count > 1;
					if (flag3)
					{
						this.editor.DeselectAllEventControls(true, true);
					}
					else
					{
						this.editor.DeleteEventControl(this.control, false, true);
					}
				}
				else
				{
					// Shift or Command adds to the selection.
					bool flag4 = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand);
					if (flag4)
					{
						this.editor.AddEventControlToSelection(this.control, true);
					}
					else
					{
						// Control toggles enabled state. An unselected control toggles alone;
						// otherwise every selected control flips.
						bool flag5 = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
						if (flag5)
						{
							List<int> list = new List<int>();
							bool flag6 = !this.editor.selectedControls.Contains(this.control);
							if (flag6)
							{
								LevelEvent_Base levelEvent = this.control.levelEvent;
								levelEvent.active = !levelEvent.active;
								this.control.UpdateUI();
								bool flag7 = levelEvent is LevelEvent_SetRowXs && !list.Contains(levelEvent.row);
								if (flag7)
								{
									list.Add(levelEvent.row);
								}
								bool active = levelEvent.active;
								if (active)
								{
									this.editor.LevelEditorPlaySound("sndEditorEventEnable", "LevelEditorParent", 1f, 1f, 0f);
								}
								else
								{
									this.editor.LevelEditorPlaySound("sndEditorEventDisable", "LevelEditorParent", 1f, 1f, 0f);
								}
							}
							else
							{
								int num = 0;
								int num2 = 0;
								foreach (LevelEventControl_Base levelEventControl_Base in this.editor.selectedControls)
								{
									LevelEvent_Base levelEvent2 = levelEventControl_Base.levelEvent;
									levelEvent2.active = !levelEvent2.active;
									levelEventControl_Base.UpdateUI();
									bool active2 = levelEvent2.active;
									if (active2)
									{
										num2++;
									}
									else
									{
										num++;
									}
									bool flag8 = levelEvent2 is LevelEvent_SetRowXs && !list.Contains(levelEvent2.row);
									if (flag8)
									{
										list.Add(levelEvent2.row);
									}
								}
								// The sound follows the majority of the new states, and a tie
								// plays the disable sound. For example, 2 enabled and 2 disabled
								// plays "sndEditorEventDisable".
								bool flag9 = num2 > num;
								if (flag9)
								{
									this.editor.LevelEditorPlaySound("sndEditorEventEnable", "LevelEditorParent", 1f, 1f, 0f);
								}
								else
								{
									this.editor.LevelEditorPlaySound("sndEditorEventDisable", "LevelEditorParent", 1f, 1f, 0f);
								}
							}
							foreach (int num3 in list)
							{
								this.timeline.UpdateClassicControlsForRow(num3);
							}
						}
						else
						{
							// A plain click raycasts at the mouse to collect every event control
							// stacked under the pointer.
							PointerEventData pointerEventData = new PointerEventData(EventSystem.current)
							{
								pointerId = -1
							};
							pointerEventData.position = Input.mousePosition;
							List<RaycastResult> list2 = new List<RaycastResult>();
							EventSystem.current.RaycastAll(pointerEventData, list2);
							List<LevelEventControl_Base> list3 = new List<LevelEventControl_Base>();
							foreach (RaycastResult raycastResult in list2)
							{
								LevelEventControl_Base component = raycastResult.gameObject.GetComponent<LevelEventControl_Base>();
								bool flag10 = component != null;
								if (flag10)
								{
									list3.Add(component);
								}
							}
							LevelEventControl_Base levelEventControl_Base2 = null;
							LevelEvent_Base levelEvent3 = this.control.levelEvent;
							// Sound-playing events get no selection sound; their own preview plays
							// below instead.
							bool flag11 = levelEvent3 is LevelEvent_PlaySound || levelEvent3 is LevelEvent_SetBeatSound;
							if (flag11)
							{
								playSound = false;
							}
							// The two Except checks compare the hit set with the stored one,
							// ignoring order and duplicates. A different stack stores the new one
							// and selects this control.
							bool flag12 = LevelEventControlEventTrigger.eventControls == null || Enumerable.Any<LevelEventControl_Base>(Enumerable.Except<LevelEventControl_Base>(LevelEventControlEventTrigger.eventControls, list3)) || Enumerable.Any<LevelEventControl_Base>(Enumerable.Except<LevelEventControl_Base>(list3, LevelEventControlEventTrigger.eventControls));
							if (flag12)
							{
								LevelEventControlEventTrigger.eventControls = list3;
								levelEventControl_Base2 = this.control;
								this.editor.SelectEventControl(levelEventControl_Base2, playSound);
							}
							else
							{
								// Same stack: selection moves to the next control after the
								// current one and wraps to the first. With stack [A, B, C] and B
								// selected, C is selected; with C selected, A is. If the selected
								// control is not in the stack, IndexOf gives -1 and A is chosen.
								int num4 = LevelEventControlEventTrigger.eventControls.IndexOf(this.editor.selectedControl);
								num4++;
								bool flag13 = num4 >= LevelEventControlEventTrigger.eventControls.Count;
								if (flag13)
								{
									num4 = 0;
								}
								bool flag14 = LevelEventControlEventTrigger.eventControls.Count > num4;
								if (flag14)
								{
									levelEventControl_Base2 = LevelEventControlEventTrigger.eventControls[num4];
									this.editor.SelectEventControl(levelEventControl_Base2, playSound);
								}
							}
							// When the newly selected control shows a oneshot beat, its loop
							// handle is shown.
							bool flag15 = levelEventControl_Base2 != null && levelEventControl_Base2.levelEvent is LevelEvent_AddOneshotBeat;
							if (flag15)
							{
								(levelEventControl_Base2 as LevelEventControl_AddClassicBeat).loop.gameObject.SetActive(true);
							}
							LevelEvent_PlaySound levelEvent_PlaySound = this.control.levelEvent as LevelEvent_PlaySound;
							bool flag16 = levelEvent_PlaySound != null;
							if (flag16)
							{
								levelEvent_PlaySound.PreviewSound();
							}
							LevelEvent_SetBeatSound levelEvent_SetBeatSound = this.control.levelEvent as LevelEvent_SetBeatSound;
							bool flag17 = levelEvent_SetBeatSound != null;
							if (flag17)
							{
								levelEvent_SetBeatSound.PreviewSound();
							}
						}
					}
				}
				// Two clicks on this trigger less than 0.5 seconds apart, in unscaled time, count
				// as a double click. This includes clicks that also changed selection.
				bool flag18 = Time.unscaledTime - this.lastClickTime < 0.5f;
				if (flag18)
				{
					this.control.OnDoubleClick();
				}
				this.lastClickTime = Time.unscaledTime;
			}
		}

		/// <summary>
		/// Sounds asked for during the cooldown are dropped, not queued. With a cooldown of 0.075 s
		/// and drag updates every 1/60 s, roughly every fifth request plays.
		/// </summary>
		public void PlayPassiveSoundIfCooldown(string sound, float pitch = 1f)
		{
			bool flag = this.soundTriggerTimer > 0f;
			if (!flag)
			{
				scrConductor.PlayImmediately(sound, 1f, RDUtils.GetMixerGroup("LevelEditorPassive"), pitch, 0f, false, true, false);
				this.soundTriggerTimer = this.soundTriggerCooldown;
			}
		}

		/// <summary>
		/// Always returns 1, so stretch sounds play at normal pitch whatever the tick change.
		/// </summary>
		public float PitchFromTick(float beginTick, float newTick)
		{
			return 1f;
		}

		protected void DragBeat(LevelEventControlEventTrigger rootBeat, LevelEventControlEventTrigger.DraggingPosition draggingPosition)
		{
			// Only the root trigger plays a stretch sound, so resizing a group makes one sound per
			// cooldown.
			bool flag = this == rootBeat;
			// Controls whose event type or row differ from the root's are left unchanged.
			bool flag2 = rootBeat.control.levelEvent.type != this.control.levelEvent.type || rootBeat.control.levelEvent.row != this.control.levelEvent.row;
			if (!flag2)
			{
				bool flag3 = this.control.levelEvent is LevelEvent_AddClassicBeat;
				if (flag3)
				{
					bool flag4 = draggingPosition == LevelEventControlEventTrigger.DraggingPosition.Left;
					if (flag4)
					{
						this.DragClassicFromLeft(flag);
					}
					else
					{
						bool flag5 = draggingPosition == LevelEventControlEventTrigger.DraggingPosition.Right;
						if (flag5)
						{
							this.DragClassicFromRight(flag);
						}
					}
				}
				else
				{
					bool flag6 = this.control.levelEvent is LevelEvent_AddOneshotBeat;
					if (flag6)
					{
						bool flag7 = draggingPosition == LevelEventControlEventTrigger.DraggingPosition.Left;
						if (flag7)
						{
							this.DragOneshotFromLeft(flag);
						}
						else
						{
							bool flag8 = draggingPosition == LevelEventControlEventTrigger.DraggingPosition.Right;
							if (flag8)
							{
								this.DragOneshotFromRight(flag);
							}
							else
							{
								bool flag9 = draggingPosition == LevelEventControlEventTrigger.DraggingPosition.TopRight;
								if (flag9)
								{
									this.DragOneshotFromTopRight(flag);
								}
							}
						}
					}
				}
			}
		}

		protected void DragClassicFromLeft(bool playSound)
		{
			this.SnapXPositionToGrid(this.XPositionInsideCell);
			LevelEventControl_AddClassicBeat levelEventControl_AddClassicBeat = this.control as LevelEventControl_AddClassicBeat;
			LevelEvent_AddClassicBeat levelEvent_AddClassicBeat = this.control.levelEvent as LevelEvent_AddClassicBeat;
			float num = this.currentPosX;
			// The new left edge is the snapped mouse x, kept at 0 or above. The width grows by the
			// old minus the new left, so the right end stays in place.
			this.currentPosX = Mathf.Max(this.SnapXPositionToGrid(this.timeline.MousePositionOnTimeline.x), 0f);
			levelEventControl_AddClassicBeat.rt.anchoredPosition = levelEventControl_AddClassicBeat.rt.anchoredPosition.WithX(this.currentPosX);
			levelEventControl_AddClassicBeat.rt.sizeDelta = levelEventControl_AddClassicBeat.rt.sizeDelta.WithX(levelEventControl_AddClassicBeat.rt.sizeDelta.x + (num - this.currentPosX));
			// The hit pulse sits at width times (GetLength() - 1), measured from the new left
			// edge.
			levelEventControl_AddClassicBeat.hitPulse.anchoredPosition = levelEventControl_AddClassicBeat.hitPulse.anchoredPosition.WithX(levelEventControl_AddClassicBeat.rt.sizeDelta.x * (float)(levelEvent_AddClassicBeat.GetLength() - 1));
			BarAndBeat barAndBeatWithPosX = this.timeline.GetBarAndBeatWithPosX(levelEventControl_AddClassicBeat.rt.anchoredPosition.x, null, 0f);
			this.control.bar = barAndBeatWithPosX.bar;
			this.control.beat = barAndBeatWithPosX.beat;
			float num2 = 0f;
			LevelEvent_SetRowXs closestSetBeatModifiersEventWithRow = this.timeline.GetClosestSetBeatModifiersEventWithRow(levelEvent_AddClassicBeat.row, barAndBeatWithPosX);
			// When the closest SetRowXs for this row at the new position has a synco beat, a swing
			// above 0 is subtracted from the divisor, and otherwise 0.5 is.
			bool flag = closestSetBeatModifiersEventWithRow != null && closestSetBeatModifiersEventWithRow.syncoBeat != -1;
			if (flag)
			{
				float syncoSwing = closestSetBeatModifiersEventWithRow.syncoSwing;
				bool flag2 = syncoSwing > 0f;
				if (flag2)
				{
					num2 = -syncoSwing;
				}
				else
				{
					num2 = -0.5f;
				}
			}
			int num3 = levelEvent_AddClassicBeat.GetLength() - 1;
			// Tick from the width. For example, width 120, cellWidth 20 and GetLength() 7 give 120
			// / 20 / 6 = 1. With a 0.5 synco adjustment it becomes 1 * 6 / 5.5, about 1.09.
			float num4 = levelEventControl_AddClassicBeat.rt.sizeDelta.x / this.cellWidth / (float)num3;
			num4 *= (float)num3 / ((float)num3 + num2);
			bool flag3 = playSound;
			if (flag3)
			{
				this.PlayPassiveSoundIfCooldown("sndEditorEventStretch", this.PitchFromTick(levelEvent_AddClassicBeat.tick, num4));
			}
			levelEvent_AddClassicBeat.tick = num4;
			// Validate runs after the tick is set, then the inspector and the control redraw from
			// the result.
			levelEvent_AddClassicBeat.Validate();
			(levelEvent_AddClassicBeat.inspectorPanel as InspectorPanel_AddClassicBeat).UpdateUI(levelEvent_AddClassicBeat);
			levelEventControl_AddClassicBeat.UpdateUI();
		}

		protected void DragClassicFromRight(bool playSound)
		{
			LevelEventControl_AddClassicBeat levelEventControl_AddClassicBeat = this.control as LevelEventControl_AddClassicBeat;
			LevelEvent_AddClassicBeat levelEvent_AddClassicBeat = this.control.levelEvent as LevelEvent_AddClassicBeat;
			// Snapped pointer offset inside the control; the hit pulse goes exactly there.
			float num = this.SnapXPositionToGrid(this.XPositionInsideCell);
			levelEventControl_AddClassicBeat.hitPulse.anchoredPosition = levelEventControl_AddClassicBeat.hitPulse.anchoredPosition.WithX(num);
			int num2 = levelEvent_AddClassicBeat.GetLength() - 1;
			// Example: offset 60, cellWidth 20, GetLength() 7 and syncoOffset 0 give a tick of 60
			// / 20 / 6 = 0.5.
			float num3 = num / this.cellWidth / (float)num2;
			num3 *= (float)num2 / ((float)num2 + levelEventControl_AddClassicBeat.syncoOffset);
			bool flag = playSound;
			if (flag)
			{
				this.PlayPassiveSoundIfCooldown("sndEditorEventStretch", this.PitchFromTick(levelEvent_AddClassicBeat.tick, num3));
			}
			levelEvent_AddClassicBeat.tick = num3;
			levelEvent_AddClassicBeat.Validate();
			(levelEvent_AddClassicBeat.inspectorPanel as InspectorPanel_AddClassicBeat).UpdateUI(levelEvent_AddClassicBeat);
			levelEventControl_AddClassicBeat.UpdateUI();
		}

		protected void DragOneshotFromLeft(bool playSound)
		{
			LevelEventControl_AddClassicBeat levelEventControl_AddClassicBeat = this.control as LevelEventControl_AddClassicBeat;
			LevelEvent_AddOneshotBeat levelEvent_AddOneshotBeat = this.control.levelEvent as LevelEvent_AddOneshotBeat;
			this.SnapXPositionToGrid(this.XPositionInsideCell);
			float num = this.currentPosX;
			// As with the classic left drag, the left edge follows the snapped mouse (0 or above)
			// while the right end stays put.
			this.currentPosX = Mathf.Max(this.SnapXPositionToGrid(this.timeline.MousePositionOnTimeline.x), 0f);
			levelEventControl_AddClassicBeat.rt.anchoredPosition = levelEventControl_AddClassicBeat.rt.anchoredPosition.WithX(this.currentPosX);
			levelEventControl_AddClassicBeat.rt.sizeDelta = levelEventControl_AddClassicBeat.rt.sizeDelta.WithX(levelEventControl_AddClassicBeat.rt.sizeDelta.x + (num - this.currentPosX));
			// For oneshots the hit pulse sits at six times the width.
			levelEventControl_AddClassicBeat.hitPulse.anchoredPosition = levelEventControl_AddClassicBeat.hitPulse.anchoredPosition.WithX(levelEventControl_AddClassicBeat.rt.sizeDelta.x * 6f);
			// Burnshots pass the interval, scaled by cellWidth, as the third argument when the new
			// left x is turned into bar and beat.
			float num2 = (levelEvent_AddOneshotBeat.freezeBurnMode == FreezeBurnMode.Burnshot) ? levelEvent_AddOneshotBeat.interval : 0f;
			BarAndBeat barAndBeatWithPosX = this.timeline.GetBarAndBeatWithPosX(levelEventControl_AddClassicBeat.rt.anchoredPosition.x, null, num2 * this.cellWidth);
			this.control.bar = barAndBeatWithPosX.bar;
			this.control.beat = barAndBeatWithPosX.beat;
			// Tick is the width in cells minus loops times interval plus the actual delay. For
			// example, width 100 and cellWidth 20 give 5 cells; with 1 loop, an interval of 2 and
			// no delay, the tick is 3.
			float num3 = levelEventControl_AddClassicBeat.rt.sizeDelta.x / this.cellWidth - ((float)levelEvent_AddOneshotBeat.loops * levelEvent_AddOneshotBeat.interval + levelEvent_AddOneshotBeat.actualDelay);
			bool flag = playSound;
			if (flag)
			{
				this.PlayPassiveSoundIfCooldown("sndEditorEventStretch", this.PitchFromTick(levelEvent_AddOneshotBeat.tick, num3));
			}
			levelEvent_AddOneshotBeat.tick = num3;
			levelEvent_AddOneshotBeat.Validate();
			(levelEvent_AddOneshotBeat.inspectorPanel as InspectorPanel_AddOneshotBeat).UpdateUI(levelEvent_AddOneshotBeat);
			levelEventControl_AddClassicBeat.UpdateUI();
		}

		protected void DragOneshotFromRight(bool playSound)
		{
			LevelEventControl_AddClassicBeat levelEventControl_AddClassicBeat = this.control as LevelEventControl_AddClassicBeat;
			LevelEvent_AddOneshotBeat levelEvent_AddOneshotBeat = this.control.levelEvent as LevelEvent_AddOneshotBeat;
			float num = this.SnapXPositionToGrid(this.XPositionInsideCell);
			// The hit pulse sits one cell left of the snapped pointer offset.
			levelEventControl_AddClassicBeat.hitPulse.anchoredPosition = levelEventControl_AddClassicBeat.hitPulse.anchoredPosition.WithX(num - this.cellWidth);
			float num2 = num / this.cellWidth - ((float)levelEvent_AddOneshotBeat.loops * levelEvent_AddOneshotBeat.interval + levelEvent_AddOneshotBeat.actualDelay);
			bool flag = levelEvent_AddOneshotBeat.freezeBurnMode == FreezeBurnMode.Freezeshot;
			if (flag)
			{
				// A freezeshot's tick is raised to at least interval minus the control's left x in
				// cells. For example, interval 2 and currentPosX 20 with cellWidth 20 give a
				// minimum of 1.
				num2 = Mathf.Max(num2, levelEvent_AddOneshotBeat.interval - this.currentPosX / this.cellWidth);
			}
			bool flag2 = playSound;
			if (flag2)
			{
				this.PlayPassiveSoundIfCooldown("sndEditorEventStretch", this.PitchFromTick(levelEvent_AddOneshotBeat.tick, num2));
			}
			levelEvent_AddOneshotBeat.tick = num2;
			levelEvent_AddOneshotBeat.Validate();
			(levelEvent_AddOneshotBeat.inspectorPanel as InspectorPanel_AddOneshotBeat).UpdateUI(levelEvent_AddOneshotBeat);
			levelEventControl_AddClassicBeat.UpdateUI();
		}

		protected void DragOneshotFromTopRight(bool playSound)
		{
			LevelEventControl_AddClassicBeat levelEventControl_AddClassicBeat = this.control as LevelEventControl_AddClassicBeat;
			LevelEvent_AddOneshotBeat levelEvent_AddOneshotBeat = this.control.levelEvent as LevelEvent_AddOneshotBeat;
			float num = this.SnapXPositionToGrid(this.XPositionInsideCell);
			// Loop count is the snapped offset divided by one interval's width, rounded and kept
			// at 0 or above. For example, offset 80 with cellWidth 20 and interval 2 gives 2
			// loops.
			int num2 = Mathf.Max(Mathf.RoundToInt(num / (this.cellWidth * levelEvent_AddOneshotBeat.interval)), 0);
			bool flag = num2 != levelEvent_AddOneshotBeat.loops;
			if (flag)
			{
				// A changed loop count plays at once, ignoring the passive cooldown: pitch 1.2
				// when loops increase, 1 when they decrease.
				float num3 = (num2 > levelEvent_AddOneshotBeat.loops) ? 1.2f : 1f;
				string sound = "sndEditorEventLoop";
				AudioMixerGroup mixerGroup = RDUtils.GetMixerGroup("LevelEditorPassive");
				float pitch = num3;
				scrConductor.PlayImmediately(sound, 1f, mixerGroup, pitch, 0f, false, true, false);
			}
			levelEvent_AddOneshotBeat.loops = num2;
			levelEvent_AddOneshotBeat.inspectorPanel.UpdateUI(levelEvent_AddOneshotBeat);
			levelEventControl_AddClassicBeat.UpdateUI();
		}

		/// <summary>
		/// Region of a control under the pointer: left edge, body, right edge, or the oneshot
		/// top-right corner.
		/// </summary>
		protected enum DraggingPosition
		{
			Left,

			Middle,

			Right,

			TopRight
		}
	}
}
