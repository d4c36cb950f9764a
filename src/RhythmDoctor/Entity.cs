/*
 * Wraps a game object's tk2d sprite, animator and renderer, which Setup resolves either on first
 * access or in Awake. Setup also adds the entity to gm's entityPool when gm is set, and OnDestroy
 * removes it again. In each LateUpdate the entity picks its shader data source and pushes those
 * properties into its renderers, but only when the data changed after the last push. It also
 * builds prefixed animation clip names and hands shaking to an scrThingShake component that it
 * adds when needed.
 */
using System;
using System.Linq;
using UnityEngine;

namespace RhythmDoctor
{
	public class Entity : InvisibleEntity
	{
		/// <summary>
		/// Running Setup here lets callers that come before Awake still get the component.
		/// </summary>
		public tk2dSprite sprite {
			get {
				if (!this.hasSetup)
				{
					this.Setup();
				}
				return this._sprite;
			}
			set
			{
				this._sprite = value;
			}
		}

		public tk2dSpriteAnimator animator {
			get {
				if (!this.hasSetup)
				{
					this.Setup();
				}
				return this._animator;
			}
			set
			{
				this._animator = value;
			}
		}

		public bool visible {
			get
			{
				return this._visible;
			}
			set
			{
				// shaderRenderer is assigned in Setup, so Setup must run before visible is set;
				// the setter switches the renderer as well as the cached flag.
				this.shaderRenderer.enabled = value;
				this._visible = value;
			}
		}

		public void Setup()
		{
			isTintable = true;
			this._sprite = base.GetComponent<tk2dSprite>();
			this._animator = base.GetComponent<tk2dSpriteAnimator>();
			this.shaderRenderer = base.GetComponent<Renderer>();
			// The cached flag copies the renderer's current enabled state instead of using a fixed
			// default.
			this._visible = this.shaderRenderer.enabled;
			// An empty array lets LateUpdate loop over it without a null check.
			if (this.nonChildRenderersToUpdate == null)
			{
				this.nonChildRenderersToUpdate = new Renderer[0];
			}
			this.hasSetup = true;
			// Registration happens only when gm exists; OnDestroy removes the entity under the
			// same condition.
			if (gm != null)
			{
				gm.entityPool.Add(this);
			}
		}

		public override void Awake()
		{
			base.Awake();
			if (!this.hasSetup)
			{
				this.Setup();
			}
		}

		public void LateUpdate()
		{
			// This runs first so that shaderDataToUse reflects the current source before its frame
			// is compared.
			this.UpdateShaderDataSource();
			// Pushes only new data. If the data changed at frame 12 and the last push was at frame
			// 10, it pushes; if both are 10, it skips.
			if (this.isTintable && this.visible && this.lastFrameUpdatedGraphics < this.shaderDataToUse.frameChanged)
			{
				if (this.updateChildRenderers)
				{
					// GetComponentsInChildren also returns this object's own renderer, so the root
					// is covered unless it is listed as ignored.
					foreach (Renderer renderer in from x in base.GetComponentsInChildren<Renderer>()
					                              where !this.childRenderersToIgnore.Contains(x)
					                              select x)
					{
						this.shaderDataToUse.SetPropertiesInRenderer(renderer);
					}
				}
				else
				{
					this.shaderDataToUse.SetPropertiesInRenderer(this.shaderRenderer);
				}
				foreach (Renderer renderer2 in this.nonChildRenderersToUpdate)
				{
					this.shaderDataToUse.SetPropertiesInRenderer(renderer2);
				}
				// Recording the current frame stops the same change from being pushed again next
				// frame.
				this.lastFrameUpdatedGraphics = RDTime.currentFrame;
			}
		}

		private string GetAnimPath(string animationName)
		{
			// With no prefix it logs a warning and uses the bare name; prefix "player" with "idle"
			// gives "player_idle".
			if (RDUtils.IsNullOrEmpty(this.animPrefixName))
			{
				Debug.LogWarning(this.name + ": No animPrefixName defined on entity");
				return animationName;
			}
			return this.animPrefixName + "_" + animationName;
		}

		public bool AnimExists(string animationName)
		{
			string clipName = this.GetAnimPath(animationName);
			tk2dSpriteAnimationClip clipByName = this.animator.GetClipByName(clipName, false);
			return clipByName != null;
		}

		public void PlayAnim(string animationName, bool shouldReset = true)
		{
			string clipName = this.GetAnimPath(animationName);
			this.animator.Play(clipName, shouldReset);
		}

		public bool IsCurrentEntityClip(string animstr)
		{
			// This always adds the prefix and the underscore, even when the prefix is empty, so an
			// empty prefix with "idle" gives "_idle".
			string clipName = this.animPrefixName + "_" + animstr;
			return this.animator.IsCurrentClip(clipName);
		}

		public void Shake(int jitterCount, int jitterAmount)
		{
			// The shaker is added the first time it is needed and reused after that.
			scrThingShake orAddComponent = RDUtils.GetOrAddComponent<scrThingShake>(base.gameObject);
			orAddComponent.activateThingJitter(jitterCount, jitterAmount);
		}

		public void Shake(float duration, int amountX = 1, int amountY = 1)
		{
			scrThingShake orAddComponent = RDUtils.GetOrAddComponent<scrThingShake>(base.gameObject);
			orAddComponent.activateThingJitter(duration, amountX, amountY);
		}

		public void StopShake()
		{
			scrThingShake orAddComponent = RDUtils.GetOrAddComponent<scrThingShake>(base.gameObject);
			orAddComponent.StopShake();
		}

		public void OnDestroy()
		{
			base.OnDestroy();
			if (gm != null)
			{
				gm.entityPool.Remove(this);
			}
		}

		public void DisableOutlines()
		{
			// The entity becomes its own shader data source, so the border and outline changes
			// below are what LateUpdate pushes.
			this.shaderDataSource = this;
			this.shaderData.borderColor = this.shaderData.borderColor.WithAlpha(0f);
			this.shaderData.outline = 1;
		}

		[HeaderAttribute("Entity")]
		private bool hasSetup;

		private tk2dSprite _sprite;

		private tk2dSpriteAnimator _animator;

		public bool updateChildRenderers;

		public Renderer[] childRenderersToIgnore;

		public Renderer[] nonChildRenderersToUpdate;

		public bool isTintable;

		public string animPrefixName = "";

		private bool _visible;
	}
}
