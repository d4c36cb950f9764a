/*
 * Drives one save-slot card in the slot-select menu: it shows the slot's arm skin, completion
 * counts and title, tints its panels from the sleeve color every frame, and uses DOTween to
 * animate opening, pressing, flashing and beat pulses. Awake copies the materials before loading
 * the slot data, so offsetting or retinting them leaves the source materials untouched. SetFocused
 * sets the focused flag, which controls whether Update scrolls the notes texture; isGold, set
 * while loading data, decides which button frames SetOpen and PressButton use.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SlotUI : RDBase
{
	[Header("Scene")]
	public RectTransform rectTransform;

	public Image border;

	public Image outline;

	public Image background;

	public Image contents;

	public Image hand;

	public Image nails;

	public Image palm;

	public RawImage arm;

	public Image button;

	public Text title;

	public Image leftArrow;

	public Image rightArrow;

	public Text stars;

	public Text scrolls;

	public Text percent;

	public Image flashBorder;

	public Image flashBackground;

	[Header("Assets")]
	public Material notes;

	public Sprite[] outlineFrames;

	public Sprite[] buttonFramesNormal;

	public Sprite[] buttonFramesGold;

	public Sprite[] handFrames;

	public Sprite[] nailFrames;

	public Sprite[] palmFrames;

	[Header("Variables")]
	public int slot;

	/// <summary>
	/// Brightness factors that Update applies to the sleeve color for the background, contents and
	/// border, in that order.
	/// </summary>
	public float mult1;

	public float mult2;

	public float mult3;

	/// <summary>
	/// Hand anchored X and card width for the closed and open states, which SetOpen tweens to.
	/// </summary>
	public float slotClosedHandX = 29f;

	public float slotOpenHandX = 50f;

	public float slotClosedWidth = 103f;

	public float slotOpenWidth = 250f;

	public Color goldColor;

	public Vector2 notesSpeed;

	[System.NonSerialized]
	public float originalPosX;

	[System.NonSerialized]
	public Tweener moveTween;

	private bool focused;

	private bool isGold;

	private Tweener sizeDeltaTween;

	/// <summary>
	/// Hidden and shown button X positions; Awake and SetOpen use the same values as literals.
	/// </summary>
	private const float buttonAwayPosX = -100f;

	private const float buttonVisiblePosX = 17.5f;

	/// <summary>
	/// Frame indices into the hand and button sprite arrays.
	/// </summary>
	private const int handNotPressed = 0;

	private const int handPressed = 1;

	private const int buttonUnpressed = 0;

	private const int buttonPressed = 1;

	private const int buttonPressedSplash = 2;

	/// <summary>
	/// Gold cards use the gold button frames.
	/// </summary>
	private Sprite[] buttonFrames
	{
		get
		{
			if (!this.isGold)
			{
				return this.buttonFramesNormal;
			}
			return this.buttonFramesGold;
		}
	}

	private void Awake()
	{
		// Instanced copies keep this card's texture offset and tint from changing the shared
		// source materials.
		this.contents.material = Object.Instantiate<Material>(this.notes);
		this.arm.material = Object.Instantiate<Material>(this.arm.material);
		this.originalPosX = this.rectTransform.anchoredPosition.x;
		// The button starts hidden at the away position.
		this.button.rectTransform.anchoredPosition = this.button.rectTransform.anchoredPosition.WithX(-100f);
		this.LoadSlotData();
	}

	public void LoadSlotData()
	{
		ArmSkin armSkin = Persistence.skins[this.slot, 0];
		this.SetSkin(armSkin, this.arm, this.hand, this.nails, this.palm);
		// Makes this slot current before calling GetGameCompletion, which takes no slot argument;
		// the index stays set afterwards.
		Persistence.currentSlotIndex = this.slot;
		GameCompletion gameCompletion = Persistence.GetGameCompletion();
		this.stars.text = gameCompletion.passedLevels.ToString();
		this.scrolls.text = gameCompletion.perfectLevels.ToString();
		int num = Mathf.RoundToInt(gameCompletion.percentCompletion);
		this.percent.text = num.ToString() + "%";
		// A card turns gold at a rounded completion of 100 or more, so 99.6% already counts; gold
		// tints every text, both arrows and the outline.
		this.isGold = (num >= 100);
		Color color = this.isGold ? this.goldColor : Color.white;
		this.percent.color = color;
		this.scrolls.color = color;
		this.stars.color = color;
		this.title.color = color;
		this.leftArrow.color = color;
		this.rightArrow.color = color;
		this.outline.color = color;
	}

	public void Localize()
	{
		this.title.font = RDString.currentLanguageFont;
		this.title.text = RDString.Get("slotMenu.slotSelect.title").Replace("[number]", (this.slot + 1).ToString());
	}

	public void SetSkin(ArmSkin armSkin, RawImage drawing, Image hand, Image nails, Image palm)
	{
		// A missing drawing falls back to gc.emptyTexture; point filtering keeps drawn pixels from
		// being smoothed.
		Texture2D drawing2 = armSkin.drawing;
		if (drawing2 != null)
		{
			drawing2.filterMode = FilterMode.Point;
		}
		else
		{
			drawing2 = gc.emptyTexture;
		}
		drawing.material.SetTexture("_Drawing", drawing2);
		drawing.material.SetColor("_TintColor", armSkin.sleeveColor);
		// The texture and tint are set on the current material first, and then a copy that carries
		// them replaces it.
		drawing.material = Object.Instantiate<Material>(drawing.material);
		hand.color = armSkin.skinColor;
		nails.color = armSkin.nailsColor;
		palm.color = RDUtils.WithLightnessBoost(armSkin.skinColor, armSkin.palmLightness);
	}

	private void Update()
	{
		Color sleeveColor = Persistence.skins[this.slot, 0].sleeveColor;
		float a = 0.7f;
		// The three panel colors are re-derived from the slot's sleeve color at 70% alpha every
		// frame, so a skin change shows up without reloading.
		this.background.color = new Color(sleeveColor.r * this.mult1, sleeveColor.g * this.mult1, sleeveColor.b * this.mult1, a);
		this.contents.color = new Color(sleeveColor.r * this.mult2, sleeveColor.g * this.mult2, sleeveColor.b * this.mult2, a);
		this.border.color = new Color(sleeveColor.r * this.mult3, sleeveColor.g * this.mult3, sleeveColor.b * this.mult3, a);
		if (this.focused)
		{
			Vector2 textureOffset = this.contents.materialForRendering.GetTextureOffset("_MaskTex");
			// While focused, the mask offset scrolls by notesSpeed per second and is wrapped with
			// % 1: 0.95 plus 0.1 becomes 0.05.
			Vector2 value = new Vector2((textureOffset.x + Time.deltaTime * this.notesSpeed.x) % 1f, (textureOffset.y + Time.deltaTime * this.notesSpeed.y) % 1f);
			this.contents.materialForRendering.SetTextureOffset("_MaskTex", value);
		}
	}

	public void SetFocused(bool on)
	{
		this.outline.enabled = on;
		this.focused = on;
		this.leftArrow.enabled = on;
		this.rightArrow.enabled = on;
	}

	public void SetOpen(bool on)
	{
		float duration = 0.4f;
		float x = on ? this.slotOpenWidth : this.slotClosedWidth;
		// Killing the running size tween stops a reversed open or close from fighting the earlier
		// one.
		if (this.sizeDeltaTween != null)
		{
			this.sizeDeltaTween.Kill(false);
		}
		this.sizeDeltaTween = this.rectTransform.DOSizeDelta(this.rectTransform.sizeDelta.WithX(x), duration, false).SetEase(Ease.OutBack);
		float anchoredPositionX = on ? this.slotOpenHandX : this.slotClosedHandX;
		this.hand.DOKill(false);
		this.hand.rectTransform.DOAnchorPosX(anchoredPositionX, duration, false).SetEase(Ease.OutBack);
		// Open uses the not-pressed hand frames and closed uses the pressed ones, which
		// PressButton also shows.
		this.hand.sprite = this.handFrames[on ? 0 : 1];
		this.nails.sprite = this.nailFrames[on ? 0 : 1];
		this.palm.sprite = this.palmFrames[on ? 0 : 1];
		float anchoredPositionX2 = on ? 17.5f : -100f;
		// The button goes back to its unpressed frame while it slides in or out.
		this.button.sprite = this.buttonFrames[0];
		this.button.DOKill(false);
		this.button.rectTransform.DOAnchorPosX(anchoredPositionX2, duration, false).SetEase(Ease.OutQuad);
		this.outline.color = this.outline.color.WithAlpha(1f);
		// The arrows hide while the card is open and come back when it closes.
		this.leftArrow.enabled = !on;
		this.rightArrow.enabled = !on;
	}

	public void Flash()
	{
		this.FlashImage(this.flashBorder);
		this.FlashImage(this.flashBackground);
	}

	private void FlashImage(Image image)
	{
		Color color = Color.white;
		Color color2 = Color.white.WithAlpha(0f);
		image.enabled = true;
		image.color = color;
		// DOKill restarts a flash that is already running; the image is disabled once it has faded
		// to transparent.
		image.DOKill(false);
		image.DOColor(color2, 0.4f).SetEase(Ease.InQuad).OnComplete(delegate
		{
			image.enabled = false;
		});
	}

	public void PressButton()
	{
		this.button.sprite = this.buttonFrames[1];
		this.hand.sprite = this.handFrames[1];
		this.nails.sprite = this.nailFrames[1];
		this.palm.sprite = this.palmFrames[1];
		this.Flash();
	}

	public void OnBeat(bool on)
	{
		// On the beat, the outline switches to frame 1 and the arrows move from 22 to 23 units on
		// either side of their anchor.
		this.outline.sprite = this.outlineFrames[on ? 1 : 0];
		float num = 22f;
		if (on)
		{
			num += 1f;
		}
		RDUtils.AnchorPosX(this.leftArrow.rectTransform, -num);
		RDUtils.AnchorPosX(this.rightArrow.rectTransform, num);
	}
}
