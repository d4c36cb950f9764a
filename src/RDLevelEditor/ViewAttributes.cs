using System;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
    #region Basic Attributes

    [AttributeUsage(AttributeTargets.Field)]
    public class ControlAttribute : Attribute
    {
        public readonly bool multiline;
        public readonly int labelHeight;

        public ControlAttribute(bool multiline, int labelHeight = 14)
        {
            this.multiline = multiline;
            this.labelHeight = labelHeight;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class DontShowAttribute : ControlAttribute
    {
        public DontShowAttribute() : base(false, 14)
        { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class DescriptionAttribute : ControlAttribute
    {
        public readonly string key;
        public readonly int height;
        public readonly int padding;
        public readonly TextAnchor alignment;

        public DescriptionAttribute(string key, int height = 28, int padding = 16, TextAnchor alignment = TextAnchor.MiddleCenter) : base(true, 0)
        {
            this.key = key;
            this.height = height;
            this.padding = padding;
            this.alignment = alignment;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class ButtonAttribute : ControlAttribute
    {
        public readonly string methodName;
        public readonly string key;

        public ButtonAttribute(string methodName, string key = null) : base(true, 0)
        {
            this.methodName = methodName;
            this.key = key;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class InputFieldAttribute : ControlAttribute
    {
        public readonly string unit;
        public readonly InputField.LineType lineType;
        public readonly int characterLimit;
        public readonly int inputFieldHeight;
        public readonly bool autocomplete;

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

    [AttributeUsage(AttributeTargets.Field)]
    public class DropdownAttribute : ControlAttribute
    {
        public readonly string[] options;

        public DropdownAttribute(string[] options = null, bool multiline = false) : base(multiline, 14)
        {
            this.options = options;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RowAttribute : ControlAttribute
    {
        public readonly bool includeAll;

        public RowAttribute(bool includeAll = false, bool multiline = false) : base(multiline, 14)
        {
            this.includeAll = includeAll;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class ToggleGroupAttribute : ControlAttribute
    {
        public readonly bool icons;
        public readonly string customIcon;
        public readonly string customLocalizationKey;
        public readonly string[] options;

        public ToggleGroupAttribute(bool icons = false,
            string customIcon = null,
            string customLocalizationKey = null,
            string[] options = null,
            bool multiline = false,
            int labelHeight = 14) : base(multiline, labelHeight)
        {
            this.icons = icons;
            this.customIcon = customIcon;
            this.customLocalizationKey = customLocalizationKey;
            this.options = options;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class CheckboxAttribute : ControlAttribute
    {
        public CheckboxAttribute() : base(true, 0)
        { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SliderAttribute : ControlAttribute
    {
        public readonly string unit;
        public readonly string customIcon;
        public readonly float expandInputBy;
        public readonly bool expandToLeft;

        public SliderAttribute(string unit = null, string customIcon = null, float expandInputBy = 0, bool expandToLeft = true, bool multiline = false) : base(multiline, 14)
        {
            this.unit = unit;
            this.customIcon = customIcon;
            this.expandInputBy = expandInputBy;
            this.expandToLeft = expandToLeft;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SliderAlphaAttribute : ControlAttribute
    {
        public SliderAlphaAttribute(bool multiline = false) : base(multiline)
        { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SliderPercentAttribute : ControlAttribute
    {
        public SliderPercentAttribute(bool multiline = false) : base(multiline)
        { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class PositionPickerAttribute : ControlAttribute
    {
        public readonly bool crosshair;
        public readonly bool switchUnits;
        public readonly string units;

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

    [AttributeUsage(AttributeTargets.Field)]
    public class ExpPositionPickerAttribute : ControlAttribute
    {
        public readonly bool crosshair;
        public readonly bool percent;

        public ExpPositionPickerAttribute(
            bool crosshair = false,
            bool percent = true,
            bool multiline = false) : base(multiline)
        {
            this.crosshair = crosshair;
            this.percent = percent;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class CharacterPickerAttribute : ControlAttribute
    {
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

    [AttributeUsage(AttributeTargets.Field)]
    public class HandAttribute : ControlAttribute
    {
        public HandAttribute() : base(true)
        { }
    }

    #region Sounds

    [AttributeUsage(AttributeTargets.Field)]
    public class SoundAttribute : ControlAttribute
    {
        public readonly bool customFile;
        public readonly bool playSoundOnEdit;
        public readonly bool updateTimeline;
        public readonly bool calculateOffset;
        public readonly string optionsMethod;

        public SoundAttribute(bool customFile = true, bool playSoundOnEdit = true, bool updateTimeline = false, bool calculateOffset = false, string optionsMethod = null, bool multiline = true, int labelHeight = 16) : base(multiline, labelHeight)
        {
            this.customFile = customFile;
            this.playSoundOnEdit = playSoundOnEdit;
            this.updateTimeline = updateTimeline;
            this.calculateOffset = calculateOffset;
            this.optionsMethod = optionsMethod;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SetCountingSound : SoundAttribute
    {
        public SetCountingSound() : base(true, true)
        { }
    }

    #endregion

    [AttributeUsage(AttributeTargets.Field)]
    public class ImageAttribute : ControlAttribute
    {
        public ImageAttribute(bool multiline = true) : base(multiline)
        { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class ReorderRoomsAttribute : ControlAttribute
    {
        public readonly bool isWindow;
        public ReorderRoomsAttribute(bool isWindow = false) : base(true)
        {
            this.isWindow = isWindow;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class ShowRoomsAttribute : ControlAttribute
    {
        public ShowRoomsAttribute() : base(true, 0)
        { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SetRoomPerspectiveAttribute : ControlAttribute
    {
        public readonly float min;
        public readonly float max;

        public SetRoomPerspectiveAttribute(float min = float.NegativeInfinity, float max = float.PositiveInfinity) : base(true)
        {
            this.min = min;
            this.max = max;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class FlipScreenAttribute : ControlAttribute
    {
        public FlipScreenAttribute() : base(true, 0)
        { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class PulsePickerAttribute : ControlAttribute
    {
        public PulsePickerAttribute() : base(true)
        { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class BPMCalculatorAttribute : ControlAttribute
    {
        public BPMCalculatorAttribute() : base(true, 0)
        { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class BeatModifiersAttribute : ControlAttribute
    {
        public readonly bool leftClick;
        public readonly bool middleClick;
        public readonly bool rightClick;
        public readonly bool syncoBeat;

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

    [AttributeUsage(AttributeTargets.Field)]
    public class ShowDialogueAttribute : ControlAttribute
    {
        public ShowDialogueAttribute() : base(true, 0)
        { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SetGameSoundAttribute : SoundAttribute
    {
        public SetGameSoundAttribute() : base(true, true, false, false, null, true, 0)
        { }
    }

    #endregion
}
