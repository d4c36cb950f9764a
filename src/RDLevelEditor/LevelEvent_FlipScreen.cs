/*
 * Sets the horizontal and vertical screen flip of each targeted room on the event's beat, with
 * flip[0] for X and flip[1] for Y.
 */
using System.Collections.Generic;

namespace RDLevelEditor
{
	public class InspectorPanel_FlipScreen : InspectorPanel {}

	[LevelEventInfo(LevelEventExecutionTime.OnBar, 0, RoomsUsage.ManyRoomsAndOnTop, true, true, true, false, -10, false)]
	public class LevelEvent_FlipScreen : LevelEvent_Base
	{
		[JsonProperty("eventPage", "")]
		[FlipScreen]
		public bool[] flip { get; set; } = new bool[] { true, false };

		/// <summary>
		/// Rewrites the encoded "flip": [x, y] array as separate flipX and flipY keys; for example,
		/// {true, false} becomes "flipX": true, "flipY": false. If base.Encode's text does not
		/// match this exact pattern, Replace leaves the output unchanged.
		/// </summary>
		public override string Encode() => base.Encode().Replace(", \"flip\": [" + flip[0].ToString().ToLower() + ", " + flip[1].ToString().ToLower() + "]", ", \"flipX\": " + flip[0].ToString().ToLower() + ", \"flipY\": " + flip[1].ToString().ToLower());

		public override void Decode(Dictionary<string, object> dict)
		{
			base.Decode(dict);
			// Both split keys must be present for them to be read back. bool.Parse throws on any
			// value other than true or false.
			if (dict.ContainsKey("flipX") && dict.ContainsKey("flipY"))
			{
				flip[0] = bool.Parse(dict["flipX"].ToString());
				flip[1] = bool.Parse(dict["flipY"].ToString());
			}
		}

		public override void Run()
		{
			RunOnBeat(delegate
			{
				foreach (int i in rooms)
				{
					vfx.SetFlipScreenX(flip[0], i);
					vfx.SetFlipScreenY(flip[1], i);
				}
			}, false);
		}
	}
}
