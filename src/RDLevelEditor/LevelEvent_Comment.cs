/*
 * Defines the comment level event, which holds editor text, a show flag and a background color
 * saved with the level. Text starting with "()=>" is run as a small script: on the event's beat
 * the rest is matched against command keywords, and their parameters drive the conductor, rooms,
 * cameras, the game window or spawned prefabs. Other text is shown in InspectorPanel_CommentShow
 * on its beat, colored by GetCommentColors, but only in the editor while show is set, comment
 * playback is on and the conductor is not scrubbing.
 */
using UnityEngine;
using DG.Tweening;
using RDTools;
using System;
namespace RDLevelEditor
{
	[LevelEventInfo(LevelEventExecutionTime.OnBar, order = -10)]
	public class LevelEvent_Comment : LevelEvent_Base
	{
		/// <summary>
		/// Passed to InspectorPanel_CommentShow.UpdateTextColor: the field's text color, the field
		/// background and label color, and the label outline.
		/// </summary>
		public struct CommentColors
		{
			public Color textColor;
			public Color backgroundColor;
			public Color outlineColor;
		}
		/// <summary>
		/// Plain note text, or a script when it starts with "()=&gt;".
		/// </summary>
		[InputField(lineType = UnityEngine.UI.InputField.LineType.MultiLineNewline, multilineHeight = 900, fieldWidth = 84)]
		[JsonProperty]
		public string text { get; set; }

		/// <summary>
		/// Only gates the editor display branch of Run; scripts run regardless.
		/// </summary>
		[Checkbox]
		[JsonProperty]
		public bool show { get; set; }
		/// <summary>
		/// Defaults to palette entry 10 but is stored as a plain color because palette picking is
		/// off.
		/// </summary>
		[ColorInfo(allowPalette = false)]
		[JsonProperty]
		public ColorOrPalette color { get; set; } = (ColorOrPalette)RDConstants.data.colorPalette[10];

		public override string Encode()
		{
			// Y is used on every tab but Sprites, and it is set before the base encoder writes the
			// event.
			usesY = !(tab == Tab.Sprites);
			return base.Encode();
		}
		/// <summary>
		/// Dark gray text for light backgrounds and for editing.
		/// </summary>
		static readonly Color originalTextColor = RXUtils.HexToColor("323232");

