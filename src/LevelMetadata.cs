/// <summary>
/// Plain level data: an id, a type that defaults to Regular, a bpm that defaults to 100, two
/// Character arrays and four guest slots.
/// </summary>
public class LevelMetadata
{
    public string id;

    public LevelType type = LevelType.Regular;

    public float bpm = 100f;

    public Character[] portraits;

    public Character[] characters;

    public GuestData guest1;

    public GuestData guest2;

    public GuestData guest3;

    public GuestData guest4;
}
