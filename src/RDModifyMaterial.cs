/*
 * Pushes an RDShaderProperties set into this object's renderer during LateUpdate, only after its
 * properties change.
 */
using System;
using RDTools;
using UnityEngine;

public class RDModifyMaterial : MonoBehaviour {
	[NonSerialized]
	public int lastFrameUpdatedGraphics = int.MinValue;

	public RDShaderProperties shader;
	public Renderer shaderRenderer;

	private void Awake () {
		shaderRenderer = GetComponent<Renderer>();
		shader = new RDShaderProperties();
	}

	private void LateUpdate () {
		// update once per frame max
		if (lastFrameUpdatedGraphics < shader.frameChanged) {
			shader.SetPropertiesInRenderer(shaderRenderer);
			lastFrameUpdatedGraphics = RDTime.currentFrame;
		}
	}
}