		/// <summary>
		/// Example: on a dark background with editing false, text and outline are white; with
		/// editing true the text turns dark gray but the outline stays white; on a light
		/// background, dark gray text with a black outline.
		/// </summary>
		public CommentColors GetCommentColors(bool editing = false)
		{
			var backgroundColor = color.ToColor();
			bool colorIsDark = backgroundColor.ColorIsDark();
			var textColor = colorIsDark && !editing ? Color.white : originalTextColor;
			var CommentColors = new CommentColors() { textColor = textColor, backgroundColor = color.ToColor(), outlineColor = colorIsDark ? Color.white : Color.black };
			return CommentColors;
		}
		public override void Run()
		{
			// Works on a local copy, so stripping prefixes never changes the stored text.
			var text = this.text;
			if (text.StartsWith("()=>"))
			{
				text = text.Remove(0,"()=>".Length);
				// Parsing happens inside the beat callback, so a bad command only shows up when
				// its beat plays.
				RunOnBeat(() =>
				{
					text = text.Trim();
					// A bare "()=>" or whitespace after it does nothing.
					if (string.IsNullOrEmpty(text)) { return; }
					// Commands match by prefix in this order, so any text beginning with a keyword
					// takes that branch.
					if (text.StartsWith("create"))
					{
						text = text.RemoveTextIfStartsWith("create");
						var par = text.GetParameters();
						// Needs exactly three parameters: prefab name under PublicPrefabs, then x
						// and y as percentages of the screen.
						if (par == null || par.Length != 3) { return; }

						var key = par[0];
						if (key.StartsWith("CustomParticles"))
						{
							// Only CustomParticles prefabs are skipped during scrubbing; others
							// still spawn.
							if (conductor.isScrubbing) { return; }
						}
						// float.Parse throws on text that is not a number.
						float path2 = float.Parse(par[1]);
						float path3 = float.Parse(par[2]);
						var path = "PublicPrefabs/" + key;
						var myobject = Resources.Load(path);
						if (myobject == null) { return; }

						var spawnedObject = Instantiate(myobject, scrGameManager.instance.parentContainer) as GameObject;
						if (spawnedObject == null)
						{
							RDClassDll.printem("Resource not found! " + path);
						}
						// Example: 50 and 25 place the object at half RDWidth and a quarter
						// RDHeight in local space.
						spawnedObject.transform.LocalMoveXY(path2 / 100 * vfx.RDWidth, path3 / 100 *vfx.RDHeight);
					}
					else if (text.StartsWith("freeze"))
					{
						if (conductor.isScrubbing) { return; }
						text = text.RemoveTextIfStartsWith("freeze");
						var par = text.GetParameters();
						// Takes one or two play styles; only the first reaches Freeze, and two
						// also log a warning.
						if (par == null || par.Length > 2) { return; }
						var playStyle = par[0].DecodeEnum<PlayStyleChange>();
						if (par.Length == 2)
						{
							var playStyle2 = par[1].DecodeEnum<PlayStyleChange>();
						}
						if (par.Length == 2)
						{
							conductor.Freeze(playStyle);
							Debug.LogWarning(" redundant second Freeze argument, consider cleaning up.");
						}
						else
						{
							conductor.Freeze(playStyle);
						}
					}
					else if (text.StartsWith("unfreeze"))
					{
						if (conductor.isScrubbing) { return; }
						text = text.RemoveTextIfStartsWith("unfreeze");
						var par = text.GetParameters();
						if (par == null || par.Length != 1) { return; }
						var playStyle = par[0].DecodeEnum<PlayStyleChange>();
						// unfreeze and setPlayStyle both hand one play style to SetPlayStyle.
						conductor.SetPlayStyle(playStyle);
					}
					else if (text.StartsWith("setPlayStyle"))
					{
						if (conductor.isScrubbing) { return; }
						text = text.RemoveTextIfStartsWith("setPlayStyle");
						var par = text.GetParameters();
						if (par == null || par.Length != 1) { return; }
						var playStyle = par[0].DecodeEnum<PlayStyleChange>();
						conductor.SetPlayStyle(playStyle);
					}
					else if (text.StartsWith("shockwave"))
					{
						text = text.RemoveTextIfStartsWith("shockwave");
						var par = text.GetParameters();
						if (par == null || par.Length != 2) { return; }
						// An unknown first parameter leaves all three multipliers as they were.
						switch (par[0])
						{
							case "distortion": level.shockwaveDistortionMultiplier = par[1].DecodeFloat(); break;
							case "duration": level.shockwaveDurationMultiplier = par[1].DecodeFloat(); break;
							case "size": level.shockwaveSizeMultiplier = par[1].DecodeFloat(); break;
						}
					}
					else if (text.StartsWith("roomOpacity"))
					{
						text = text.RemoveTextIfStartsWith("roomOpacity");
						var par = text.GetParameters();
						if (par == null || par.Length != 3) { return; }
						// Parameters: room index, target opacity, duration in beats.
						int roomIndex = par[0].DecodeInt();
						var opacity = par[1].DecodeFloat();
						var duration = par[2].DecodeFloat();
						Material roomMaterial = game.rooms[roomIndex].renderQuad.GetComponent<Renderer>().material;
						// The beat count is turned into seconds by the conductor from this event's
						// beat.
						float targetDurationInSeconds = conductor.DurationBeatsToTime(beat - 1f, duration);
						// OnComplete writes the target again so the material ends exactly on it.
						DOTween.To(() => roomMaterial.GetFloat("_Opacity"), (float o) => roomMaterial.SetFloat("_Opacity", o), opacity, targetDurationInSeconds).OnComplete(() => roomMaterial.SetFloat("_Opacity", opacity)).Done();
					}
					else if (text.StartsWith("wavyRowsAmplitude"))
					{
						text = text.RemoveTextIfStartsWith("wavyRowsAmplitude");
						var par = text.GetParameters();
						if (par == null || par.Length != 3) { return; }
						int roomIndex = par[0].DecodeInt();
						var amplitude = par[1].DecodeFloat();
						var targetDuration = par[2].DecodeFloat();
						// Same beats-to-seconds tween as roomOpacity, applied to the room's row
						// wave amplitude.
						float targetDurationInSeconds = conductor.DurationBeatsToTime(beat - 1f, targetDuration);
						var targetRoom = game.rooms[roomIndex];
						DOTween.To(() => targetRoom.wavyRowsAmplitude, (float a) => targetRoom.wavyRowsAmplitude = a, amplitude, targetDurationInSeconds).OnComplete(() => targetRoom.wavyRowsAmplitude = amplitude).Done();
					}
					else if (text.StartsWith("trueCameraMove"))
					{
						text = text.RemoveTextIfStartsWith("trueCameraMove");
						var par = text.GetParameters();
						// Parameters: room index, x, y, duration in beats and an Ease name.
						if (par == null || par.Length != 5) { return; }
						int roomIndex = par[0].DecodeInt();
						var xpos = par[1].DecodeFloat();
						var ypos = par[2].DecodeFloat();
						var durationInBeats = par[3].DecodeFloat();
						var ease = par[4].DecodeEnum<Ease>();

						float targetDurationInSeconds = conductor.DurationBeatsToTime(beat - 1f, durationInBeats);
						Transform targetRoomCam = game.rooms[roomIndex].camera.transform.parent; //move the parent instead of the child
						// Keeps the current z so only x and y move.
						Vector3 targetVector = new Vector3(xpos, ypos, targetRoomCam.localPosition.z);
						targetRoomCam.DOKill(false);  //killing first to allow movement constraint to work properly
						// The ease shapes the move; OnComplete snaps to the exact target.
						targetRoomCam.DOLocalMove(targetVector, targetDurationInSeconds).OnComplete(() => targetRoomCam.localPosition = targetVector).SetEase(ease).Done();
					}
					else if (text.StartsWith("windowSize"))
					{
						text = text.RemoveTextIfStartsWith("windowSize");
						var par = text.GetParameters();
						if (par == null || par.Length != 3) { return; }
						var xscale = par[0].DecodeFloat();
						var yscale = par[1].DecodeFloat();
						var duration = par[2].DecodeFloat();                                                                                                                                 
						// Scales are percentages, so 100 gives 1; only the first dancer is scaled,
						// linearly, with the duration passed unconverted.
						game.windowChoreographer.dancers[0].SetScale(new Float2(xscale / 100f, yscale / 100f), duration, DG.Tweening.Ease.Linear, PivotAnchorType.None);
					}
					else if (text.StartsWith("roomPeek"))
					{
						text = text.RemoveTextIfStartsWith("roomPeek");
						var par = text.GetParameters();
						// Takes room index and peek flag, plus an optional realtime flag;
						// Convert.ToBoolean reads "true" or "false" in any case and throws on
						// other text.
						if (par == null) { return; }
						var changeInRealtime=false;
						if (par.Length == 3)
							changeInRealtime = Convert.ToBoolean(par[2]);
						else if (par.Length != 2)
							return;
						int roomIndex = par[0].DecodeInt();
						var peek = Convert.ToBoolean(par[1]);
						game.rooms[roomIndex].peekWindowMode = peek;
						// Without the realtime flag only the mode is stored; PeekWindowModeUpdate
						// applies it at once.
						if (changeInRealtime) game.rooms[roomIndex].PeekWindowModeUpdate();                        
					}
					else
					{
						// Logs the text left after "()=>" and trimming.
						RDClassDll.printem("method not found! " + text);
					}
				});
			}
			else if (game.editorMode && show)
			{
				// Hidden while scrubbing or when comment playback is switched off in the editor.
				if (!conductor.isScrubbing && editor.commentPlaybackEnabled)
                {
					RunOnBeat(() =>
					{
						var comment = editor.inspectorPanelManager.Get<InspectorPanel_CommentShow>();
						InspectorPanel.ShowPanel(comment.transform, RDString.Get("editor.Comment"), defaultTab);
						comment.comment.text = text;
						RDEditorUtils.UpdateUIText(comment.comment.textComponent, text);
						comment.bar.text = RDString.Get("editor.bar") + ": " + bar.ToString();
						RDEditorUtils.UpdateUIText(comment.bar, comment.bar.text);
						comment.beat.text = RDString.Get("editor.beat") + ": " + beat.ToString();
						RDEditorUtils.UpdateUIText(comment.beat, comment.beat.text);
						// Uses the non-editing colors, so dark backgrounds get white text.
						comment.UpdateTextColor(GetCommentColors(false));
					});
				}
			}
		}

		public override string CustomControlName()
		{
			return "Comment";
		}

        public override string GetTooltipText()
        {
			// Returns the raw text, script prefix included.
			return text;
        }
    }
}
