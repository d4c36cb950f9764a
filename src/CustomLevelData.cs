/*
 * Holds one custom level's metadata, loaded from disk or from Steam, with a lazily built Hash that
 * serves as the key for stored ranks. Both constructors start with an empty tag list and default
 * settings; only the second sets isFromSteam.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Steamworks;

[Serializable]
public class CustomLevelData
{
	public const float DefaultBpm = 100f;

	public const string WorkshopItemURLPrefix = "http://steamcommunity.com/sharedfiles/filedetails/?id=";

	[NonSerialized]
	public PublishedFileId_t publishedId;

	public string name;

	public RDLevelEditor.RDLevelSettings settings;

	public UnityEngine.Texture syringeIcon;

	public string path;

	public string mainRDLevelFilePath;

	public bool isFromSteam;

	public bool isLegacyLevel;

	public List<string> tags;

	private string _hash;
		
	/// <summary>
	/// Computed once and cached: legacy levels hash their folder name, others hash author, artist
	/// and song, so later edits to settings don't change it.
	/// </summary>
	public string Hash
	{
		get
		{
			if (string.IsNullOrEmpty(this._hash))
			{
				if (this.isLegacyLevel)
				{
					string[] byteStrings = new string[]
					{
						new DirectoryInfo(this.path).Name
					};
					this._hash = RDUtils.GetHash(byteStrings);
				}
				else
				{
					string[] byteStrings2 = new string[]
					{
						this.settings.author,
						this.settings.artist,
						this.settings.song
					};
					this._hash = RDUtils.GetHash(byteStrings2);
				}
			}
			return this._hash;
		}
	}

	public CustomLevelData()
	{
		this.tags = new List<string>();
		this.settings = default(RDLevelEditor.RDLevelSettings);
	}

	public CustomLevelData(bool isFromSteam)
	{
		this.isFromSteam = isFromSteam;
		this.settings = default(RDLevelEditor.RDLevelSettings);
		this.tags = new List<string>();
	}
}
