using System.Collections;
using System.Linq;
using RDLevelEditor;
using UnityEngine;

namespace RhythmDoctor.Tests;

public class LevelTests : SceneTest
{
	[Fact]
	public void LevelEnumGivesItsScript()
	{
		LevelBase level = LevelBase.InstantiateLevelClass(Level.OrientalTechno);
		Assert.IsType<Level_OrientalTechno>(level);
		Assert.Equal(new[] { "sndOrientalTechno" }, level.songsUsed);
	}

	[Fact]
	public void CurlyBracketsTakeTheLevelsVariables()
	{
		LevelBase level = new CustomLevel(null) { i0 = 3, f1 = 2.5f, b2 = true };
		Assert.Equal("Hits: 4, double: 5, flag: true, both: true", level.EvaluateCurlyBracketsInString("Hits: {i0 + 1}, double: {f1 * 2}, flag: {b2}, both: {i0 > 2 && b2}"));
		Assert.Equal("no brackets", level.EvaluateCurlyBracketsInString("no brackets"));
		Assert.Equal(false, level.EvalStringWithVariables("!b2"));
		Assert.Equal(3, level.GetVariable("i0"));
	}
}
