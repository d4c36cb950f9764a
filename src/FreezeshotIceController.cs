/*
 * Shows a freeze-shot ice block and shatters it into fragments that fly outward. The block and
 * fragments come either from a random preset collection (SetupBasic) or from a texture strip cut
 * into square frames (Setup), which also sets the flag that makes SetupBasic do nothing. Explode
 * then tweens each fragment from the centre out to a ring while fading it, governed by level flags
 * read through scnGame.
 */
using DG.Tweening;
using UnityEngine;

public class FreezeshotIceController : RDBase
{
	/// <summary>
	/// False when there is no game instance, no current level, or the level leaves the flag unset.
	/// </summary>
	public bool earlyExplosion
	{
		get
		{
			bool? earlyFreezeshotExplosion;
			if (scnGame.instance == null)
			{
				earlyFreezeshotExplosion = null;
				return earlyFreezeshotExplosion.GetValueOrDefault();
			}
			LevelBase currentLevel = scnGame.instance.currentLevel;
			if (currentLevel == null)
			{
				earlyFreezeshotExplosion = null;
				return earlyFreezeshotExplosion.GetValueOrDefault();
			}
			earlyFreezeshotExplosion = currentLevel.earlyFreezeshotExplosion;
			return earlyFreezeshotExplosion.GetValueOrDefault();
		}
	}

	/// <summary>
	/// Same fallback as earlyExplosion.
	/// </summary>
	public bool noExplosion
	{
		get
		{
			bool? noFreezeshotExplosion;
			if (scnGame.instance == null)
			{
				noFreezeshotExplosion = null;
				return noFreezeshotExplosion.GetValueOrDefault();
			}
			LevelBase currentLevel = scnGame.instance.currentLevel;
			if (currentLevel == null)
			{
				noFreezeshotExplosion = null;
				return noFreezeshotExplosion.GetValueOrDefault();
			}
			noFreezeshotExplosion = currentLevel.noFreezeshotExplosion;
			return noFreezeshotExplosion.GetValueOrDefault();
		}
	}

	public void Explode()
	{
		if (this.noExplosion)
		{
			return;
		}
		if (this.usesCustomSpriteCollection && this.sprites == null)
		{
			return;
		}
		// sprites[0] is the block itself; the remaining entries are fragments, fragment i + 1
		// paired with sequences[i].
		int num = this.sprites.Length - 1;
		for (int i = 0; i < num; i++)
		{
			Entity entity = this.sprites[i + 1];
			Tween tween = this.sequences[i];
			if (tween != null)
			{
				tween.Kill(false);
			}
			// Fragments are spaced evenly around a circle starting straight up and going
			// clockwise; with 4 fragments the angles are 90, 0, -90 and -180 degrees, each target
			// 20 units out.
			float num2 = 6.2831855f * (float)(-(float)i) / (float)num + 1.5707964f;
			Vector2 vector = new Vector2(Mathf.Cos(num2) * 20f, Mathf.Sin(num2) * 20f);
			entity.visible = true;
			entity.transform.localPosition = Vector3.zero;
			entity.sprite.color = this.iceBlock.sprite.color;
			entity.SetOverlayColor(this.iceBlock.shaderDataToUse.overlayColor);
			entity.GetComponent<Entity>().shaderData.overlayTexturePower = 1f;
			// Move and fade run together for 0.5 seconds and the fragment hides when done; any
			// earlier sequence for it was killed above.
			this.sequences[i] = DOTween.Sequence().Insert(0f, entity.transform.DOLocalMove(vector, 0.5f, false).SetEase(Ease.OutCirc)).Insert(0f, entity.sprite.DOFade(0f, 0.5f).SetEase(Ease.OutSine)).OnComplete(delegate()
			{
				entity.visible = false;
			});
			if (this.earlyExplosion)
			{
				// Early explosion skips the first 0.05 seconds.
				this.sequences[i].Goto(0.05f, true);
			}
		}
	}

	public void SetupBasic()
	{
		if (this.usesCustomSpriteCollection)
		{
			return;
		}
		// Entity 0 of the chosen collection supplies the block's sprite; the rest become
		// fragments.
		this.sprites = this.spriteCollections[Random.Range(0, this.spriteCollections.Length)].entities;
		this.iceBlock.sprite.SetSprite(this.sprites[0].sprite.spriteId);
		this.sequences = new Sequence[this.sprites.Length - 1];
		Entity[] array = this.sprites;
		for (int i = 0; i < array.Length; i++)
		{
			array[i].usesOwnShaderData = true;
		}
	}

