/*
 * Takes an x/y position in two text fields, in percent or in pixels of a 352 by 198 area, and
 * converts between the units on every read and write. An empty field becomes an unused component
 * of a Float2 instead of zero. Each programmatic write goes through SetValue, which raises
 * onEndEdit once, on x only. SelectUsingCrosshair registers this picker with the editor as the one
 * using the crosshair.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor;

public class PositionPicker : RDEditorBase
{
    public GameObject crosshair;
    public InputField x;
    public InputField y;
    public Text units;

    public bool usingPercentUnits = true;
    [System.NonSerialized]
    public int perspectiveCorner = -1;

    protected bool playOnEndEdit = true;
    public bool PlayOnEndEdit => playOnEndEdit;

    public bool interactable
    {
        set
        {
            x.interactable = value;
            y.interactable = value;
        }
    }

    public Int2 position
    {
        // Both fields must hold integer text here, because Convert.ToInt32 throws on non-numeric
        // input.
        get => new(
            Convert.ToInt32(x.text),
            Convert.ToInt32(y.text));
        set
        {
            x.text = value.x.ToString();
            y.text = value.y.ToString();
            // A single end-edit event on x stands for the change to both fields.
            x.onEndEdit.Invoke(x.text);
        }
    }

    public Float2 percent
    {
        get
        {
            Float2 result = new(0f, 0f);
            // An empty field marks that axis as unused instead of being parsed; any non-empty text
            // must parse as a float.
            if (RDUtils.IsNullOrEmpty(x.text))
            {
                result.xUsed = false;
            }
            else
            {
                result.x = float.Parse(x.text);
            }

            if (RDUtils.IsNullOrEmpty(y.text))
            {
                result.yUsed = false;
            }
            else
            {
                result.y = float.Parse(y.text);
            }

            // Unused axes are scaled too, but their value is 0 and stays 0.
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

    public Float2 pixels
    {
        get
        {
            Float2 result = new(0f, 0f);
            if (RDUtils.IsNullOrEmpty(x.text))
            {
                result.xUsed = false;
            }
            else
            {
                result.x = float.Parse(x.text);
            }

            if (RDUtils.IsNullOrEmpty(y.text))
            {
                result.yUsed = false;
            }
            else
            {
                result.y = float.Parse(y.text);
            }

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

    public void SelectUsingCrosshair()
    {
        editor.pickerUsingCrosshair = this;
    }

    public void SwitchUnits()
    {
        // Reading before the flip uses the old units, and the write then holds the same point in
        // the new units.
        Float2 p = usingPercentUnits ? PercentToPixels(percent) : PixelsToPercent(pixels);
        SetValue(p, false);

        usingPercentUnits = !usingPercentUnits;
        units.text = usingPercentUnits ? "%" : "px";
    }

    void SetValue(Float2 value, bool invokeChange = true)
    {
        playOnEndEdit = false;
        // Unused axes are written back as empty text, so they round-trip through the getters.
        x.text = value.xUsed ? value.x.ToString() : "";
        y.text = value.yUsed ? value.y.ToString() : "";

        if (invokeChange)
        {
            x.onEndEdit.Invoke(x.text);
        }

        playOnEndEdit = true;
    }

    Float2 PercentToPixels(Float2 p)
    {
        // Example: 25% across is 352 * 25 / 100 = 88 px, and 50% down is 198 * 50 / 100 = 99 px.
        p.x = (352 * p.x) / 100f;
        p.y = (198 * p.y) / 100f;
        return p;
    }

    Float2 PixelsToPercent(Float2 p)
    {
        p.x = (p.x / 352) * 100f;
        p.y = (p.y / 198) * 100f;
        return p;
    }
}
