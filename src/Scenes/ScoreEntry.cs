// A line of the Rhythm Weightlifter high-score table. A struct: the ending fills a default one for the player.
public struct ScoreEntry
{
	public Character character;
	public string initialsKey;
	public int score;
}
