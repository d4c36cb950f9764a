using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SA.GoogleDoc;
using UnityEngine;

// The game's text: one table per language shipped as Resources/Localization/<Language>.txt, one "key<TAB>text" per line
// ("\n" in a text is a line break, lines starting with # are comments). A key missing from the current language's table
// reads from the English table, and a key no table holds reads as itself.
public static class RDString
{
	public enum LocalizationSheet { Strings, Dialogues }

	const string LanguagePref = "language", VoiceLanguagePref = "voiceLanguage";

	static readonly Dictionary<SystemLanguage, Dictionary<string, string>> tables = new Dictionary<SystemLanguage, Dictionary<string, string>>();
	static List<SystemLanguage> availableLanguages;
	static SystemLanguage? currentLanguage, currentVoiceLanguage;
	static FontPack? fontPack;

	public static bool samuraiMode;

	public static SystemLanguage language => currentLanguage ??= StartLanguage();

	public static SystemLanguage voiceLanguage => currentVoiceLanguage ??= StartVoiceLanguage();

	// Languages that have a table, English first.
	public static List<SystemLanguage> AvailableLanguages => availableLanguages ??=
		((SystemLanguage[])Enum.GetValues(typeof(SystemLanguage))).Distinct()
		.Where(l => l != SystemLanguage.Unknown && (l == SystemLanguage.English || Table(l).Count > 0))
		.OrderBy(l => l == SystemLanguage.English ? 0 : 1).ToList();

	// Spoken dialogue is recorded in English and Chinese.
	public static List<SystemLanguage> AvailableVoiceLanguages { get; } = new List<SystemLanguage> { SystemLanguage.English, SystemLanguage.Chinese };

	public static bool isChinese => IsChinese(language);

	public static bool isCJK => IsCJK(language);

	public static string colon => isChinese || language == SystemLanguage.Japanese ? "：" : ": ";

	public static string Get(string key, params object[] args) => GetWithCheck(key, out _, args);

	public static string GetWithCheck(string key, out bool exists, params object[] args)
	{
		exists = false;
		if (key == null) return null;
		string text;
		if (Table(language).TryGetValue(key, out text) || Table(SystemLanguage.English).TryGetValue(key, out text)) exists = true;
		else text = key;
		return args.Length > 0 ? string.Format(text, args) : text;
	}

	// The text for an enum value, from the key "enum.<Type>.<value>".
	public static string GetEnumValue<T>(T value) => Get($"enum.{typeof(T).Name}.{value}");

	public static string GetEnumValue(this Enum value) => Get($"enum.{value.GetType().Name}.{value}");

	// Callers then reload the scene (restartMenu) or localize the one running; either way the text is read anew.
	public static void ChangeLanguage(SystemLanguage newLanguage, bool restartMenu = false)
	{
		currentLanguage = AvailableLanguages.Contains(newLanguage) ? newLanguage : SystemLanguage.English;
		PlayerPrefs.SetString(LanguagePref, currentLanguage.ToString());
		PlayerPrefs.Save();
		fontPack = null;
	}

	public static void ChangeVoiceLanguage(SystemLanguage newLanguage)
	{
		currentVoiceLanguage = AvailableVoiceLanguages.Contains(newLanguage) ? newLanguage : SystemLanguage.English;
		PlayerPrefs.SetString(VoiceLanguagePref, currentVoiceLanguage.ToString());
		PlayerPrefs.Save();
	}

	// The sheets live online for the game's makers; without a network the shipped tables are read again instead.
	public static void FetchLocalization(LocalizationSheet sheet, int worksheet = -1)
	{
		Debug.Log($"RDString: fetching the {sheet} sheet online is not available; using the shipped tables.");
		if (sheet != LocalizationSheet.Strings) return;
		tables.Clear();
		availableLanguages = null;
	}

	public static string GetNativeLanguageName(SystemLanguage lang)
	{
		try
		{
			string name = CultureInfo.GetCultureInfo(CultureName(lang)).NativeName;
			return char.ToUpper(name[0], CultureInfo.InvariantCulture) + name.Substring(1);
		}
		catch (Exception)
		{
			return lang.ToString();
		}
	}

	// Han, kana, Hangul, CJK punctuation and full-width forms.
	public static bool StringHasCJKCharacters(string s) => s != null && s.Any(IsCJKChar);

	static bool IsCJKChar(char c)
		=> (c >= '\u3000' && c <= '\u9FFF') || (c >= '\uAC00' && c <= '\uD7AF') || (c >= '\uF900' && c <= '\uFAFF') || (c >= '\uFF00' && c <= '\uFFEF')
		|| (c >= '\u1100' && c <= '\u11FF');

	public static FontPack currentFontPack => fontPack ??= WithFontSettings(FontPackFor(language));

