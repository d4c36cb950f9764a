/*
 * Inspector for AddClassicBeat events. Before each property refresh or save, it sets the "swing"
 * slider's maximum to twice the event's tick and its snap to one editor subdivision. While the
 * pointer is over or dragging that slider, the event control shows its borders.
 */
using DG.Tweening;
using Newtonsoft.Json.Linq;
using System.Collections.Immutable;
using RDTools;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

namespace RDLevelEditor
{
	public class InspectorPanel_AddClassicBeat : InspectorPanel
	{
		/// <summary>
		/// Tracked separately so the borders stay while either one is still true.
		/// </summary>
		private bool swingPointing;
		private bool swingDragging;

		public override void UpdateUIProperties(LevelEvent_Base levelEvent)
		{
			var levelEvent_AddClassicBeat = (LevelEvent_AddClassicBeat) levelEvent;
			foreach (var property in properties)
			{
				if (property.name == "swing") {
					var control = (PropertyControl_Slider)property.control;
					// E.g. tick 0.5 gives maxValue 1, and denominator 4 gives snap 0.25. The
					// handlers are assigned, not added, so each refresh replaces the previous
					// ones.
					control.slider.maxValue = levelEvent_AddClassicBeat.tick * 2;
					control.snapInterval = 1f / editor.denominator;
					var trigger = control.slider.GetComponent<RDEventTrigger>();
					trigger.onPointerEnter = _ => {
						swingPointing = true;
						UpdateSwingTickBorders();
					};
					trigger.onPointerExit = _ =>
					{
						swingPointing = false;
						UpdateSwingTickBorders();
					};
					trigger.onBeginDrag = _ =>
					{
						swingDragging = true;
						UpdateSwingTickBorders();
					};
					trigger.onEndDrag = _ =>
					{
						swingDragging = false;
						UpdateSwingTickBorders();
					};
				}
				property.UpdateUI(levelEvent);
			}
		}

		public override void SaveProperties(LevelEvent_Base levelEvent)
		{
			var levelEvent_AddClassicBeat = (LevelEvent_AddClassicBeat) levelEvent;
			foreach (var property in properties)
			{
				if (property.name == "swing") {
					var control = (PropertyControl_Slider)property.control;
					// The limits are set again before saving, so the slider range matches the
					// event's current tick.
					control.slider.maxValue = levelEvent_AddClassicBeat.tick * 2;
					control.snapInterval = 1f / editor.denominator;
				}
				property.Save(levelEvent);
			}
		}

		private void UpdateSwingTickBorders()
		{
			currentEventControl.ShowBorders(swingPointing || swingDragging);
		}
	}
}
