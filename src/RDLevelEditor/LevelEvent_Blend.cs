/*
 * Level event that, on its beat, sets the blend mode of the sprite whose id is target by writing
 * two integer material properties chosen from the blend type.
 */
using UnityEngine;

namespace RDLevelEditor
{
	[LevelEventInfo(LevelEventExecutionTime.OnBar, order = -10, usage = RoomsUsage.NotUsed, showInEditorTimeline = true, showInDecorationsTimeline = true, selectable = true)]
	public class LevelEvent_Blend : LevelEvent_Base
	{
		[Json(Group = nameof(EditorType.Normal))]
		[Dropdown(new[] { "None", "Additive", "Multiply", "Invert" }, false)]
		public SpriteBlendType blendType { get; set; }

		public override void Run()
		{
			RunOnBeat(() =>
			{
				// A missing target only logs a message; nothing changes.
				if (level.sprites.ContainsKey(this.target) == false)
				{
					Debug.Log("Blend - didn't found matching id " + target);
					return;
				}

				// Renderer.material gives this renderer its own material instance, so other
				// sprites using the same material asset keep their blend.
				var material = level.sprites[target].GetComponent<Renderer>().material;

				switch (blendType)
				{
					case SpriteBlendType.Additive:
						material.SetInt("_BlendFirst", 1);
						material.SetInt("_BlendSecond", 1);
						break;
					case SpriteBlendType.Multiply:
						material.SetInt("_BlendFirst", 2);
						material.SetInt("_BlendSecond", 10);
						break;
					case SpriteBlendType.Invert:
						material.SetInt("_BlendFirst", 4);
						material.SetInt("_BlendSecond", 10);
						break;
					// None and any unlisted value get the pair 1 and 10.
					default:
						material.SetInt("_BlendFirst", 1);
						material.SetInt("_BlendSecond", 10);
						break;
				}
			});
		}

		/// <summary>
		/// The tooltip is the localized name of the blend type.
		/// </summary>
		public override string GetTooltipText() => RDString.GetEnumValue(blendType);
	}
}