	public static Font currentLanguageFont => currentFontPack.font;

	public static void UpdateFontPack() => fontPack = WithFontSettings(FontPackFor(language));

	public static Font GetAppropiateFontForString(string s) => GetAppropiateFontPackForString(s).font;

	// The font pack whose script the text is written in (the current language decides for Han characters).
	public static FontPack GetAppropiateFontPackForString(string s)
	{
		s = s ?? "";
		RDConstants data = RDConstants.data;
		FontPack pack;
		if (s.Any(c => (c >= '\uAC00' && c <= '\uD7AF') || (c >= '\u1100' && c <= '\u11FF') || (c >= '\u3130' && c <= '\u318F'))) pack = data.koreanFontPack;
		else if (s.Any(c => c >= '\u3040' && c <= '\u30FF')) pack = data.japaneseFontPack;
		else if (StringHasCJKCharacters(s)) pack = isCJK ? FontPackFor(language) : data.chineseSimpFontPack;
		else if (s.Any(c => c >= '\u0600' && c <= '\u06FF')) pack = data.arabicFontPack;
		else pack = data.latinFontPack;
		return WithFontSettings(pack);
	}

	static FontPack FontPackFor(SystemLanguage lang)
	{
		RDConstants data = RDConstants.data;
		switch (lang)
		{
			case SystemLanguage.Chinese:
			case SystemLanguage.ChineseSimplified: return data.chineseSimpFontPack;
			case SystemLanguage.ChineseTraditional: return data.chineseTradFontPack;
			case SystemLanguage.Japanese: return data.japaneseFontPack;
			case SystemLanguage.Korean: return data.koreanFontPack;
			case SystemLanguage.Arabic: return data.arabicFontPack;
			default: return data.latinFontPack;
		}
	}

	// The setting to reduce pixel fonts swaps them for the vector ones.
	static FontPack WithFontSettings(FontPack pack)
	{
		if (Persistence.GetReducePixelFontUsage()) pack.usePixelFont = false;
		return pack;
	}

	static bool IsChinese(SystemLanguage l) => l == SystemLanguage.Chinese || l == SystemLanguage.ChineseSimplified || l == SystemLanguage.ChineseTraditional;

	static bool IsCJK(SystemLanguage l) => IsChinese(l) || l == SystemLanguage.Japanese || l == SystemLanguage.Korean;

	static SystemLanguage StartLanguage()
	{
		if (Enum.TryParse(PlayerPrefs.GetString(LanguagePref, ""), out SystemLanguage saved) && AvailableLanguages.Contains(saved)) return saved;
		return SystemLanguage.English;
	}

	static SystemLanguage StartVoiceLanguage()
	{
		if (Enum.TryParse(PlayerPrefs.GetString(VoiceLanguagePref, ""), out SystemLanguage saved) && AvailableVoiceLanguages.Contains(saved)) return saved;
		return isChinese ? SystemLanguage.Chinese : SystemLanguage.English;
	}

	internal static Dictionary<string, string> Table(SystemLanguage lang)
	{
		if (lang == SystemLanguage.Chinese) lang = SystemLanguage.ChineseSimplified;
		if (tables.TryGetValue(lang, out var table)) return table;
		table = new Dictionary<string, string>();
		TextAsset asset = Resources.Load<TextAsset>("Localization/" + lang);
		if (asset != null)
		{
			foreach (string line in asset.text.Split('\n'))
			{
				string entry = line.TrimEnd('\r');
				int tab = entry.IndexOf('\t');
				if (tab <= 0 || entry.StartsWith("#")) continue;
				table[entry.Substring(0, tab)] = entry.Substring(tab + 1).Replace("\\n", "\n");
			}
		}
		tables[lang] = table;
		return table;
	}

	static string CultureName(SystemLanguage lang)
	{
		switch (lang)
		{
			case SystemLanguage.Chinese:
			case SystemLanguage.ChineseSimplified: return "zh-Hans";
			case SystemLanguage.ChineseTraditional: return "zh-Hant";
			case SystemLanguage.SerboCroatian: return "sr-Latn";
			case SystemLanguage.Unknown: return "";
		}
		// English names of the other SystemLanguage values match the .NET neutral cultures.
		return CultureInfo.GetCultures(CultureTypes.NeutralCultures).First(c => c.EnglishName == lang.ToString()).Name;
	}
}

// The raw tables by language code, as the dialogue system asks for them; a key a language lacks reads as "".
public static class Localization
{
	// One table per language holds every section.
	public static LangSection DefaultSection => LangSection.Other;

	public static string GetLocalizedString(string key, LangSection section = LangSection.Other, LangCode lang = LangCode.English)
		=> Enum.TryParse(lang.ToString(), out SystemLanguage language) && RDString.Table(language).TryGetValue(key, out string text) ? text : "";
}
