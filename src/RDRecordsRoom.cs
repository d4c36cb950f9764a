/// <summary>
/// An RDEnvironment subclass holding a background and a foreground sprite.
/// </summary>
public class RDRecordsRoom : RDEnvironment
{
	public tk2dSprite background;

	public tk2dSprite foreground;
}
