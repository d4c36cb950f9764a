/// <summary>
/// Sorting order constants, where a higher value draws on top: Background -100 is lowest and
/// PauseOverlay 2000 is highest.
/// </summary>
public class RDSortingOrder
{
    public const int Background = -100;

    public const int BackgroundOverlay = 50;

    public const int Sprite = 0;

    public const int HitStrip = 500;

    public const int Foreground = 1;

    public const int PauseOverlay = 2000;
}
