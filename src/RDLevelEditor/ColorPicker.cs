/*
 * Holds a color as a string, either hex or a palette reference starting with "pal", and keeps a
 * sample swatch and its border in step with it. The popup is opened with this picker as its
 * target.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor;

public class ColorPicker : RDEditorBase
{
    public delegate void EndHandler(string data);

    public bool storesAlpha;
    public Image sample;
    public Image border;
    public new Image star;
    public bool canUsePalette = true;

    private string _color;

    public string color
    {
        get => _color;
        set
        {
            _color = value;
            sample.color = RDEditorUtils.HexOrPaletteIndexToColor(_color, storesAlpha);
            // Palette references get a white border and hex colors a black one, so the two kinds
            // can be told apart.
            border.color = _color.StartsWith("pal") ? Color.white : Color.black;
        }
    }

    public ColorOrPalette colorOrPalette
    {
        get => ColorOrPalette.FromString(_color);
        set
        {
            _color = value.Encode(storesAlpha);
            sample.color = value.ToColor();
            border.color = value.isPalette ? Color.white : Color.black;
            // Without stored alpha, the swatch is shown fully opaque whatever alpha the value
            // carries.
            if (!storesAlpha)
            {
                sample.color = sample.color.WithAlpha(1f);
            }
        }
    }

    public EndHandler onEndEdit;

    public void ShowColorPickerPopup()
    {
        editor.colorPickerPopup.Show(this);
    }

    private void OnEnable()
    {
        // An empty color is seeded from the swatch's current tint, with the leading # removed.
        if (string.IsNullOrEmpty(color))
        {
            color = sample.color.ToHex().Replace("#", string.Empty);
        }
    }
}
