// Stand-in for SA.GoogleDoc (localization sheets fetched from Google Docs): no network here; no document is known, so every document has no worksheets.
using System;
using UnityEngine;

namespace SA.GoogleDoc
{
	public enum LangCode { English, Spanish, Japanese, Korean, ChineseSimplified, ChineseTraditional }

	public class Settings
	{
		public static Settings Instance { get; } = new Settings();

		public Doc GetDocByName(string name)
		{
			Debug.Log($"SA.GoogleDoc: {name} is not available (no network).");
			return new Doc();
		}
	}

	public class Doc
	{
		public string[] GetWorksheetNames() => Array.Empty<string>();
	}
}
