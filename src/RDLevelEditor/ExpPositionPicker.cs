/*
 * A position picker whose fields hold expressions instead of plain numbers, so values are built
 * and converted as FloatExpression2. It converts between percent and pixels on a 352 by 198 area.
 * It also filters typed characters so a field holds either a number or an expression opened with
 * {.
 */
using UnityEngine.UI;

namespace RDLevelEditor;

public class ExpPositionPicker : PositionPicker
{
    public FloatExpression2 percent
    {
        get
        {
            FloatExpression2 result = new FloatExpression2(
                FloatExpression.FromString(x.text),
                FloatExpression.FromString(y.text));

            // The fields are read in the current units and converted, so this getter yields
            // percent; for example, 176 px across becomes 176 / 352 * 100 = 50.
            if (!usingPercentUnits)
            {
                result = PixelsToPercent(result);
            }

            return result;
        }
        set
        {
            if (!usingPercentUnits)
            {
                value = PercentToPixels(value);
            }
            SetValue(value);
        }
    }

    public FloatExpression2 pixels
    {
        get
        {
            FloatExpression2 result = new FloatExpression2(
                FloatExpression.FromString(x.text),
                FloatExpression.FromString(y.text));

            if (usingPercentUnits)
            {
                result = PercentToPixels(result);
            }

            return result;
        }
        set
        {
            if (usingPercentUnits)
            {
                value = PixelsToPercent(value);
            }
            SetValue(value);
        }
    }

    public void Awake()
    {
        x.onValidateInput += ExpValidate;
        y.onValidateInput += ExpValidate;
    }

    static char ExpValidate(string input, int charIndex, char addedChar)
    {
        // The first character may start a number or open an expression with {. Inserting in front
        // of an existing { is refused.
        if (charIndex == 0)
        {
            if (input.StartsWith("{")) return '\0';
            if ("0123456789.{-".Contains(addedChar.ToString()))
            {
                return addedChar;
            }
        }
        else
        {
            // Nothing may be appended after a closing }, but inside an expression any character is
            // accepted.
            if (charIndex == input.Length && input.EndsWith("}")) return '\0';
            if (input.StartsWith("{")) return addedChar;

            string whitelist = "0123456789";
            // Once a decimal point is present, another one is refused.
            if (!input.Contains(".")) whitelist += ".";

            if (whitelist.Contains(addedChar.ToString()))
            {
                return addedChar;
            }
        }

        return '\0';
    }

    public void SwitchUnits()
    {
        // The value is converted while the old units are still in effect, then written without
        // raising onEndEdit, and only after that does the flag flip.
        FloatExpression2 p = usingPercentUnits ? PercentToPixels(percent) : PixelsToPercent(pixels);
        SetValue(p, false);

        usingPercentUnits = !usingPercentUnits;
        units.text = usingPercentUnits ? "%" : "px";
    }

    void SetValue(FloatExpression2 value, bool invokeChange = true)
    {
        // The flag is cleared while the text is rewritten, so end-edit handlers can tell this is a
        // programmatic change by reading PlayOnEndEdit.
        playOnEndEdit = false;
        x.text = value.x.ToString();
        y.text = value.y.ToString();

        if (invokeChange)
        {
            x.onEndEdit.Invoke(x.text);
        }

        playOnEndEdit = true;
    }

    FloatExpression2 PercentToPixels(FloatExpression2 p)
    {
        return new FloatExpression2(
            p.x * 352f / 100f,
            p.y * 198f / 100f);
    }

    FloatExpression2 PixelsToPercent(FloatExpression2 p)
    {
        return new FloatExpression2(
            p.x / 352f * 100f,
            p.y / 198f * 100f);
    }
}
