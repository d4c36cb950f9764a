/*
 * Attributes placed on event fields and properties to choose an inspector control and its options.
 * Every one derives from ControlAttribute, which carries two layout values, multiline and
 * labelHeight. Each subclass fixes these values in its base call or forwards them from its own
 * arguments, then stores its control-specific settings. Several classes expose alias properties or
 * extra constructor overloads that write to the same underlying fields, so different spellings
 * give the same settings.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
    #region Basic Attributes

    /// <summary>
    /// Base for every control attribute. labelHeight defaults to 14, and subclasses that pass 0 set
    /// it to zero.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ControlAttribute : Attribute
    {
        public bool multiline;
        public int labelHeight;

        public ControlAttribute(bool multiline, int labelHeight = 14)
        {
            this.multiline = multiline;
            this.labelHeight = labelHeight;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class DontShowAttribute : ControlAttribute
    {
        /// <summary>
        /// Stores nothing of its own; it is a single-line control with a label height of 14.
        /// </summary>
        public DontShowAttribute() : base(false, 14)
        { }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class DescriptionAttribute : ControlAttribute
    {
        public readonly string key;
        public readonly int height;
        public readonly int padding;
        public readonly TextAnchor alignment;

        /// <summary>
        /// Always multiline with a label height of 0. The key, box height (28), padding (16) and
        /// centered alignment are kept separately from the base label height.
        /// </summary>
        public DescriptionAttribute(string key, int height = 28, int padding = 16, TextAnchor alignment = TextAnchor.MiddleCenter) : base(true, 0)
        {
            this.key = key;
            this.height = height;
            this.padding = padding;
            this.alignment = alignment;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ButtonAttribute : ControlAttribute
    {
        public string methodName;
        public string key;
        /// <summary>
        /// Alternative names for methodName and key; reading or writing either pair changes the
        /// same fields.
        /// </summary>
        public string input { get => methodName; set => methodName = value; }
        public string keyInput { get => key; set => key = value; }

        public ButtonAttribute(string methodName = null, string key = null) : base(true, 0)
        {
            this.methodName = methodName;
            this.key = key;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class InputFieldAttribute : ControlAttribute
    {
        public string unit;
        InputField.LineType _lineType;
        /// <summary>
        /// Any line type other than SingleLine turns multiline on. The |= never turns it off, so a
        /// later SingleLine keeps an earlier true.
        /// </summary>
        public InputField.LineType lineType { get => _lineType; set { _lineType = value; multiline |= value != InputField.LineType.SingleLine; } }
        public int characterLimit;
        public int inputFieldHeight;
        public readonly bool autocomplete;
        public InputField.InputType inputType;
        // Names other events give the same settings.
        public string suffix { get => unit; set => unit = value; }
        /// <summary>
        /// width and multilineHeight both write characterLimit, and labelWidth and fieldWidth both
        /// write inputFieldHeight. When two aliases are given, the one assigned last wins.
        /// </summary>
        public int width { get => characterLimit; set => characterLimit = value; }
        public int multilineHeight { get => characterLimit; set => characterLimit = value; }
        public int labelWidth { get => inputFieldHeight; set => inputFieldHeight = value; }
        public int fieldWidth { get => inputFieldHeight; set => inputFieldHeight = value; }

        /// <summary>
        /// The multiline argument goes to the base first. Setting lineType in the body can then
        /// only add to it: lineType MultiLineNewline with multiline false still ends as multiline
        /// true.
        /// </summary>
        public InputFieldAttribute(string unit = "",
            InputField.LineType lineType = InputField.LineType.SingleLine,
            int characterLimit = 40,
            int inputFieldHeight = 14,
            bool autocomplete = false,
            bool multiline = false) : base(multiline, 14)
        {
            this.unit = unit;
            this.lineType = lineType;
            this.characterLimit = characterLimit;
            this.inputFieldHeight = inputFieldHeight;
            this.autocomplete = autocomplete;
        }

        /// <summary>
        /// preferredWidth lands in characterLimit and fontSize in inputFieldHeight, with a
        /// single-line field.
        /// </summary>
        public InputFieldAttribute(string suffix, int preferredWidth, int fontSize) : this(suffix, InputField.LineType.SingleLine, preferredWidth, fontSize) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class ColorAttribute : ControlAttribute
    {
        public readonly bool alignToLeft;

        public ColorAttribute(bool alignToLeft = true, bool multiline = false) : base(multiline, 14)
        {
            this.alignToLeft = alignToLeft;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class DropdownAttribute : ControlAttribute
    {
        public readonly string[] options;

        // options: the option names, or an enum type whose names they are.
        public DropdownAttribute(object options = null, bool multiline = false, bool useSorted = false) : base(multiline, 14)
        {
            // A string array is used directly, and an enum Type gives its member names. Anything
            // else, including null, leaves options null.
            this.options = options as string[] ?? (options is Type type ? Enum.GetNames(type) : null);
        }

        /// <summary>
        /// Packs exactly 27 strings into one array in argument order, then uses the main
        /// constructor as single-line.
        /// </summary>
        public DropdownAttribute(string o1, string o2, string o3, string o4, string o5, string o6, string o7, string o8, string o9, string o10, string o11, string o12, string o13, string o14,
            string o15, string o16, string o17, string o18, string o19, string o20, string o21, string o22, string o23, string o24, string o25, string o26, string o27, bool useSorted)
            : this(new[] { o1, o2, o3, o4, o5, o6, o7, o8, o9, o10, o11, o12, o13, o14, o15, o16, o17, o18, o19, o20, o21, o22, o23, o24, o25, o26, o27 }, false, useSorted) { }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class RowAttribute : ControlAttribute
    {
        /// <summary>
        /// Stored for the row control.
        /// </summary>
        public readonly bool includeAll;

        public RowAttribute(bool includeAll = false, bool multiline = false) : base(multiline, 14)
        {
            this.includeAll = includeAll;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ToggleGroupAttribute : ControlAttribute
    {
        public readonly bool icons;
        public readonly string customIcon;
        public readonly string customLocalizationKey;
        public readonly string[] options;
        /// <summary>
        /// Alias for the base labelHeight, so setting spacing changes the label height.
        /// </summary>
        public int spacing { get => labelHeight; set => labelHeight = value; }

        public ToggleGroupAttribute(bool icons = false,
            string customIcon = null,
            string customLocalizationKey = null,
            string[] options = null,
            bool multiline = false,
            int labelHeight = 14, bool newLine = false, int width = 14, string onText = null) : base(multiline || newLine, labelHeight == 14 ? width : labelHeight)
        {
            // onText is used only when no customLocalizationKey is given.
            customLocalizationKey ??= onText;
            this.icons = icons;
            this.customIcon = customIcon;
            this.customLocalizationKey = customLocalizationKey;
            this.options = options;
        }

        /// <summary>
        /// An empty or null key becomes null. newLine reaches the main constructor in the multiline
        /// slot, so the resulting attribute is multiline either way.
        /// </summary>
        public ToggleGroupAttribute(string localizationKey, bool newLine = false) : this(false, null, string.IsNullOrEmpty(localizationKey) ? null : localizationKey, null, newLine) { }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class CheckboxAttribute : ControlAttribute
    {
        public CheckboxAttribute() : base(true, 0)
        { }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SliderAttribute : ControlAttribute
    {
        public readonly string unit;
        public readonly string customIcon;
        public readonly float expandInputBy;
        public readonly bool expandToLeft;

        /// <summary>
        /// Stores the unit, icon and input expansion settings; expandToLeft defaults to true.
        /// </summary>
        public SliderAttribute(string unit = null, string customIcon = null, float expandInputBy = 0, bool expandToLeft = true, bool multiline = false, bool noValue = false) : base(multiline, 14)
        {
            this.unit = unit;
            this.customIcon = customIcon;
            this.expandInputBy = expandInputBy;
            this.expandToLeft = expandToLeft;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SliderAlphaAttribute : ControlAttribute
    {
        /// <summary>
        /// Uses the default label height of 14.
        /// </summary>
        public SliderAlphaAttribute(bool multiline = false, bool useTextbox = true) : base(multiline)
        { }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SliderPercentAttribute : ControlAttribute
    {
        /// <summary>
        /// Uses the default label height of 14.
        /// </summary>
        public SliderPercentAttribute(bool multiline = false) : base(multiline)
        { }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class PositionPickerAttribute : ControlAttribute
    {
        public readonly bool crosshair;
        public readonly bool switchUnits;
        public readonly string units;

        /// <summary>
        /// Defaults: no crosshair and switchUnits on.
        /// </summary>
        public PositionPickerAttribute(bool crosshair = false,
            bool switchUnits = true,
            string units = null,
            bool multiline = false) : base(multiline)
        {
            this.crosshair = crosshair;
            this.switchUnits = switchUnits;
            this.units = units;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ExpPositionPickerAttribute : ControlAttribute
    {
        public readonly bool crosshair;
        public readonly bool percent;

        /// <summary>
        /// percent defaults to true.
        /// </summary>
        public ExpPositionPickerAttribute(
            bool crosshair = false,
            bool percent = true,
            bool multiline = false) : base(multiline)
        {
            this.crosshair = crosshair;
            this.percent = percent;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class CharacterPickerAttribute : ControlAttribute
    {
        /// <summary>
        /// These fields match, by name, the settings fields of CharacterPicker.
        /// </summary>
        public readonly Character[] availableCharacters;
        public readonly bool portraitPicker;
        public readonly bool returnsExpression;
        public readonly bool includesCustomChars;
        public readonly bool includesNew;
        public readonly bool includesNone;
        public readonly bool emptyIsIgnore;
        public readonly bool showFilePicker;

        public CharacterPickerAttribute(Character[] availableCharacters,
            bool useDefaultCharacters = false,
            bool portraitPicker = false,
            bool returnsExpression = false,
            bool includesCustomChars = false,
            bool includesNew = false,
            bool includesNone = false,
            bool emptyIsIgnore = false,
            bool showFilePicker = false,
            bool multiline = false) : base(multiline)
        {
            // With useDefaultCharacters, the passed array is ignored and
            // RDEditorConstants.AvailableCharacters is used instead.
            this.availableCharacters = useDefaultCharacters
                ? RDEditorConstants.AvailableCharacters
                : availableCharacters;
            this.portraitPicker = portraitPicker;
            this.returnsExpression = returnsExpression;
            this.includesCustomChars = includesCustomChars;
            this.includesNew = includesNew;
            this.includesNone = includesNone;
            this.emptyIsIgnore = emptyIsIgnore;
            this.showFilePicker = showFilePicker;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class LetterMovementPickerAttribute : ControlAttribute
    {
        /// <summary>
        /// Matches LetterMovementPicker.availableLetterMovementTypes by name; the array is stored
        /// as passed.
        /// </summary>
        public readonly LetterMovementType[] availableLetterMovementTypes;

        public LetterMovementPickerAttribute(
            LetterMovementType[] availableLetterMovementTypes,
            bool multiline = false) : base(multiline)
        {
            this.availableLetterMovementTypes = availableLetterMovementTypes;
        }
    }

    #endregion

    #region Levels

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class HandAttribute : ControlAttribute
    {
        /// <summary>
        /// Multiline with the default label height of 14.
        /// </summary>
        public HandAttribute() : base(true)
        { }
    }

    #region Sounds

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SoundAttribute : ControlAttribute
    {
        public readonly bool customFile;
        public readonly bool playSoundOnEdit;
        public readonly bool updateTimeline;
        public readonly bool calculateOffset;
        public readonly string optionsMethod;

        /// <summary>
        /// Defaults to a multiline control with a label height of 16, using a custom file and
        /// playing the sound on edit.
        /// </summary>
        public SoundAttribute(bool customFile = true, bool playSoundOnEdit = true, bool updateTimeline = false, bool calculateOffset = false, string optionsMethod = null, bool multiline = true, int labelHeight = 16) : base(multiline, labelHeight)
        {
            this.customFile = customFile;
            this.playSoundOnEdit = playSoundOnEdit;
            this.updateTimeline = updateTimeline;
            this.calculateOffset = calculateOffset;
            this.optionsMethod = optionsMethod;
        }

        // order: the label height.
        public SoundAttribute(string optionsMethod = null, bool allowNone = false, int volume = 100, int pitch = 100, int order = 16) : this(true, true, false, false, optionsMethod, true, order) { }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SetCountingSound : SoundAttribute
    {
        /// <summary>
        /// Resolves to the main constructor, so it gets a custom file, playback on edit, multiline
        /// and a label height of 16.
        /// </summary>
        public SetCountingSound() : base(true, true)
        { }
    }

    #endregion

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ImageAttribute : ControlAttribute
    {
        /// <summary>
        /// Settable as a named argument in the attribute usage.
        /// </summary>
        public bool isReadonly { get; set; }
        public ImageAttribute(bool multiline = true) : base(multiline)
        { }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ReorderRoomsAttribute : ControlAttribute
    {
        public readonly bool isWindow;
        /// <summary>
        /// Always multiline; only the window flag varies.
        /// </summary>
        public ReorderRoomsAttribute(bool isWindow = false) : base(true)
        {
            this.isWindow = isWindow;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ShowRoomsAttribute : ControlAttribute
    {
        public ShowRoomsAttribute() : base(true, 0)
        { }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SetRoomPerspectiveAttribute : ControlAttribute
    {
        public readonly float min;
        public readonly float max;

        /// <summary>
        /// The infinite defaults mean no bound on either side unless one is given.
        /// </summary>
        public SetRoomPerspectiveAttribute(float min = float.NegativeInfinity, float max = float.PositiveInfinity) : base(true)
        {
            this.min = min;
            this.max = max;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class FlipScreenAttribute : ControlAttribute
    {
        public FlipScreenAttribute() : base(true, 0)
        { }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class PulsePickerAttribute : ControlAttribute
    {
        public PulsePickerAttribute() : base(true)
        { }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class BPMCalculatorAttribute : ControlAttribute
    {
        public BPMCalculatorAttribute() : base(true, 0)
        { }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class BeatModifiersAttribute : ControlAttribute
    {
        public readonly bool leftClick;
        public readonly bool middleClick;
        public readonly bool rightClick;
        public readonly bool syncoBeat;

        /// <summary>
        /// By default only the left click is enabled.
        /// </summary>
        public BeatModifiersAttribute(
            bool leftClick = true,
            bool middleClick = false,
            bool rightClick = false,
            bool syncoBeat = false) : base(true)
        {
            this.leftClick = leftClick;
            this.middleClick = middleClick;
            this.rightClick = rightClick;
            this.syncoBeat = syncoBeat;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ShowDialogueAttribute : ControlAttribute
    {
        public ShowDialogueAttribute() : base(true, 0)
        { }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SetGameSoundAttribute : SoundAttribute
    {
        /// <summary>
        /// Same sound settings as the main constructor's defaults, but with a label height of 0
        /// instead of 16.
        /// </summary>
        public SetGameSoundAttribute() : base(true, true, false, false, null, true, 0)
        { }
    }

    #endregion
}
