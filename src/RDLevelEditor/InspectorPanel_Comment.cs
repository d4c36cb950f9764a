/*
 * Colors the text box of a comment event in the inspector from the comment's color scheme, and
 * switches to its editing colors while the box has focus. LateUpdate polls focus every frame and
 * repaints only when focus changes. Refresh and save repaint through UpdateTextColor, which takes
 * background, text and outline colors from the event.
 */
using SA.GoogleDoc;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
	public class InspectorPanel_Comment : InspectorPanel
	{
		private PropertyControl_InputField _textControl;
		private bool focusedPrevious = false;
		/// <summary>
		/// Found on first use and cached; this relies on a property named "text" existing.
		/// </summary>
		private PropertyControl_InputField textControl => _textControl ??= properties.Find(x => x.name == "text").control as PropertyControl_InputField;

		private void LateUpdate()
		{
			bool focused = textControl.inputField.isFocused;
			if (focusedPrevious != focused)
			{
				focusedPrevious = focused;
				// Repaints only on a focus change, passing whether the box is now being edited.
				UpdateTextColor(currentLevelEvent as LevelEvent_Comment, focused);
			}
		}

		public override void UpdateUIProperties(LevelEvent_Base levelEvent)
		{
            base.UpdateUIProperties(levelEvent);
			UpdateTextColor(levelEvent as LevelEvent_Comment);
		}

		public override void SaveProperties(LevelEvent_Base levelEvent)
		{
			LevelEvent_Comment comment = (LevelEvent_Comment)levelEvent;
			foreach (Property p in properties)
			{
				p.Save(levelEvent);
			}
			// Applies the saved comment color to the box and label. The UpdateTextColor call at
			// the end then sets those same colors again from the color scheme.
			foreach (Property p in properties)
			{
				if (p.name == "text")
				{
					var textControl = (PropertyControl_InputField)p.control;
					var colors = textControl.inputField.colors;
					colors.normalColor = comment.color.ToColor(true);
					colors.highlightedColor = colors.normalColor + Color.white * 0.1f;
					textControl.inputField.colors = colors;
					textControl.label.color = comment.color.ToColor(true);
				}
			}
            base.SaveProperties(levelEvent);
            UpdateTextColor(levelEvent as LevelEvent_Comment);
        }

		private void UpdateTextColor(LevelEvent_Comment data, bool editing = false)
		{
			LevelEvent_Comment.CommentColors c = data.GetCommentColors(editing);
			var colors = textControl.inputField.colors;
			colors.normalColor = c.backgroundColor;
			// The hover highlight brightens a dark background by 0.05 and darkens a light one by
			// 0.05.
			colors.highlightedColor = colors.normalColor + Color.white * (RDEditorUtils.ColorIsDark(colors.normalColor) ? 0.05f : -0.05f);
			textControl.inputField.colors = colors;
			textControl.inputField.textComponent.color = c.textColor;
			textControl.label.color = c.backgroundColor;
			textControl.label.GetComponent<EightSidedOutline>().effectColor = c.outlineColor;
		}
	}
}
