/*
 * Shows a comment's text, bar and beat in the inspector and recolors the field and its label from
 * a LevelEvent_Comment color set; Awake runs the base setup and records the field's starting text
 * color.
 */
using UnityEngine.UI;
using UnityEngine;
using DG.Tweening;

namespace RDLevelEditor
{
	public class InspectorPanel_CommentShow : InspectorPanel
	{

		public InputField comment;
		public Text bar;
		public Text beat;
		public Text labelText;
		Color originalTextColor;


		new public void Awake()
		{
			base.Awake();
			originalTextColor = comment.textComponent.color;
        }
		public void UpdateTextColor(LevelEvent_Comment.CommentColors commentColors)
		{
			// InputField.colors is a struct copy, so it is edited and assigned back; the disabled
			// color serves as the field's background.
			var colors = comment.colors;
			colors.disabledColor = commentColors.backgroundColor;
			comment.colors = colors;
			comment.textComponent.color = commentColors.textColor;
			labelText.color = commentColors.backgroundColor;
			labelText.GetComponent<EightSidedOutline>().effectColor = commentColors.outlineColor;
		}
	}
}
