/*
 * Draws one action event on the level editor timeline. UpdateUIInternal first runs the base
 * update, then places and sizes the control from the event's bar, beat and row. It then sets icon
 * colors, extra icon layers and background or foreground image previews based on the event's
 * concrete type, and finally refreshes the duration bar. Floating text and advance text events are
 * linked by a shared id. Updating a floating text moves every matching advance text to its row,
 * and double-clicking either kind selects the linked controls.
 */
using RDLevelEditor;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RDLevelEditor {
	public class LevelEventControl_Action : LevelEventControl_Base {
		/// <summary>
		/// Main icon, tinted per event type; flip screen events also swap its sprite.
		/// </summary>
		public Image icon;

		public Image iconSecondary;

		public Image iconTertiary;

		/// <summary>
		/// Preview layers for background and foreground images; every update hides them before any
		/// branch turns one back on.
		/// </summary>
		public RawImage rawImageBackground;
		public RawImage rawImageForeground;

		public Text label;

		public override void UpdateUIInternal() {
			base.UpdateUIInternal();
			RectTransform rt = GetComponent<RectTransform>();
			Vector2 pos = rt.anchoredPosition;

			pos.x = this.timeline.GetPosXFromBarAndBeat(new BarAndBeat(bar, beat));
			pos.y = this.timeline.GetPosYFromRowIndex(levelEvent.y);
			rt.anchoredPosition = pos;

			// With cellWidth 30 the control is 14 wide; with cellWidth 9 it is 9 wide.
			rt.sizeDelta = new Vector2(Mathf.Min(14, this.cellWidth), this.cellHeight); // The sizeDelta.x should be the smaller of 14 or cellWidth

			if(rawImageBackground!=null)	rawImageBackground.gameObject.SetActive(false);
			if(rawImageForeground!=null)	rawImageForeground.gameObject.SetActive(false);

			if (this.levelEvent is LevelEvent_SetBackgroundColor) {
				var levelEvent = this.levelEvent as LevelEvent_SetBackgroundColor;
				var col = levelEvent.color.ToColor();
				// For a solid-color background, the icon turns black over a preview tinted with
				// that color.
				if (levelEvent.backgroundType == _BackgroundType.Color) {
					this.icon.color = Color.black;
					rawImageBackground.gameObject.SetActive(true);
					rawImageBackground.color = col;
				} else if (levelEvent.images.Length == 0) {
					this.icon.color = Color.white;
				} else {
					if (levelEvent.images.Length > 0) {
						string file = levelEvent.images[0];
						var tex = RDEditorUtils.GetCustomTextureWithName(file);
						rawImageBackground.texture = tex;
						// If no texture is found for the first image, the icon takes the tint
						// color instead, but the preview is still enabled.
						this.icon.color = tex != null ? Color.white : col;
						rawImageBackground.gameObject.SetActive(true);
						rawImageBackground.color = col;
					}
				}
			} else if (this.levelEvent is LevelEvent_SetForeground) {
				var levelEvent = this.levelEvent as LevelEvent_SetForeground;
				var col = levelEvent.color.ToColor();

				// Foreground events also tolerate a null image list, which falls through to a
				// plain white icon.
				if (levelEvent.images != null && levelEvent.images.Length > 0) {
					string file = levelEvent.images[0];
					var tex = RDEditorUtils.GetCustomTextureWithName(file);
					rawImageForeground.texture = tex;
					this.icon.color = tex != null ? Color.white : col;
					rawImageForeground.gameObject.SetActive(true);
					rawImageForeground.color = col;
				} else {
					this.icon.color = Color.white;
				}
			} else if (this.levelEvent is LevelEvent_CustomFlash) {
				var levelEvent = this.levelEvent as LevelEvent_CustomFlash;
				// Opacity is stored as a percentage and becomes alpha here: startOpacity 50 gives
				// alpha 0.5. A missing color falls back to white, and a missing opacity gives
				// alpha 0.
				this.icon.color = levelEvent.startColor.GetValueOrDefault(Color.white).WithAlpha(levelEvent.startOpacity.GetValueOrDefault(0) / 100f).ToColor();
				this.iconSecondary.sprite = this.secondaryIconSprite;
				this.iconSecondary.color = levelEvent.endColor.GetValueOrDefault(Color.white).WithAlpha(levelEvent.endOpacity.GetValueOrDefault(0) / 100f).ToColor();
				this.iconSecondary.gameObject.SetActive(true);
				// The tertiary layer is an outline sprite looked up by the event name plus
				// "_Outline".
				this.iconTertiary.sprite = LevelEventControl_Base.GetIconFromName(this.levelEvent.name + "_Outline");
				this.iconTertiary.gameObject.SetActive(true);
			} else if (this.levelEvent is LevelEvent_TintRows) {
				var levelEvent = this.levelEvent as LevelEvent_TintRows;
				var iconColor = (levelEvent.tint == true ? levelEvent.tintColor.ToColor() : Color.white);
				// Blends the tint over white by its alpha, adding 1 − a to each channel. A tint of
				// (0.4, 0.2, 0, 0.5) gives (0.9, 0.7, 0.5, 1), and a fully transparent tint gives
				// white.
				this.icon.color = new Color(iconColor.r + 1f - iconColor.a, iconColor.g + 1f - iconColor.a, iconColor.b + 1f - iconColor.a, 1);

				// The border sprite and color are assigned only when border has a value, and the
				// layer is shown only when that value is not None.
				if (levelEvent.border != null) {
					this.iconSecondary.color = levelEvent.borderColor.ToColor();
					this.iconSecondary.sprite = LevelEventControl_Base.GetIconFromName(levelEvent.name + (levelEvent.border == BorderType.Glow ? "_Glow" : "_Outline"));
				}

				this.iconSecondary.gameObject.SetActive(levelEvent.border != null && levelEvent.border != BorderType.None);
			} else if (this.levelEvent is LevelEvent_PaintHands) {
				var levelEvent = this.levelEvent as LevelEvent_PaintHands;
				var iconColor = (levelEvent.tint == true ? levelEvent.tintColor.ToColor() : Color.white);
				// Same blend as the tint rows branch: an opaque tint shows as itself.
				this.icon.color = new Color(iconColor.r + 1f - iconColor.a, iconColor.g + 1f - iconColor.a, iconColor.b + 1f - iconColor.a, 1);

				if (levelEvent.border != null) {
					this.iconSecondary.color = levelEvent.borderColor.ToColor();
					this.iconSecondary.sprite = LevelEventControl_Base.GetIconFromName(levelEvent.name + (levelEvent.border == BorderType.Glow ? "_Glow" : "_Outline"));
				}

				this.iconSecondary.gameObject.SetActive(levelEvent.border != null && levelEvent.border != BorderType.None);
			} else if (this.levelEvent is LevelEvent_FloatingText) {
				var levelEvent = this.levelEvent as LevelEvent_FloatingText;
				this.icon.color = levelEvent.color.ToColor();
				this.iconSecondary.color = levelEvent.outlineColor.ToColor();
				this.iconSecondary.sprite = this.secondaryIconSprite;
				this.iconSecondary.gameObject.SetActive(true);

				// reposition all "Move" events.
				foreach (var item in editor.eventControls_actions) {
					if (item.levelEvent is LevelEvent_AdvanceText) {
						var ev = (LevelEvent_AdvanceText)item.levelEvent;
						if (ev.id == levelEvent.id) {
							ev.y = this.levelEvent.y;
							item.UpdateUI();
						}
					}
				}
			} else if (this.levelEvent is LevelEvent_AdvanceText) {
				// Advance text markers are narrower: with cellWidth 20 the marker is 10 wide.
				rt.sizeDelta = new Vector2(Mathf.Min(14, this.cellWidth * 0.5f), this.cellHeight); // The sizeDelta.x should be the smaller of 14 or half the cellWidth

				var ev = (this.levelEvent as LevelEvent_AdvanceText).floatingText;

				var fillMethod = icon.rectTransform;
				fillMethod.anchorMin = new Vector2(0.5f, 0.0f);
				fillMethod.anchorMax = new Vector2(0.5f, 1.0f);
				// The icon is 10 wide once the control is at least 7 wide. A control 3.5 wide
				// gives 10 × 0.5 = 5.
				var sizeX = 10f * Mathf.Min((rt.sizeDelta.x / 14) * 2, 1);
				fillMethod.sizeDelta = fillMethod.sizeDelta.WithX(sizeX);

				// If no floating text is linked, the control keeps its previous visibility and
				// icon color.
				if (ev != null) {
					// The marker's visibility follows the parent floating text's showChildren
					// setting.
					this.visible = ev.showChildren;
					this.icon.color = ev.color.ToColor();

					rt.anchoredPosition = pos;
				}
			} else if (this.levelEvent is LevelEvent_Comment) {
				// Comments on the sprites tab are positioned from their sprite target rather than
				// only by row.
				if (this.levelEvent.tab == Tab.Sprites) {
					SetPosWithSpriteTarget();
				}
				this.initialColor = ((LevelEvent_Comment)this.levelEvent).color.ToColor();

				// Inactive comments are drawn gray, and the image keeps its current alpha either
				// way.
				this.image.color = (this.levelEvent.active ? this.initialColor : Color.gray).WithAlpha(this.image.color.a);
			} else {
				this.icon.color = Color.white;
			}

			// flip[0] and flip[1] pick the sprite suffix. Both set gives "Diagonal", only the
			// first gives "Horizontal", only the second gives "Vertical", and neither gives
			// "None".
			if (this.levelEvent is LevelEvent_FlipScreen) {
				var fs = this.levelEvent as LevelEvent_FlipScreen;
				if (fs.flip[0] && fs.flip[1]) {
					this.icon.sprite = LevelEventControl_Base.GetIconFromName(this.levelEvent.name + "Diagonal");
				} else if (fs.flip[0] && fs.flip[1] == false) {
					this.icon.sprite = LevelEventControl_Base.GetIconFromName(this.levelEvent.name + "Horizontal");
				} else if (fs.flip[0] == false && fs.flip[1]) {
					this.icon.sprite = LevelEventControl_Base.GetIconFromName(this.levelEvent.name + "Vertical");
				} else {
					this.icon.sprite = LevelEventControl_Base.GetIconFromName(this.levelEvent.name + "None");
				}
			} else {
				// Every other event type has its sprite reset to the default icon on each update.
				this.icon.sprite = this.iconSprite;
			}

			// Runs last so the duration bar uses the final size and position.
			this.UpdateDurationBar(this.selected);
		}

		/// <summary>
		/// A floating text selects every advance text with its id. An advance text selects the
		/// other advance texts and the floating text that share its id. In both cases the selection
		/// sound plays once, before any control is added.
		/// </summary>
		public override void OnDoubleClick() {
			// Select all Text Move events with the same ID.
			if (this.levelEvent is LevelEvent_FloatingText) {
				var id = ((LevelEvent_FloatingText)this.levelEvent).id;
				scrConductor.PlayImmediately("sndEditorEventSelectMultiple", 1f, RDUtils.GetMixerGroup("LevelEditorActive"));

				foreach (var item in editor.eventControls_actions) {
					if (item.levelEvent is LevelEvent_AdvanceText) {
						var ev = item.levelEvent as LevelEvent_AdvanceText;
						if (ev.id == id) {
							editor.AddEventControlToSelection(item);
						}
					}
				}
			} else if (this.levelEvent is LevelEvent_AdvanceText) {
				// If the user double clicks a move event then it selects all other events with the same ID.
				var id = ((LevelEvent_AdvanceText)this.levelEvent).id;
				scrConductor.PlayImmediately("sndEditorEventSelectMultiple", 1f, RDUtils.GetMixerGroup("LevelEditorActive"));

				foreach (var item in editor.eventControls_actions) {
					// The clicked control itself is skipped, so it is not added to the selection
					// again.
					if (item == this) continue;
					if (item.levelEvent is LevelEvent_AdvanceText) {
						var ev = item.levelEvent as LevelEvent_AdvanceText;
						if (ev.id == id) {
							editor.AddEventControlToSelection(item);
						}
					} else if (item.levelEvent is LevelEvent_FloatingText) {
						var ev = item.levelEvent as LevelEvent_FloatingText;
						if (ev.id == id) {
							editor.AddEventControlToSelection(item);
						}
					}
				}
			}
		}

		public override void ShowAsSelected(bool notBeingActuallySelected = false) {
			base.ShowAsSelected(notBeingActuallySelected);
		}

		public override void ShowAsDeselected() {
			base.ShowAsDeselected();
		}

		private void Update() {
		}
	}
}
