// LevelEventControl_Action names BackgroundType _BackgroundType.
global using _BackgroundType = BackgroundType;
using RDLevelEditor;
using UnityEngine;

// The level editor's enums and constant tables (used only by the editor's files).
public enum RoomsUsage { NotUsed, OneRoom, OneRoomOrOnTop, ManyRooms, ManyRoomsAndOnTop, NoRooms = NotUsed, Many = ManyRooms }
/// <summary>
/// EditorTabs looks up Song and Sounds for the Song tab and Gameplay through Utility for the
/// Actions tab. None and All are not looked up there, and a new category reaches no tab until
/// EditorTabs names it.
/// </summary>
public enum EventCategory { None, All, Song, Gameplay, Sounds, RowFX, CamFX, VisualFX, Environment, Text, Utility }
public enum OneshotPhraseToSay
{
	/// <summary>
	/// Members are numbered in the order listed across these three lines. SayReaDyGetSetGoNew is 0
	/// and Count1 is 15, so CountN is N + 14, up to Count10 at 24. Where such a value is read from
	/// a file by number, inserting a member before the end shifts every member after it.
	/// </summary>
	SayReaDyGetSetGoNew, SayGetSetGo, SayReaDyGetSetOne, SayGetSetOne, JustSayAnd, JustSayStop, JustSayAndStop, JustSayRea, JustSayDy,
	JustSayGet, JustSaySet, JustSayGo, SaySwitch, SayWatch, SayListen, Count1, Count2, Count3, Count4, Count5, Count6, Count7, Count8,
	Count9, Count10, SayReadyGetSetGo, JustSayReady, SayTwoThreeFourGetSetGo, SayTwoThreeFourNOW
}
/// <summary>
/// NoneBottom and NoneTop are 7 and 8. When EnumPropertyInfo reads a name that matches no member,
/// it gives Nurse, the member at 0.
/// </summary>
public enum GameVoiceSource { Nurse, NurseTired, NurseSwing, NurseSwingCalm, IanExcited, IanCalm, IanSlow, NoneBottom, NoneTop }
public enum FreezeBurnMode { None, Freezeshot, Burnshot }
/// <summary>
/// NoBorder holds the same value as None (0), so a file naming either one decodes to the same
/// value.
/// </summary>
public enum BorderType { None, Outline, Glow, NoBorder = None }
public enum SpinningRowsAction { Connect, Disconnect, Rotate, ConstantRotation, WavyRotation, Merge, Split }
public enum CustomSoundType { CueSound, MusicSound, BeatSound, HitSound, OtherSound }
public enum SpecialArtistType { None, AuthorIsArtist, PublicLicense }
public enum TagAction { Run, RunAll, RunRandom, Enable, Disable, EnableAll, DisableAll }
public enum ConditionalType { LastHit, Custom, TimesExecuted, Language, PlayerMode, Accessibility, Narration, Composite }
public enum EditorShakeType { Normal, Smooth, Rotate, BassDrop }
public enum TransitionType { Smooth, Instant, Full }
public enum PulseAction { Increment, Decrement, Custom, Remove }
public enum StrengthLevel { Low, Medium, High }
/// <summary>
/// OneOrTwoPlayers is 0, so it is both the value of an unset field of this type and what an unknown
/// name decodes to.
/// </summary>
public enum PlayerMode { OneOrTwoPlayers, OnePlayer, TwoPlayers }
public enum VerticalDirection { Up, Down }
public enum ConditionalEffectType { Flashy, Narration }
public enum MaskType { None, Room, Image, Color }
public enum OverrideExpression { Neutral, Happy, Barely, Missed, Prehit, Beep }
public enum WindowNameAction { Reset, Overwrite, Append }
public enum WindowContentMode { Room, OnTop }
public enum HoldCueType { Auto, Early, Late }
/// <summary>
/// Off, FourBeat and SixBeat are 0, 1 and 2. A property marked [EnumInfo(true)] saves these
/// numbers; one without it saves the names.
/// </summary>
public enum SetXs { Off, FourBeat, SixBeat }
public enum SimpleDuration { Short, Medium, Long }
public enum ContentMode { ScaleToFill, AspectFit, AspectFill, Center, Tiled, Real }
public enum StutterAction { Add, Cancel }
public enum SpriteBlendType { None, Additive, Multiply, Invert }
public enum NarrateSkipBeats { On, Custom, Off }
public enum PivotMode { Default, AnchorEdge }
public enum RoomSelectType { Room1, Room2, Room3, Room4, OnTop }
public enum ZoomMode { None, Max }
/// <summary>
/// Pixelated is another name for Point. Both are 0, so either name parses to the same value.
/// </summary>
public enum TextureFilter { Point, Smooth, Pixelated = Point }
public enum BackgroundType { Color, Image }
public enum CharacterReorderType { None, CutToMoveBack }
public enum FloatingTextMode { FadeOut, HideAbruptly }
public enum AlphaMode { Regular, Inverted }
public enum PositionType { No, New }
public enum TextFont { Default, ArialBold, Chinese }
public enum FirstBeatBehavior { RunNormally, RunEventsOnPrebar }
public enum HandExtent { Full, Short }
public enum TextExplosionDirection { Left, Right }
public enum TextExplosionMode { OneColor, Random }
public enum EditorType { Normal }
/// <summary>
/// Enabled is 0, so any event whose LevelEventInfoAttribute never sets defaultEnableState holds
/// Enabled.
/// </summary>
public enum LevelEventDefaultEnableState { Enabled, EnabledOnRareEditors, Disabled }
public enum MeasuredOperation { SaveLevelEditorState }

