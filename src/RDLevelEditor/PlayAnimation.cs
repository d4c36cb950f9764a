/*
 * The inspector panel fills the expression dropdown with the clip names of the sprite the event
 * targets. The event plays the chosen expression on that sprite on its beat, and its tooltip
 * prefers a localized name.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using RDLevelEditor;
namespace RDLevelEditor {
	public class InspectorPanel_PlayAnimation : InspectorPanel {

		/// <summary>
		/// Uses the first sprite whose id matches the target. Built-in characters give their base
		/// animation clips, and Custom uses the loaded data keyed by filename. Unloaded data is
		/// logged and gives an empty array, and no matching sprite gives null.
		/// </summary>
		string[] GetExpressions()
		{
			List<string> expressions = new List<string>();

			LevelEvent_PlayAnimation plan = currentLevelEvent as LevelEvent_PlayAnimation;

			for (int i = 0; i < editor.spritesData.Count; i++)
			{
				LevelEvent_MakeSprite sprite = editor.spritesData[i];

				if (sprite.spriteId == plan.target)
				{
					if (sprite.character != Character.Custom)
					{
						foreach (var item in scrChar.baseCharacterAnimations[sprite.character].clips)
							expressions.Add(item.Key);
					}
					else
					{
						string key = sprite.filename;
						Dictionary<string, CustomAnimationData> animations = editor.customCharacterData;
						if (animations.ContainsKey(key))
						{
							foreach (var item in animations[key].clips)
								expressions.Add(item.Key);

						}
						else {
							RDBaseDllDummy.printem("Custom character data for " + key + " hasn't been loaded.");
						}
					}

					return expressions.ToArray();
				}
			}

			return null;

		}

		public override void UpdateUIProperties(LevelEvent_Base levelEvent) {
			var levelEvent_PlayAnimation = (LevelEvent_PlayAnimation)levelEvent;

			foreach (Property property in properties)
			{
				if (property.name == "expression")
				{
					var dropdownControl = (PropertyControl_Dropdown)property.control;

					// The options are replaced before the property's UpdateUI runs.
					dropdownControl.SetDropdownOptions(GetExpressions(), false);
				}

				property.UpdateUI(levelEvent);
			}
		}
	}

	[LevelEventInfo(LevelEventExecutionTime.OnBar, 0, RoomsUsage.NotUsed, true, true, true, true, -10, false)]
	public class LevelEvent_PlayAnimation : LevelEvent_Base {
		#region Properties
		[JsonProperty, Dropdown] public string expression { get; set; } = "";
		#endregion Properties

		public override void Run() {
			RunOnBeat(() => {
				// An unknown target id is logged and the event does nothing.
				if (!level.sprites.ContainsKey(target))
				{
					Debug.Log("PlayAnimation R - didn't found matching id " + target);
					return;
				}

				level.sprites[target].PlayExpression(expression, 1);
			});
		}

		public override string GetTooltipText() {
			// Falls back to the raw expression when no localized string exists.
			string expr = RDString.GetWithCheck("editor.expression." + expression, out bool found);
			return found ? expr : expression;
		}
	}

}
