/*
 * Level event that places a sprite in a room at the prebar stage, showing either a built-in
 * character's animations or a custom character loaded from an image or a json description.
 * UpdateCustomCharacter loads custom data into either the level's or the editor's character table
 * and is called from Decode, Prepare and the inspector. Prepare then creates the sprite object,
 * registers it in level.sprites under spriteId and plays "neutral"; Run later finds it by that id
 * to set the texture filter. failedLoadingCustomCharacter is set while loading and read by Run and
 * the inspector.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
	[LevelEventInfo(name = "Make Sprite", keywords = new string[] {"image","pic","illustration"},
		category = LevelEventCategory.R
		, section = "MiscVfx"
		, executionTime = LevelEventExecutionTime.OnPrebar,order = -10, resizable = false, usesOffbeats = false)]
	public class LevelEvent_MakeSprite : LevelEvent_Base
	{
		// Set to true when a custom image or character cannot be loaded; Run then skips the filter
		// step, and the inspector shows an error line.
		public bool failedLoadingCustomCharacter;
		// Assigned by CreateSprite, so PlayExpression must run after it.
		private CustomAnimation customAnimation;
		// Resources name of the json animation description used for plain image files.
		public const string defaultSpritePath = "DefaultSprite";

		[JsonProperty("", "")]
		public bool visible { get; set; } = true;
		
		[JsonProperty("", "")]
		public bool preview { get; set; } = true;
		
		// EnableFilenameIf is the exact negation of EnableCharacterIf, so only one of filename and
		// character is editable at a time.
		[JsonProperty("", "",
			enableIf = "EnableFilenameIf")]
		public string filename { get; set; } = "";
		
		[JsonProperty("", "",
			enableIf = "EnableCharacterIf")]
		public Character character { get; set; } = Character.Beans;
		
		[JsonProperty("", "",
			enableIf = "EnableFilterIf")]
		public TextureFilter filter { get; set; }
		
		// CreateSprite uses -depth as the sorting order, so depth 1 gives -1 and a larger depth
		// draws further back.
		[JsonProperty("", "")]
		public int depth { get; set; } = 1;

		// Serialized as "id" and used as the key in level.sprites.
		[JsonProperty("id", "")]
		public string spriteId { get; set; }


		public bool EnableCharacterIf()
		{
			return RDUtils.IsNullOrEmpty(filename) && character != Character.Custom;
		}
		
		public bool EnableFilenameIf()
		{
			return !EnableCharacterIf();
		}
		
		// The filter is editable only for a custom filename, the only case Run applies it to.
		public bool EnableFilterIf()
		{
			return !RDUtils.IsNullOrEmpty(filename);
		}
		
		public override void Init()
		{
			base.Init();
			
			filename = string.Empty;
			character = Character.Beans;
			// Each new event gets a fresh seven-character id.
			spriteId = RandomString(7);
			usesY = false;
		}

		public static string RandomString(int length)
		{
			// Each character is drawn on its own from the 36 lowercase letters and digits, using
			// the shared static random.
			return new string(Enumerable.Repeat("abcdefghijklmnopqrstuvwxyz0123456789", length).Select(s => s[random.Next(s.Length)]).ToArray());
		}

		public override IEnumerator Prepare()
		{
			// Loads into the level's data first, then into the editor's data in editor mode; both
			// run before CreateSprite, which looks up level.customCharacterData.
			UpdateCustomCharacter(false, false);
			UpdateCustomCharacter(false, true);
			prepared = true;
			CreateSprite();
			PlayExpression("neutral");
			yield break;
		}

		private void CreateSprite()
		{
			Transform spriteContainer = game.rooms[room].spriteContainer;

			GameObject spriteObject = UnityEngine.Object.Instantiate(gc.customSprite, spriteContainer);
			
			CustomAnimation animComponent = spriteObject.GetComponent<CustomAnimation>(); 
			// Custom with an entry under filename uses that data; Custom without one falls back to
			// Beans' base animations; other characters use their own base animations.
			animComponent.data = character == Character.Custom && level.customCharacterData.TryGetValue(filename, out CustomAnimationData customData) ? customData : scrChar.baseCharacterAnimations[character == Character.Custom ? Character.Beans : character];
			animComponent.onAnimationCompleted = OnCustomAnimEnd;
			animComponent.enabled = true;

			customAnimation = animComponent;

			CustomSprite customSprite = spriteObject.GetComponent<CustomSprite>();
			level.sprites.Add(spriteId,customSprite);

			// Places the sprite at the centre of the room, half the width and half the height.
			RDUtils.LocalMoveXY(spriteObject.transform,RDClass.Vfx.RDWidth/2f,vfx.RDHeight/2f);
			// A hidden sprite is still created and registered, just left inactive.
			customSprite.gameObject.SetActive(visible);
			customSprite.renderer.sortingOrder = -depth;
		}

		public void OnCustomAnimEnd(CustomAnimation animation, CustomAnimationClip clip)
		{
			
		}
		
		// Names with no matching clip are ignored.
		private void PlayExpression(string expression, float speedMultiplier = 1f)
		{
			Dictionary<string, CustomAnimationClip> clips = customAnimation.data.clips;

			if (clips.ContainsKey(expression))
			{
				CustomAnimationClip clip = clips[expression];
				customAnimation.PlayFromClip(clip, speedMultiplier);
			}
		}

		public override string Encode()
		{
			// Returns null while RDLevelData.encodingLevelEvents is set, so this event writes no
			// text in that pass.
			if (RDLevelData.encodingLevelEvents)
			{
				return null;
			}
			
			RDEditorUtils.IndentationLevel = 0;
			return base.Encode();
		}
		
		public override void Decode(Dictionary<string, object> dict)
		{
			base.Decode(dict);
			
			// Any non-empty filename forces Custom, whatever character was saved.
			if (!RDUtils.IsNullOrEmpty(filename))
			{
				character = Character.Custom;
			}
			
			// In the editor the first call only collects json errors; the second loads into the
			// editor's character table.
			if (editorMode)
			{
				UpdateCustomCharacter(true);
				UpdateCustomCharacter(false, true);
			}
		}

		// An empty filename does nothing; an image filename loads a texture from the level source,
		// and any other name goes to LevelEvent_MakeRow.UpdateCustomCharacter without its
		// extension.
		public void UpdateCustomCharacter(bool justReturnErrors, bool editorRowHeader = false)
		{
			void LoadCustomCharacterWithTexture(Texture2D texture, string name)
			{
				// Image files have no json of their own, so the bundled default description
				// supplies the animation layout.
				string json = Resources.Load<TextAsset>(defaultSpritePath).text;

				if (texture == null || string.IsNullOrEmpty(json))
				{
					Debug.LogError("Couldn't load default sprite data? :(");
					return;
				}
				
				// Pixelated uses point filtering and any other value bilinear; clamping stops the
				// edges from wrapping.
				FilterMode filterMode = (filter == TextureFilter.Pixelated) ? FilterMode.Point : FilterMode.Bilinear;
				texture.filterMode = filterMode;
				texture.wrapMode = TextureWrapMode.Clamp;

				List<CustomAnimationData.JsonError> customCharErrors = new List<CustomAnimationData.JsonError>();

				if (justReturnErrors)
				{
					CustomAnimationData animData = new CustomAnimationData();

					animData.LoadFromJson(json);
					customCharErrors = animData.jsonErrors;
				}
				else
				{
					// editorRowHeader selects the editor's table instead of the level's.
					var charData = editorRowHeader ? editor.customCharacterData : level.customCharacterData;
					customCharErrors = LevelBase.LoadCustomCharacter(charData, name, json, texture);

					if (customCharErrors.Count == 0)
					{
						CustomAnimationData customAnimData = charData[name];

						//just in case it wasnt set in the json file
						customAnimData.spriteSize = new Vector2Int(texture.width, texture.height);
					}
				}

				if (customCharErrors.Count > 0)
				{
					Debug.LogError("Failed loading image? :(");
				}
			}
			
			// Outside editor mode an editorRowHeader call returns at once, so Prepare's second
			// call changes nothing during play.
			if (editorRowHeader && !editorMode)
			{
				return;
			}
			
			if (!RDUtils.IsNullOrEmpty(filename))
			{
				if (RDUtils.HasImageFileExtension(filename))
				{
					Texture2D chosenTexture = RDEditorUtils.LoadLevelTexture(scnGame.levelToLoadSource, filename);

					// A missing texture marks failure and returns before the flag is cleared.
					if (chosenTexture == null)
					{
						failedLoadingCustomCharacter = true;
						return;
					}

					failedLoadingCustomCharacter = false;
					LoadCustomCharacterWithTexture(chosenTexture, filename);
				}
				else
				{
					if (!LevelEvent_MakeRow.UpdateCustomCharacter(Path.GetFileNameWithoutExtension(filename), justReturnErrors, editorRowHeader))
					{
						failedLoadingCustomCharacter = true;
						return;
					}
				}
			}
		}
		
		public override void Run()
		{
			// Runs only for a custom filename that loaded without error.
			if (!RDUtils.IsNullOrEmpty(filename) && !failedLoadingCustomCharacter)
			{


				FilterMode filterMode = (filter == TextureFilter.Pixelated) ? FilterMode.Point : FilterMode.Bilinear;
				
				if (level.sprites.TryGetValue(spriteId, out CustomSprite sprite))
				{
					// The null-conditional chain skips sprites that have no renderer, material or
					// texture.
					if (sprite.renderer?.material?.mainTexture != null)
					{
						sprite.renderer.material.mainTexture.filterMode = filterMode;
					}
				}
			}
		}
		
		// One Random shared by all instances.
		private static System.Random random = new System.Random();
	}
}