	public void Setup(Texture2D iceTexture)
	{
		Vector2[] GetUVs(int index)
		{
			// U range of one frame: index 1 of a 256-wide strip with 64-pixel frames covers 0.25
			// to 0.5, with full v.
			float uStart = this.size.x * (float)index / (float)iceTexture.width;
			float uEnd = this.size.x * (float)(index + 1) / (float)iceTexture.width;
			return new Vector2[]
			{
				new Vector2(uStart, 0f),
				new Vector2(uEnd, 0f),
				new Vector2(uStart, 1f),
				new Vector2(uEnd, 1f)
			};
		}
		this.usesCustomSpriteCollection = true;
		// A texture whose width is a whole multiple of its height is treated as a strip of square
		// frames, otherwise as one frame: 256x64 gives 4 frames of 64x64, 200x64 gives 1 frame of
		// 200x64.
		int num = (iceTexture.width % iceTexture.height == 0) ? (iceTexture.width / iceTexture.height) : 1;
		this.size = ((num == 1) ? new Vector2((float)iceTexture.width, (float)iceTexture.height) : (Vector2.one * (float)iceTexture.height));
		this.sprites = new Entity[num];
		this.sprites[0] = this.iceBlock;
		if (num > 1)
		{
			Transform transform = this.CreateFragmentsContainer();
			this.sequences = new Sequence[num - 1];
			for (int i = 1; i < num; i++)
			{
				Entity component = Object.Instantiate<Entity>(this.iceBlock, transform).GetComponent<Entity>();
				component.Setup();
				component.usesOwnShaderData = true;
				component.name = string.Format("Fragment{0}", i);
				this.sprites[i] = component;
			}
		}
		Vector3 other = new Vector3(0.5f, 0.5f, 0f);
		for (int j = 0; j < num; j++)
		{
			Entity entity = this.sprites[j];
			entity.usesOwnShaderData = true;
			entity.visible = false;
			Material material = entity.shaderRenderer.material;
			material.mainTexture = iceTexture;
			material.SetTexture(RDShaderProperties.GlowTexID, Texture2D.blackTexture);
			material.SetTexture(RDShaderProperties.OutlineTexID, Texture2D.blackTexture);
			MeshFilter component2 = entity.GetComponent<MeshFilter>();
			Mesh mesh = component2.mesh;
			entity.sprite.mesh = component2.mesh;
			// Unit quad centred on the origin, scaled up to the frame size below.
			mesh.vertices = new Vector3[]
			{
				new Vector3(0f, 0f, 0f) - other,
				new Vector3(1f, 0f, 0f) - other,
				new Vector3(0f, 1f, 0f) - other,
				new Vector3(1f, 1f, 0f) - other
			};
			mesh.RecalculateBounds();
			int[] triangles = new int[]
			{
				0,
				3,
				1,
				0,
				2,
				3
			};
			mesh.SetIndices(triangles, MeshTopology.Triangles, 0);
			mesh.colors = new Color[]
			{
				Color.white,
				Color.white,
				Color.white,
				Color.white
			};
			Vector2[] UVs = GetUVs(j);
			mesh.SetUVs(0, UVs);
			// Passes the frame's min and max UV corners to the shader.
			material.SetVector(RDShaderProperties.UVBoundsID, new Vector4(UVs[0].x, UVs[0].y, UVs[3].x, UVs[3].y));
			entity.transform.localScale *= this.size;
		}
	}

	private Transform CreateFragmentsContainer()
	{
		GameObject gameObject = new GameObject("FreezeshotIceFragments");
		gameObject.transform.SetParent(base.transform, false);
		return gameObject.transform;
	}

	[Header("References")]
	public Entity iceBlock;

	public FreezeshotIceController.EntityCollection[] spriteCollections;

	[Header("Private")]
	private bool usesCustomSpriteCollection;

	private Vector2 size;

	private Entity[] sprites;

	private Sequence[] sequences;

	[System.Serializable]
	public class EntityCollection
	{
		public Entity[] entities;
	}
}
