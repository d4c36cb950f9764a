/*
 * Moves a character around the level select between destinations named by id, using one list by
 * day and another by night. UpdateCharacter picks a destination and MoveCharacter tweens the
 * walker there while adjusting the destination characters' sprites and shaders. LateUpdate handles
 * facing, arrival within 14 units, the arrival expression, and hiding or fading the destination's
 * own sprite. A walk lasting 4 seconds makes the walker stop tired until 6 seconds, then resume.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using RDLevelEditor;
using UnityEngine;

public class WalkingSelectableCharacter : MonoBehaviour
{
	/// <summary>
	/// Inspector settings for one destination. The id names a selectable entity or, outside level
	/// select, a scene object.
	/// </summary>
	[Serializable]
	public class Destination
	{
		public string id;

		public CharacterExpressionGroup expressions;

		public bool flipSprite;

		public bool keepSpriteVisible;

		public bool fadeSprite;

		public bool moveSprite;

		public int priority;

		public Vector2 offset;

		public bool preferred;

		private SelectableEntity _destEnt;

		/// <summary>
		/// The entity is looked up lazily and cached once found; a failed lookup returns null and
		/// is tried again on the next read. In level select the id is matched against the scene's
		/// selectable entities. Elsewhere a GameObject with that name is wrapped in a character
		/// whose only level is Freezeshot on Normal.
		/// </summary>
		public SelectableEntity destEnt
		{
			get
			{
				if (_destEnt == null)
				{
					if (scnLevelSelect.instance)
					{
						foreach (SelectableEntity selectableEntity in scnLevelSelect.instance?.selectableEntities)
						{
							if (selectableEntity.id == id)
							{
								_destEnt = selectableEntity;
								break;
							}
						}
					}
					else
					{
						GameObject gameObject = GameObject.Find(id);
						if (gameObject)
						{
							Dictionary<Difficulty, Level> levels = new Dictionary<Difficulty, Level>
							{
								{
									Difficulty.Normal,
									Level.Freezeshot
								}
							};
							_destEnt = new SelectableCharacter
							{
								gameObject = gameObject,
								animation = gameObject.GetComponent<scrChar>(),
								levels = levels
							};
						}
					}
				}
				return _destEnt;
			}
		}
	}

	[Header("Components")]
	private scrChar entity;

	[Header("Settings")]
	public Character character;

	public float walkDuration;

	public string walkingExpression;

	public string walkingExpressionLeftOnly;

	public string tiredExpression;

	public List<WalkingSelectableCharacter.Destination> dayDestinations = new List<WalkingSelectableCharacter.Destination>();

	public List<WalkingSelectableCharacter.Destination> nightDestinations = new List<WalkingSelectableCharacter.Destination>();

	[NonSerialized]
	[Header("Private")]
	public WalkingSelectableCharacter.Destination currentDestination;

	private WalkingSelectableCharacter.Destination previousDestination;

	private Tween walkTween;

	private float walkTime;

	private bool isWalking;

	private bool isTired;

	private void Awake()
	{
		scnLevelSelect.instance?.walkingCharacters.Add(this);
		this.entity = base.gameObject.GetOrAddComponent<scrChar>();
		this.entity.customAnimation = base.gameObject.AddComponent<CustomAnimation>();
		this.entity.Setup(this.character, "neutral", null);
	}

	public void UpdateCharacter(string destinationId, bool instant, bool day)
	{
		// Day uses Normal levels and the day list, and night uses Hard levels and the night list.
		Difficulty difficulty = (day ? Difficulty.Normal : Difficulty.Hard);
		List<WalkingSelectableCharacter.Destination> list = (day ? this.dayDestinations : this.nightDestinations);
		WalkingSelectableCharacter.Destination destination = null;
		bool preferred = false;
		// Every destination sprite in both lists is first made visible again, undoing any hiding
		// that LateUpdate did for the old destination.
		foreach (WalkingSelectableCharacter.Destination destination2 in this.dayDestinations)
		{
			SelectableCharacter selectableCharacter = destination2.destEnt as SelectableCharacter;
			if (selectableCharacter != null && selectableCharacter.animation)
			{
				selectableCharacter.animation.visible = true;
			}
		}
		foreach (WalkingSelectableCharacter.Destination destination3 in this.nightDestinations)
		{
			SelectableCharacter selectableCharacter2 = destination3.destEnt as SelectableCharacter;
			if (selectableCharacter2 != null && selectableCharacter2.animation)
			{
				selectableCharacter2.animation.visible = true;
			}
		}
		// An exact id match is taken only if it isn't a character whose level at this difficulty
		// is locked. Such a match counts as preferred.
		foreach (WalkingSelectableCharacter.Destination destination4 in list)
		{
			if (!(destination4.id != destinationId))
			{
				SelectableCharacter selectableCharacter3 = destination4.destEnt as SelectableCharacter;
				if (selectableCharacter3 == null || !selectableCharacter3.levels[difficulty].Locked())
				{
					preferred = true;
					destination = destination4;
					break;
				}
			}
		}
		if (destination == null)
		{
			// The first entry with a priority above -1 is taken even if locked. After that, only a
			// strictly higher priority that is unlocked replaces it, and ties keep the earlier
			// entry. For example, priorities 2 (locked), 5 (locked) and 3 (unlocked) give 3.
			int num = -1;
			foreach (WalkingSelectableCharacter.Destination destination5 in list)
			{
				if (destination5.priority > num)
				{
					if (num > -1)
					{
						SelectableCharacter selectableCharacter4 = destination5.destEnt as SelectableCharacter;
						if (selectableCharacter4 != null && selectableCharacter4.levels[difficulty].Locked())
						{
							continue;
						}
					}
					num = destination5.priority;
					destination = destination5;
					preferred = destination5.preferred;
				}
			}
		}
		if (instant)
		{
			this.isTired = false;
		}
		// A non-instant update moves only to a preferred destination that differs from the current
		// one. Instant updates always move and clear tiredness first.
		if ((preferred && this.currentDestination != destination) || instant)
		{
			this.MoveCharacter(destination, instant);
		}
	}

	public void MoveCharacter(WalkingSelectableCharacter.Destination destination, bool instant)
	{
		this.previousDestination = this.currentDestination;
		this.currentDestination = destination;
		if (destination == null)
		{
			return;
		}
		this.isWalking = !instant;
		// A tired walker sets the new target but doesn't start walking here; UpdateTiredness calls
		// this method again when the rest ends.
		if (this.isTired)
		{
			return;
		}
		Vector2 vector = destination.destEnt.gamePosition + destination.offset;
		// The tween works in the parent's local space, so the world target is converted. An
		// instant move sets the world position directly instead.
		Vector3 vector2 = this.entity.transform.parent.InverseTransformPoint(vector);
		float num = (instant ? 0f : this.walkDuration);
		if (this.walkTween != null)
		{
			this.walkTween.Kill(false);
		}
		if (instant)
		{
			this.entity.transform.position = vector;
		}
		else
		{
			this.walkTween = this.entity.transform.DOLocalMove(vector2, num, false).SetEase(Ease.OutSine);
		}
		if (this.previousDestination?.moveSprite ?? false)
		{
			SelectableCharacter selectableCharacter = this.previousDestination.destEnt as SelectableCharacter;
			if (selectableCharacter != null)
			{
				selectableCharacter.animation.transform.DOKill(false);
				selectableCharacter.animation.transform.DOMoveY(selectableCharacter.gamePosition.y, instant ? 0f : 1f, false);
			}
		}
		SelectableCharacter selectableCharacter2 = destination.destEnt as SelectableCharacter;
		if (selectableCharacter2 != null && selectableCharacter2.animation)
		{
			// An instant arrival copies the destination character's shader look, while walking
			// uses a black outline of width 1.
			if (instant)
			{
				this.entity.shaderDataSource = selectableCharacter2.animation;
				this.entity.shaderData = selectableCharacter2.animation.shaderData;
			}
			else
			{
				this.entity.shaderDataSource = this.entity;
				this.entity.shaderData = new RDShaderProperties
				{
					borderColor = Color.black,
					outline = 1
				};
				this.entity.shaderData.SetPropertiesInRenderer(this.entity.shaderRenderer);
			}
			this.entity.shaderData.SetPropertiesInRenderer(this.entity.shaderRenderer);
			// The destination sprite is raised 40 units above its base y, over 2 seconds unless
			// the move is instant.
			if (destination.moveSprite)
			{
				selectableCharacter2.animation.transform.DOKill(false);
				selectableCharacter2.animation.transform.DOMoveY(selectableCharacter2.gamePosition.y + 40f, instant ? 0f : 2f, false);
			}
		}
		Vector3 position = this.entity.transform.position;
		Vector2 vector3 = (Vector2)destination.destEnt.gameObject.transform.position + this.currentDestination.offset;
		// The left-only walking expression is used when one is set and the target is not to the
		// right of the walker.
		string text = (RDUtils.IsNullOrEmpty(this.walkingExpressionLeftOnly) || vector3.x - position.x > 0f) ? this.walkingExpression : this.walkingExpressionLeftOnly;
		if (!this.entity.IsCurrentExpression(text, false))
		{
			this.entity.PlayExpression(text, false, false);
		}
	}

	private void LateUpdate()
	{
		Difficulty difficulty = Difficulty.Normal;
		if (scnLevelSelect.instance)
		{
			difficulty = scnLevelSelect.instance.currentDifficulty;
		}
		this.entity.visible = this.currentDestination != null;
		this.UpdateTiredness();
		if (!this.entity.visible)
		{
			this.isWalking = false;
			return;
		}
		Vector3 vector = this.entity.transform.position;
		Vector2 vector2 = (this.currentDestination.moveSprite ? this.currentDestination.destEnt.gamePosition : (Vector2)this.currentDestination.destEnt.gameObject.transform.position) + this.currentDestination.offset;
		float num = Vector2.Distance(vector, vector2);
		// Being within 14 units counts as arrived, and the destination's flipSprite then decides
		// facing. While walking, the walker flips to face a target on its left, unless a left-only
		// expression exists, in which case it isn't flipped.
		bool flag = num < 14f;
		bool flag2 = (flag ? this.currentDestination.flipSprite : (RDUtils.IsNullOrEmpty(this.walkingExpressionLeftOnly) ? (vector2.x - vector.x < 0f) : false));
		if (!this.isTired)
		{
			Transform transform = this.entity.transform;
			RDUtils.ScaleX(transform, flag2 ? -1 : 1);
		}
		Rank rank = Rank.S;
		LevelState levelState = LevelState.Passed;
		SelectableCharacter selectableCharacter = this.currentDestination.destEnt as SelectableCharacter;
		if (selectableCharacter != null && selectableCharacter.animation)
		{
			Level level = selectableCharacter.levels[difficulty];
			levelState = Persistence.GetStateFromLevel(level, -1);
			rank = Persistence.GetLevelRank(level, false, -1);
			if (!this.currentDestination.keepSpriteVisible)
			{
				selectableCharacter.animation.visible = !flag;
			}
			else if (this.currentDestination.fadeSprite)
			{
				Material material = selectableCharacter.animation.shaderRenderer.material;
				// Opacity follows distance: 4 units or less gives 0.5 and 25 or more gives 1. At
				// 14.5 units, t is 0.5 and opacity is 0.75.
				float num2 = Mathf.InverseLerp(4f, 25f, num);
				float num3 = Mathf.Lerp(0.5f, 1f, num2);
				material.SetFloat("_Opacity", num3);
				material.SetColor("_GlowColor", material.GetColor("_GlowColor").WithAlpha(num3));
			}
			// Destination 5-1 keeps its sprite hidden until Freezeshot has been tried or passed.
			if (this.currentDestination.id == "5-1" && Persistence.GetTriesToClearLevel("Freezeshot") <= 0 && !RDUtils.Passed(Level.Freezeshot))
			{
				selectableCharacter.animation.visible = false;
			}
		}
		string expression = this.currentDestination.expressions.GetExpression(levelState, rank);
		if (flag && !this.entity.IsCurrentExpression(expression, false))
		{
			this.entity.PlayExpression(expression, false, false);
			this.isWalking = false;
		}
	}

	private void UpdateTiredness()
	{
		// Tiredness applies only when a tired expression is set.
		if (!RDUtils.IsNullOrEmpty(this.tiredExpression))
		{
			// At 6 seconds the rest ends and the walk restarts from the current spot with the full
			// walk duration. walkTime is not reset, so the same continuous walk cannot tire again.
			if (this.walkTime >= 6f)
			{
				if (this.isTired)
				{
					this.isTired = false;
					this.MoveCharacter(this.currentDestination, false);
				}
			}
			else if (this.walkTime >= 4f)
			{
				// From 4 seconds the tired expression plays and the tween is killed, stopping the
				// walker in place. isWalking stays true, so the timer keeps running.
				if (!this.entity.IsCurrentExpression(this.tiredExpression, false))
				{
					this.entity.PlayExpression(this.tiredExpression, false, false);
				}
				this.isTired = true;
				this.walkTween.Kill(false);
			}
		}
		this.walkTime = (this.isWalking ? (this.walkTime + Time.deltaTime) : 0f);
	}
}
