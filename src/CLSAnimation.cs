/// <summary>
/// Declares Play and Stop, which SpriteAnimation overrides to start and end playback.
/// </summary>
public abstract class CLSAnimation : RDBase
{
	public abstract void Play();

	public abstract void Stop();
}
