/*
 * Chooses one of four expression names from a level's state and rank. A perfect rank wins first,
 * then passed, then not passed, and every other state uses the locked expression.
 */
using System;

[Serializable]
public class CharacterExpressionGroup
{
	public CharacterExpressionGroup()
	{
	}

	public CharacterExpressionGroup(string expressionLocked, string expressionNotPassed, string expressionPassed, string expressionPerfect)
	{
		this.expressionLocked = expressionLocked;
		this.expressionNotPassed = expressionNotPassed;
		this.expressionPassed = expressionPassed;
		this.expressionPerfect = expressionPerfect;
	}

	public string GetExpression(LevelState levelState, Rank rank)
	{
		// Perfected wins over every level state, even locked.
		if (rank.perfected)
		{
			return this.expressionPerfect;
		}
		if (levelState != LevelState.Passed)
		{
			if (levelState == LevelState.NotPassed)
			{
				return this.expressionNotPassed;
			}
			// Any state other than Passed or NotPassed ends here.
			return this.expressionLocked;
		}
		else
		{
			return this.expressionPassed;
		}
	}

	/// <summary>
	/// The parameterless constructor keeps these defaults, in which the locked and not-passed
	/// expressions are the same.
	/// </summary>
	public string expressionLocked = "barely";

	public string expressionNotPassed = "barely";

	public string expressionPassed = "neutral";

	public string expressionPerfect = "happy";
}
