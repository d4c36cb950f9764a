// The language condition: its text is read from the shipped Localization table (Resources/, beside the test
// program), a key missing from it reads as the key.
using RDLevelEditor;
using UnityEngine;

namespace RhythmDoctor.Tests;

public class RDToolsGameCodeTests
{
	[Fact]
	public void ConditionTextReadsTheTableAndFallsBackToTheKey()
	{
		// The condition's text and check go by the current language, so it is set first;
		// English.txt also supplies the language name.
		RDString.ChangeLanguage(SystemLanguage.English);
		var condition = new Conditional_Language(1) { languageName = SystemLanguage.English };
		// "editor.language" is in no shipped table, so it reads as its key; the language name comes from English.txt.
		Assert.Equal("editor.language English", condition.ToString());
		Assert.True(condition.Check(null, false));
		Assert.False(condition.Check(null, true));
	}
}
