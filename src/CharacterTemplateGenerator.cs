/*
 * Builds the files for a character template and writes them into a chosen folder. Generate is the
 * coroutine that runs the process: it fills filesToWrite either with a built-in character's json,
 * textures and Ogg-encoded speech sound, or with a generated numbered checkerboard spritesheet
 * plus a json from a template. It then asks before overwriting files that already exist and writes
 * the rest through SaveToDisk. The shouldSave flag carries the outcome between these steps and is
 * passed to the callback. ValidateValues keeps the name, cell size and frame count usable for the
 * spritesheet math.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RDLevelEditor;
using UnityEngine;
using Object = UnityEngine.Object;

public class CharacterTemplateGenerator
{
	public Character character;

	public string name;

	public string prevName;

	/// <summary>
	/// True from the start of Generate until it finishes.
	/// </summary>
	public bool running;

	public int targetRow = -1;

	/// <summary>
	/// Pixel size of one frame cell in the generated spritesheet.
	/// </summary>
	public Vector2Int resolution = new Vector2Int(40, 40);

	/// <summary>
	/// Number of frame cells; GetDimensions turns it into the grid shape.
	/// </summary>
	public int frameCount = 16;

	/// <summary>
	/// Set once resources have been gathered, and cleared by cancelling the overwrite dialog or by
	/// a failed write; its final value goes to Generate's callback.
	/// </summary>
	private bool shouldSave;

	/// <summary>
	/// Maps an output file name, relative to the destination folder, to the bytes to write; a new
	/// dictionary is created on each Generate.
	/// </summary>
	private Dictionary<string, byte[]> filesToWrite;

	private const string CharactersResourcesFolder = "Characters";

	private const string CharactersSpeechResourcesFolder = "Sfx/SpeechTickers";

	public CharacterTemplateGenerator()
	{
		name = RDString.Get("editor.CharacterTemplateGenerator.defaultName");
		prevName = name;
	}

	public void ValidateValues()
	{
		// An empty name falls back to the last accepted one; resolution and frameCount are clamped
		// to at least 1, which GetDimensions needs in order to find any factor.
		name = (RDUtils.IsNullOrEmpty(name) ? prevName : name);
		resolution = new Vector2Int(Mathf.Max(1, resolution.x), Mathf.Max(1, resolution.y));
		frameCount = Math.Max(1, frameCount);
		prevName = name;
	}

	public IEnumerator Generate(string destinationPath, Action<bool> callback = null)
	{
		running = true;
		filesToWrite = new Dictionary<string, byte[]>();
		if (character != Character.Custom)
		{
			yield return GetInternalCharacterResources();
		}
		else
		{
			yield return MakeSpritesheet();
		}
		List<string> alreadyExistingFiles = new List<string>();
		foreach (KeyValuePair<string, byte[]> keyValuePair in filesToWrite)
		{
			// Collects the names already present in the destination so the user can confirm
			// overwriting them.
			if (File.Exists(Path.Combine(destinationPath, keyValuePair.Key)))
			{
				alreadyExistingFiles.Add(keyValuePair.Key);
			}
		}
		bool showingDialogBox = false;
		if (alreadyExistingFiles.Count > 0)
		{
			showingDialogBox = true;
			// Option 0 means overwrite; any other choice clears shouldSave once the dialog has
			// finished hiding, and that hide callback also ends the wait loop below.
			scnEditor.instance?.dialog.Show(RDString.Get("editor.dialog.overwriteFiles").Replace("[files]", string.Join(", ", alreadyExistingFiles)), new []{RDString.Get("editor.dialog.overwrite"), RDString.Get("editor.dialog.cancel")}, delegate(int option)
			{
				scnEditor.instance.dialog.Hide(delegate
				{
					showingDialogBox = false;
					if (option != 0)
					{
						shouldSave = false;
					}
				});
			});
		}
		// Polls once per frame until the dialog's hide callback runs.
		while (showingDialogBox)
		{
			yield return null;
		}
		if (shouldSave)
		{
			yield return SaveToDisk(destinationPath);
		}
		if (callback != null)
		{
			callback(shouldSave);
		}
		running = false;
		yield break;
	}

	public IEnumerator MakeSpritesheet()
	{
		// With 16 frames and 40x40 cells, the grid is 4x4, which gives a 160x160 sheet.
		var gridSize = GetDimensions(frameCount);
		var totalTextureSize = new Vector2Int(resolution.x * gridSize.x, resolution.y * gridSize.y);

		// A sheet at or above the device's maximum texture size is refused with a dialog; this
		// step then ends without adding files or setting shouldSave.
		if (resolution.x * gridSize.x >= SystemInfo.maxTextureSize || resolution.y * gridSize.y >= SystemInfo.maxTextureSize)
		{
			var sizeString = $"{totalTextureSize.x}x{totalTextureSize.y}";
			var maxSizeString = $"{SystemInfo.maxTextureSize}x{SystemInfo.maxTextureSize}";
			var tooLargeText = RDString.Get("editor.CharacterTemplateGenerator.tooLarge")
				.Replace("[size]", sizeString).Replace("[maxSize]", maxSizeString);
			scnEditor.instance?.dialog.Show(tooLargeText, new[]
			{
				RDString.Get("editor.PublishLevel.dialogOK")
			}, delegate
			{
				scnEditor.instance.dialog.Hide();
			});
			yield break;
		}

		var spritesheet = new Texture2D(totalTextureSize.x, totalTextureSize.y, TextureFormat.RGBA32, false)
		{
			filterMode = FilterMode.Point
		};

		var evenColor = (Color32) RDUtils.RGBAToColor(1034878975);
		var oddColor = (Color32) RDUtils.RGBAToColor(6729727);
		var textColor = (Color32) RDUtils.RGBAToColor(4294967295);
		var digitResolution = new Vector2Int(3, 3);

		var digitData = new Color32[10][];

		// SpritesheetNumbers is read as the digits 0 to 9 placed side by side, each 3x3 pixels, in
		// its top three rows; each digit is copied into its own top-down 3x3 array.
		var numbersTextureReq = Resources.LoadAsync<Texture2D>(Path.Combine(CharactersResourcesFolder, "SpritesheetNumbers"));
		yield return numbersTextureReq;

		var numbersTexture = numbersTextureReq.asset as Texture2D;
		var numbersData = numbersTexture.GetPixels32();
		for (uint d = 0; d < 10; d++)
		{
			var data = new Color32[digitResolution.x * digitResolution.y];
			for (uint x = 0; x < digitResolution.x; x++)
			{
				for (uint y = 0; y < digitResolution.y; y++)
				{
					// Texture rows are stored bottom-up, so row height-1-y is the y-th row from
					// the top.
					data[digitResolution.x * y + x] = numbersData[(int) (numbersTexture.width * (numbersTexture.height - 1 - y) + d * digitResolution.x + x)];
				}
			}
			digitData[d] = data;
		}

		var allColors = new Color32[spritesheet.width * spritesheet.height];
		for (uint x = 0; x < gridSize.x; x++)
		{
			for (uint y = 0; y < gridSize.y; y++)
			{
				for (uint l = 0; l < resolution.x; l++)
				{
					for (uint m = 0; m < resolution.y; m++)
					{

						var finalX = x * resolution.x + l;
						var finalY = y * resolution.y + m;
						var col = (x + y) % 2 == 0 ? evenColor : oddColor;
						// finalY counts from the top, so it is flipped into Unity's bottom-up
						// pixel order; neighbouring cells alternate between the two checker
						// colors.
						allColors[spritesheet.width * (spritesheet.height - 1 - finalY) + finalX] = col;
					}
				}

				// Cells smaller than 5x5 get no frame number.
				if (resolution.x >= 5 && resolution.y >= 5)
				{
					// Frames are numbered row by row from the top-left cell, starting at 0; the
					// digits are reversed so that index 0 is the last digit, which is drawn
					// rightmost.
					var digits = GetDigits((int) (gridSize.x * y + x)).Reverse().ToArray();
					for (var index = 0; index < digits.Length; index++)
					{
						var d = digits[index];
						// With 40-pixel cells, the last digit of cell 0 starts at column 36 and
						// the digit before it at column 32, which leaves a one-pixel right margin
						// and one-pixel gaps between digits; targetY keeps the digits one pixel
						// above the cell's bottom edge.
						var targetX = ((x + 1) * resolution.x) - 1 - index - (index + 1) * digitResolution.x;
						var targetY = ((y + 1) * resolution.y) - 1 - digitResolution.y;
						for (var i2 = 0; i2 < digitResolution.x; i2++)
						{
							for (var j2 = 0; j2 < digitResolution.y; j2++)
							{
								var i = digitResolution.x * j2 + i2;
								var col = digitData[d][i];
								var finalX = targetX + i2;
								var finalY = targetY + j2;

								// Digit pixels that would land at or left of the cell's left edge
								// are dropped, so long numbers in narrow cells are clipped instead
								// of spilling into the neighbouring cell; fully transparent digit
								// pixels leave the checker color unchanged.
								if (finalX > x * resolution.x)
								{
									var posInArray = spritesheet.width * (spritesheet.height - 1 - finalY) + finalX;
									allColors[posInArray] = Color32.Lerp(allColors[posInArray], col, col.a);
								}
							}
						}
					}
				}
			}
		}

		spritesheet.SetPixels32(allColors);

		filesToWrite.Add(name + ".png", spritesheet.EncodeToPNG());

		var jsonReq = Resources.LoadAsync<TextAsset>(Path.Combine(CharactersResourcesFolder, "Template"));
		yield return jsonReq;
		// The template json gets the cell size substituted for its [sizeX] and [sizeY] markers.
		var jsonText = (jsonReq.asset as TextAsset).text.Replace("[sizeX]", resolution.x.ToString()).Replace("[sizeY]", resolution.y.ToString());

		filesToWrite.Add(name + ".json", new TextAsset(jsonText).bytes);

		shouldSave = true;
	}

	public IEnumerator GetInternalCharacterResources()
	{
		// The enum name selects which resources to load; any missing resource is skipped, and
		// every file that is found is renamed to the chosen name plus its suffix.
		var internalCharacter = character.ToString();

		yield return GetJson(CharactersResourcesFolder, internalCharacter, name);
		yield return GetTexture(CharactersResourcesFolder, internalCharacter, name);
		yield return GetTexture(CharactersResourcesFolder, internalCharacter, name, "_glow");
		yield return GetTexture(CharactersResourcesFolder, internalCharacter, name, "_freeze");
		yield return GetTexture(CharactersResourcesFolder, internalCharacter, name, "_outline");
		// The speech sound comes from its own folder and is encoded to Ogg before it is stored.
		yield return GetAudioClip(CharactersSpeechResourcesFolder, $"sndSpeech{internalCharacter}", name);

		shouldSave = true;
	}

	public IEnumerator CreateCustomTexture()
	{
		yield return new NotImplementedException();
	}

	public IEnumerator SaveToDisk(string destinationPath)
	{
		// Files are written one at a time, and each write is awaited by polling once per frame.
		foreach (var keyValuePair in filesToWrite)
		{
			var writeTask = File.WriteAllBytesAsync(Path.Combine(destinationPath, keyValuePair.Key), keyValuePair.Value);
			while (!writeTask.IsCompleted)
			{
				yield return null;
			}
			// A failed write is logged, clears shouldSave and stops the loop; files written before
			// it stay on disk, and filesToWrite keeps its entries.
			if (writeTask.IsFaulted)
			{
				Debug.LogException(writeTask.Exception);
				shouldSave = false;
				yield break;
			}
		}
		filesToWrite.Clear();
	}

	/// <summary>
	/// Picks a near-square grid from the factors of n. For a composite n, the factor nearest
	/// sqrt(n) is the largest one below it, and the next factor is its partner, so the grid holds
	/// exactly n cells: 12 (sqrt about 3.46) gives 3 and then 4, so 4x3, while 16 gives 4x4. A
	/// prime has only two factors and gets ceil by round of sqrt(n), so 7 gives 3x3.
	/// </summary>
	private static Vector2Int GetDimensions(int n)
	{
		var tempSqrt = Mathf.Sqrt(n);
		var dimensionFactors = new List<int>();
		for (int i = 1; i <= n; i++)
		{
			if (n % i == 0)
			{
				dimensionFactors.Add(i);
			}
		}
		var closestRootIndex = dimensionFactors.IndexOf(dimensionFactors.OrderBy(d => Math.Abs(d - tempSqrt)).First());
		
		// Handle prime numbers
		if (dimensionFactors.Count == 2)
		{
			return new Vector2Int(Mathf.CeilToInt(tempSqrt), Mathf.RoundToInt(tempSqrt));
		}
		
		// Handle perfect squares
		if (dimensionFactors[closestRootIndex] * dimensionFactors[closestRootIndex] == n)
		{
			return new Vector2Int(dimensionFactors[closestRootIndex], dimensionFactors[closestRootIndex]);
		}
		
		var secondMostSquare = closestRootIndex + 1;
		return new Vector2Int(dimensionFactors[secondMostSquare], dimensionFactors[closestRootIndex]);
	}

	/// <summary>
	/// Loads path/internalName+suffix from Resources and, if it exists, stores its bytes as
	/// finalName+suffix.json; a missing asset adds nothing, and GetTexture does the same but
	/// re-encodes the texture to PNG.
	/// </summary>
	private IEnumerator GetJson(string path, string internalName, string finalName, string suffix = "")
	{
		var adjustedPath = Path.Combine(path, internalName + suffix);
		var req = Resources.LoadAsync<TextAsset>(adjustedPath);
		yield return req;
		if (req.asset == null)
		{
			yield break;
		}
		filesToWrite.Add(finalName + suffix + ".json", (req.asset as TextAsset).bytes);
	}
	
	private IEnumerator GetTexture(string path, string internalName, string finalName, string suffix = "")
	{
		var adjustedPath = Path.Combine(path, internalName + suffix);
		var req = Resources.LoadAsync<Texture2D>(adjustedPath);
		yield return req;
		if (req.asset == null)
		{
			yield break;
		}
		filesToWrite.Add(finalName + suffix + ".png", (req.asset as Texture2D).EncodeToPNG());
	}
	
	private IEnumerator GetAudioClip(string path, string internalName, string finalName, string suffix = "")
	{
		var adjustedPath = Path.Combine(path, internalName + suffix);
		var adjustedFileName = finalName + suffix + ".ogg";
		var req = Resources.LoadAsync<AudioClip>(adjustedPath);
		yield return req;
		if (req.asset == null)
		{
			yield break;
		}
		var audioClip = req.asset as AudioClip;
		MemoryStream memoryStream = null;
		// The encoder's callback hands over the stream, and its bytes are read only after the
		// encoding coroutine finishes.
		yield return scnEditor.instance.publishPopup.oggEncoder.EncodeToOgg(audioClip, 0, audioClip.length, null, delegate(float percentage, MemoryStream newMemoryStream)
		{
			memoryStream = newMemoryStream;
		});
		filesToWrite.Add(adjustedFileName, memoryStream.ToArray());
	}

	/// <summary>
	/// Yields the decimal digits of a non-negative number, most significant first: 12 gives 1 then
	/// 2, and 0 gives a single 0. tennerFactor starts one power of ten above the number's digit
	/// count, so the first subtraction removes nothing.
	/// </summary>
	public static IEnumerable<int> GetDigits(int source)
	{
		int individualFactor;
		int tennerFactor = Convert.ToInt32(Math.Pow(10, source.ToString().Length));
		do
		{
			source -= tennerFactor * (individualFactor = source / tennerFactor);
			tennerFactor /= 10;
			individualFactor = source / tennerFactor;
			yield return individualFactor;
		}
		while (tennerFactor > 1);
	}
}
