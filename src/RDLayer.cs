/// <summary>
/// Layer indices used by name. Default 0 and UI 5 are Unity's built-in layers, and the rest fall in
/// the user-defined range from 8 up.
/// </summary>
public class RDLayer
{

    public const int Default = 0;

    public const int UI = 5;

    public const int Background = 9;

    public const int GameHUD = 11;

    public const int Blades = 15;

    public const int PauseMenu = 16;

    public const int HandsOnTop = 18;

    public const int VirtualWindowDance = 19;

}
