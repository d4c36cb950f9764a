/*
 * Runs the popup for the editor's color picker. Show sets it up for one ColorPicker: it shows or
 * hides the alpha and palette controls, sizes and places the panel, and loads the current color.
 * While the popup is open, the CUI picker's color drives the hex field and the RGBA fields every
 * frame, unless the user is typing in one of them. A color is either a hex string or "palN" for
 * palette entry N. The palette toggles choose between these forms: toggle 0 means a free color,
 * and toggle k means palette entry k - 1. Hide writes the result back to the ColorPicker and fires
 * its onEndEdit.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class RDColorPickerPopup : RDEditorBase
    {
        /// <summary>
        /// Fallback returned by the color getter when the hex field holds text that isn't a valid
        /// color.
        /// </summary>
        public string lastValidColor = "ffddee";
        private const string ErrorColor = "ffddee";

        private ColorPicker colorPicker;
        public GameObject alphaSlider, alphaInputField;
        public RectTransform panel;

        public CUIColorPicker cuiColorPicker;
        public InputField hexColor;
        public InputField rInput;
        public InputField gInput;
        public InputField bInput;
        public InputField aInput;
        public ToggleGroup paletteColor;
        /// <summary>
        /// Limits for the panel's anchored Y, used by Show to keep the popup on screen.
        /// </summary>
        private const float maxY = -54f;
        private const float minY = -130f;
        public GameObject cuiBlock;

        private bool isAnyRGBAInputFocused;

        private List<Toggle> _paletteToggles = new();
        /// <summary>
        /// Filled lazily from the toggle group's children on first access; the child order sets the
        /// meaning of each toggle index.
        /// </summary>
        private List<Toggle> paletteToggles
        {
            get
            {
                if (_paletteToggles.Count == 0)
                    foreach (var toggle in paletteColor.transform.GetComponentsInChildren<Toggle>())
                        _paletteToggles.Add(toggle);
                return _paletteToggles;
            }
        }

        /// <summary>
        /// The index of the first toggle that is on, minus one. The free-color toggle gives -1, and
        /// no toggle on gives -2, so any negative value means no palette color.
        /// </summary>
        public int paletteIndex
        {
            get
            {
                var index = -1;
                for (int i = 0; i < paletteToggles.Count; i++)
                {
                    if (paletteToggles[i].isOn)
                    {
                        index = i;
                        break;
                    }
                }
                return index - 1;
            }
        }
        public bool usingPaletteColor => paletteIndex >= 0;

        public string color
        {
            get
            {
                // A palette selection wins over the hex field, e.g. toggle 4 on gives "pal3".
                if (usingPaletteColor)
                    return "pal" + paletteIndex;

                if (!RDEditorUtils.StringIsValidHexColor(hexColor.text, colorPicker.storesAlpha))
                    return lastValidColor;
                return hexColor.text;
            }
            set
            {
                var str = value;
                // For a "palN" value this fetches that palette entry's hex string; for plain hex
                // the string comes back empty and the value is used as it is.
                UpdatePaletteToggles(value, out var val);
                if (!RDUtils.IsNullOrEmpty(val))
                {
                    // Without alpha, the palette hex loses its last two characters before the
                    // validity check.
                    str = colorPicker.storesAlpha ? val : val[..^2];
                }
                if (RDEditorUtils.StringIsValidHexColor(str, colorPicker.storesAlpha))
                {
                    hexColor.text = str;
                    lastValidColor = hexColor.text;
                    cuiColorPicker.Color = RXUtils.HexToColor(lastValidColor);
                }
            }
        }

        private void Start()
        {
            hexColor.onValueChanged.AddListener(
                delegate
                {
                    // The focus check means only the user's typing updates the color. Text that
                    // Update writes into the field while it is unfocused does not feed back into
                    // the picker.
                    if (RDEditorUtils.StringIsValidHexColor(hexColor.text, colorPicker.storesAlpha) && hexColor.isFocused)
                    { //Check String Validity
                        lastValidColor = hexColor.text;
                        cuiColorPicker.Color = RXUtils.HexToColor(lastValidColor);
                    }
                }
            );

            foreach (var toggle in paletteToggles)
            {
                var clickEvent = toggle.gameObject.GetOrAddComponent<ClickEvent>();
                clickEvent.PointerClick = new();
                clickEvent.PointerClick.AddListener(() =>
                {
                    // Palette choices get a white border on the picker and lock the CUI picker; a
                    // free color gets black and unlocks it.
                    if (usingPaletteColor)
                    {
                        lastValidColor = "pal" + paletteIndex;
                        colorPicker.border.color = Color.white;
                    }
                    else
                    {
                        lastValidColor = hexColor.text;
                        colorPicker.border.color = Color.black;
                    }
                    cuiColorPicker.Color = RDEditorUtils.HexOrPaletteIndexToColor(lastValidColor, colorPicker.storesAlpha);
                    SetCUIInteractable(!usingPaletteColor);
                });
            }
        }

        private void Update()
        {
            // Stored each frame so that SetResultColorFromRGBAInputs only acts while the user is
            // typing in one of these fields.
            isAnyRGBAInputFocused = rInput.isFocused || gInput.isFocused || bInput.isFocused || aInput.isFocused;

            if (!isAnyRGBAInputFocused) //No RGBA Input is Focused
            {
                // Copies the hex color into the four 0 to 255 fields, e.g. "FF8000" gives 255, 128
                // and 0; Convert.ToInt32 rounds 0.502 * 255 to 128.
                if (RDEditorUtils.StringIsValidHexColor(hexColor.text, colorPicker.storesAlpha))
                {//Check String Validity
                    var hexColTmp = RXUtils.HexToColor(hexColor.text);
                    rInput.text = Convert.ToInt32(hexColTmp.r * 255).ToString();
                    gInput.text = Convert.ToInt32(hexColTmp.g * 255).ToString();
                    bInput.text = Convert.ToInt32(hexColTmp.b * 255).ToString();
                    aInput.text = Convert.ToInt32(hexColTmp.a * 255).ToString();
                }
            }
            // While the hex field is unfocused, it is rewritten from the CUI picker every frame,
            // so the picker's color is what the popup shows.
            if (!hexColor.isFocused)
            {
                UpdateHexInputColor();
            }
        }

        public void SetResultColorFromRGBAInputs(InputField currentRGBAInput)
        {
            if (isAnyRGBAInputFocused)
            {
                // Out-of-range text in the edited field is clamped first, e.g. "" or "-5" becomes
                // "0" and "300" becomes "255", so that all four fields can then be converted to
                // channels from 0 to 1.
                if (string.IsNullOrEmpty(currentRGBAInput.text))
                { //Empty Input
                    currentRGBAInput.text = "0";
                }
                else if (Convert.ToInt32(currentRGBAInput.text) < 0)
                { //Illegal Negative Value
                    currentRGBAInput.text = "0";
                }
                else if (Convert.ToInt32(currentRGBAInput.text) > 255)
                { //Illegal Value too high
                    currentRGBAInput.text = "255";
                }

                var colTempResult = new Color(Convert.ToInt32(rInput.text) / 255f, Convert.ToInt32(gInput.text) / 255f, Convert.ToInt32(bInput.text) / 255f, Convert.ToInt32(aInput.text) / 255f);
                cuiColorPicker.Color = colTempResult;
            }
        }

        private void UpdateHexInputColor()
        {
            hexColor.text = ColorUtility.ToHtmlStringRGBA(cuiColorPicker.Color);
        }

        public void Show(ColorPicker colorPicker)
        {
            this.colorPicker = colorPicker;
            var panelRT = GetComponent<RectTransform>();
            Vector2 newPanelSize = Vector2.zero;
            // The panel is 117 tall with the alpha controls and 106 without; the hex field accepts
            // 8 or 6 characters to match.
            if (colorPicker.storesAlpha)
            {
                alphaSlider.SetActive(true);
                alphaInputField.SetActive(true);

                newPanelSize = newPanelSize.WithY(117);
                hexColor.characterLimit = 8;
                hexColor.GetComponent<RectTransform>().sizeDelta = new(47, 13);
            }
            else
            {
                alphaSlider.SetActive(false);
                alphaInputField.SetActive(false);

                newPanelSize = newPanelSize.WithY(106);
                hexColor.characterLimit = 6;
                hexColor.GetComponent<RectTransform>().sizeDelta = new(35, 13);
            }
            if (colorPicker.canUsePalette)
            {
                paletteColor.gameObject.SetActive(true);
                newPanelSize = newPanelSize.WithX(152);
                // Starts at 1 because toggle 0 is the free-color entry; toggle i shows palette
                // entry i - 1, drawn opaque when alpha isn't stored.
                for (int i = 1; i < paletteToggles.Count; i++)
                {
                    var paletteButton = paletteToggles[i].GetComponent<PalettePickerButton>();
                    var c = RXUtils.HexToColor(editor.colorPalette[i - 1]);
                    paletteButton.SetImageColor(colorPicker.storesAlpha ? c : c.WithAlpha(1));
                }
            }
            else
            {
                paletteColor.gameObject.SetActive(false);
                newPanelSize = newPanelSize.WithX(105);
            }
            panel.sizeDelta = newPanelSize;

            alphaSlider.GetComponent<AlphaSlider>().result = colorPicker.sample;
            cuiColorPicker.startColor = RDEditorUtils.HexOrPaletteIndexToColor(colorPicker.color, colorPicker.storesAlpha);
            cuiColorPicker.result = colorPicker.sample.gameObject;
            hexColor.text = ColorUtility.ToHtmlStringRGBA(colorPicker.sample.color);

            UpdatePaletteToggles(colorPicker.color);

            // Half the picker's width plus one reference unit, converted to screen pixels: e.g.
            // width 40, screen 1920 and reference 480 give (20 + 1) * 4 = 84 px to the right of
            // the sample.
            var screenWidth = (((RectTransform)colorPicker.transform).sizeDelta.x / 2f + 1) * Screen.width / editor.canvas.GetComponent<CanvasScaler>().referenceResolution.x;
            panelRT.position = colorPicker.sample.rectTransform.position.AddX(screenWidth);
            var newPos = panelRT.anchoredPosition;
            // Keeps the anchored Y between -130 and -54: e.g. -150 gives an offset of 20, and -40
            // gives -14. A position already inside the range gives 0.
            var newY = 0f;
            if (newPos.y < minY)
            {
                newY = minY - newPos.y;
            }
            else if (newPos.y > maxY)
            {
                newY = maxY - newPos.y;
            }
            RDUtils.AnchorPosY(panel, newY * 1f);

            gameObject.SetActive(true);
            editor.popupBackground.SetActive(true);

            LevelEditorPlaySound("sndEditorPopupLarge", "LevelEditorInspectorPanel");

            panelRT.DOKill(true);
            panelRT.localScale = Vector3.zero;
            panelRT.DOScale(Vector3.one, gc.roomsSelectionPopup_showAnimDuration).SetEase(gc.roomsSelectionPopup_showAnimEase).SetUpdate(true).SetId("noKillOnReload");
        }

        public void Hide()
        {
            editor.popupBackground.SetActive(false);
            if (!gameObject.activeSelf) return;

            // Commits the result before the shrink animation starts; the object is turned off only
            // when the tween finishes.
            colorPicker.color = color;
            colorPicker.onEndEdit.Invoke(color);

            LevelEditorPlaySound("sndEditorPopdownLarge", "LevelEditorInspectorPanel");

            RectTransform windowRectTransform = GetComponent<RectTransform>();
            windowRectTransform.DOKill(true);
            windowRectTransform.localScale = Vector3.one;
            windowRectTransform.DOScale(Vector3.zero, gc.roomsSelectionPopup_hideAnimDuration).SetEase(gc.roomsSelectionPopup_hideAnimEase).SetUpdate(true).OnComplete(() =>
            {
                gameObject.SetActive(false);
            });
        }

        private void UpdatePaletteToggles(string col)
        {
            var tmp = "";
            UpdatePaletteToggles(col, out tmp);
        }
        private void UpdatePaletteToggles(string col, out string hexValueOfPaletteColor)
        {
            hexValueOfPaletteColor = "";
            if (col.StartsWith("pal"))
            {
                if (int.TryParse(col.Replace("pal", ""), out var newPaletteIndex))
                {
                    // Only palette indices 0 to 20 are accepted: "pal5" turns on toggle 6 and
                    // returns colorPalette[5], while "pal25" or "palx" falls back to the
                    // free-color toggle.
                    if (newPaletteIndex >= 0 && newPaletteIndex < 21)
                    {
                        SetPaletteToggleValue(newPaletteIndex + 1);
                        hexValueOfPaletteColor = editor.colorPalette[newPaletteIndex];
                    }
                    else
                        SetPaletteToggleValue(0);
                }
                else
                    SetPaletteToggleValue(0);
            }
            else
                SetPaletteToggleValue(0);
        }

        private void SetPaletteToggleValue(int index)
        {
            for (int i = 0; i < paletteToggles.Count; i++)
            {
                // Leaves exactly one toggle on, and the CUI picker stays usable only for the
                // free-color toggle.
                paletteToggles[i].isOn = i == index;
            }
            SetCUIInteractable(index == 0);
        }

        public void SetCUIInteractable(bool interactable)
        {
            cuiBlock.SetActive(!interactable);
            cuiColorPicker.interactable = interactable;
        }

        public void SelectUsingCrosshair()
        {
            // Playback is paused first, so the frame read below is the one the user picks from.
            if (editor.isPlaying)
            {
                game.TogglePauseGame();
                LevelEditorPlaySound("sndEditorTransportPause", "LevelEditorActive");
                editor.UpdateUI_PlayPauseButton();
            }

            RenderTexture rt = null;
            if (editor.gameView.texture != null)
                rt = editor.gameView.texture as RenderTexture;

            if (rt != null)
            {
                RenderTexture previousActive = RenderTexture.active;
                // ReadPixels reads from the active render texture, so the game view is made active
                // for the copy and the previous one is restored afterwards. The copy is RGB24, so
                // it carries no alpha.
                RenderTexture.active = rt;
                Texture2D tex = new(rt.width, rt.height, TextureFormat.RGB24, false);
                tex.ReadPixels(new(0, 0, rt.width, rt.height), 0, 0);
                RenderTexture.active = previousActive;
                editor.textureForCrosshair = tex;
            }
            else
            {
                editor.textureForCrosshair = null;
                printe("Texture is null");
            }
            // Marks this picker as the one that gets the color picked with the crosshair.
            editor.pickerUsingCrosshair = colorPicker;
        }
    }
}