public static class LevelEventCategory { public const string R = "R", Room = "Room"; }
/// <summary>
/// Resources is not a new value but RDAudioLoadType.SuccessInternalClipLoaded under another name,
/// so it compares equal to any load result with that value.
/// </summary>
public static class ClipLoadMethod { public const RDAudioLoadType Resources = RDAudioLoadType.SuccessInternalClipLoaded; }
public static class Filetype { public enum MusicTrackType { PlayerOneClapClassic, PlayerOneClapOneshot, PlayerTwoClapClassic, PlayerTwoClapOneshot } }
// scnEditor.changingState is an int; these name its "no change" value where callers compare with it.
public static class SaveStateReason { public const int NoChange = 0; }
/// <summary>
/// Both are the int 0, the same as SaveStateReason.NoChange, so all three compare equal to one
/// another.
/// </summary>
public static class ChangingStates { public const int None = 0; }
public static class EditorChange { public const int None = 0; }

// The game's InputField: Unity's control plus the editor's extra input types.
public class InputField : UnityEngine.UI.InputField
{
	/// <summary>
	/// This new enum hides Unity's InputField.InputType inside this class. Standard, AutoCorrect
	/// and Password keep the numbers 0 to 2, RPInt is added as 3, and values pass between the two
	/// enums only by a cast.
	/// </summary>
	public new enum InputType { Standard, AutoCorrect, Password, RPInt }
}

namespace RDLevelEditor
{
	/// <summary>
	/// None is 0, the value an unset LevelEventType holds. The members are numbered in the order
	/// listed, so DesktopColor has the highest number.
	/// </summary>
	public enum LevelEventType
	{
		None, PlaySong, SetCrotchetsPerBar, PlaySound, SetClapSounds, SetHeartExplodeVolume, SetHeartExplodeInterval, SayReadyGetSetGo,
		SetGameSound, SetBeatSound, SetCountingSound, ReadNarration, NarrateRowInfo, SetBeatsPerMinute, SetSpeed, FinishLevel,
		AddClassicBeat, AddFreeTimeBeat, AddOneshotBeat, PulseFreeTimeBeat, SetRowXs, SetOneshotWave, MakeRow, ChangeCharacter,
		ChangePlayersRows, HideRow, MoveRow, ReorderRow, PlayExpression, PaintHands, SetHandOwner, ShowHands, TintRows, SpinningRows,
		MoveTrack, SetPlayStyle, SetTheme, SetVFXPreset, SetBackgroundColor, SetForeground, Flash, CustomFlash, MoveCamera, PulseCamera,
		ShakeScreen, ShakeScreenCustom, FlipScreen, InvertColors, BassDrop, Stutter, TextExplosion, ShowDialogue, ShowStatusSign,
		FloatingText, AdvanceText, Comment, CallCustomMethod, TagAction, FadeRoom, ShowRooms, MoveRoom, ReorderRooms, SetRoomContentMode,
		MaskRoom, SetRoomPerspective, MakeSprite, Move, Tint, Tile, Blend, PlayAnimation, SetVisible, ReorderSprite, NewWindowDance,
		WindowResize, SetWindowContent, RenameWindow, HideWindow, ReorderWindows, SetMainWindow, DesktopColor
	}

	// The editor's tabs, in the order of scnEditor.tabSections.
	public enum Tab { Song, Rows, Actions, Rooms, Sprites, Windows, None, Sounds }

	/// <summary>
	/// Members are numbered in order, eight to a line: JyiCount is 0, IanCount is 8, WhistleCount
	/// is 16 and Ian is 24, with Custom last at 32.
	/// </summary>
	public enum CountingVoiceSource
	{
		JyiCount, JyiCountFast, JyiCountCalm, JyiCountTired, JyiCountVeryTired, JyiCountEnglish, JyiCountJapanese, JyiCountLegacy,
		IanCount, IanCountFast, IanCountCalm, IanCountSlow, IanCountSlower, IanCountEnglish, IanCountEnglishCalm, IanCountEnglishSlow,
		WhistleCount, BirdCount, ParrotCount, OwlCount, OrioleCount, WrenCount, CanaryCount, SpearCount,
		Ian, CountIanExcited, IanCalm, CountIanCalm, IanSlow, CountIanSlow, Nurse, CountNurse, Custom
	}

	public enum Direction { }
	public enum MaintainMode { }

	/// <summary>
	/// AllRooms is RoomsUsage's last member, ManyRoomsAndOnTop (4). In RoomsUsage, NoRooms and Many
	/// are aliases sharing the values of NotUsed (0) and ManyRooms (3).
	/// </summary>
	public static class LevelEvent_BaseRoomsUsage { public const RoomsUsage AllRooms = RoomsUsage.ManyRoomsAndOnTop; }
}
