// Stand-in for 2D Toolkit's sprites (with the game's additions to tk2dSprite: flash, overlay colour, bend, tweens): collection and sprite id
// with name lookup, colour, scale, flip, sorting order and bounds; the mesh is not drawn.
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class tk2dSpriteDefinition
{
	public string name = "";
	// [0] centre, [1] size, in local units
	public Vector3[] boundsData = { Vector3.zero, Vector3.one };
	public Vector3[] untrimmedBoundsData = { Vector3.zero, Vector3.one };
}

public class tk2dSpriteCollectionData : MonoBehaviour
{
	public tk2dSpriteDefinition[] spriteDefinitions = new tk2dSpriteDefinition[0];

	internal int GetSpriteIdByName(string name) => Array.FindIndex(spriteDefinitions, d => d.name == name);
}

// drawn through the object's mesh renderer, as in 2D Toolkit
[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
public abstract class tk2dBaseSprite : MonoBehaviour
{
	public enum Anchor { LowerLeft, LowerCenter, LowerRight, MiddleLeft, MiddleCenter, MiddleRight, UpperLeft, UpperCenter, UpperRight }

	// what a sprite shows when it has no collection (the game's art is not here)
	static readonly tk2dSpriteDefinition blank = new tk2dSpriteDefinition();

	public tk2dSpriteCollectionData Collection { get; set; }
	public int spriteId { get; set; }
	public Color color { get; set; } = Color.white;
	public Vector3 scale { get; set; } = Vector3.one;
	public int SortingOrder { get; set; }

	public bool FlipX
	{
		get => scale.x < 0f;
		set => scale = new Vector3(Mathf.Abs(scale.x) * (value ? -1f : 1f), scale.y, scale.z);
	}

	public tk2dSpriteDefinition CurrentSprite => GetCurrentSpriteDef();

	public tk2dSpriteDefinition GetCurrentSpriteDef() =>
		Collection != null && spriteId >= 0 && spriteId < Collection.spriteDefinitions.Length ? Collection.spriteDefinitions[spriteId] : blank;

	public void SetSprite(int newSpriteId) => spriteId = newSpriteId;

	public void SetSprite(string spriteName) => SetSprite(Collection, spriteName);

	public void SetSprite(tk2dSpriteCollectionData newCollection, string spriteName)
	{
		int id = newCollection != null ? newCollection.GetSpriteIdByName(spriteName) : -1;
		if (id < 0)
		{
			Debug.LogError("SetSprite - Sprite not found in collection: " + spriteName);
			return;
		}
		Collection = newCollection;
		spriteId = id;
	}

	// Local bounds of the current sprite, scaled.
	public Bounds GetBounds()
	{
		tk2dSpriteDefinition def = GetCurrentSpriteDef();
		Vector3 size = Vector3.Scale(def.boundsData[1], scale);
		return new Bounds(Vector3.Scale(def.boundsData[0], scale), new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z)));
	}
}

public class tk2dSprite : tk2dBaseSprite
{
	public float flash;
	public Color overlayColor;
	public Mesh mesh;
	public readonly List<Tween> tweens = new List<Tween>();

	public float curve { get; private set; }

	public void Bend(float amount) => curve = amount;

	public void KillAllTweens()
	{
		foreach (Tween t in tweens)
			t.Kill();
		tweens.Clear();
	}
}

public class tk2dTiledSprite : tk2dBaseSprite
{
	public Vector2 dimensions = new Vector2(50f, 50f);
	public Anchor anchor = Anchor.LowerLeft;
}
