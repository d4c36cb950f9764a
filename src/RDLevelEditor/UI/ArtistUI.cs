using UnityEngine;
using UnityEngine.UI;

// The small badge beside the artist field showing the artist's approval.
public class ApprovalLevelBadge : MonoBehaviour
{
	public Image icon;
	public Text label;
	public Sprite[] icons; // one per ApprovalLevel, in order

	public RectTransform rectTransform => (RectTransform)transform;

	static Color ColorFor(ApprovalLevel level)
	{
		switch (level)
		{
			case ApprovalLevel.Allowed: return new Color(0.3f, 0.85f, 0.3f);
			case ApprovalLevel.PartiallyAllowed: return new Color(0.7f, 0.85f, 0.3f);
			case ApprovalLevel.PartiallyDeclined: return new Color(0.95f, 0.6f, 0.2f);
			case ApprovalLevel.Declined: return new Color(0.9f, 0.25f, 0.25f);
			default: return Color.gray;
		}
	}

	// hideWhenPending: no badge while the artist is not known to the list.
	public void UpdateUI(ApprovalLevel level, bool hideWhenPending)
	{
		gameObject.SetActive(!(hideWhenPending && level == ApprovalLevel.Pending));
		if (icon != null)
		{
			if (icons != null && (int)level < icons.Length) icon.sprite = icons[(int)level];
			icon.color = ColorFor(level);
		}
		if (label != null) label.text = RDString.Get("editor.LevelSettings.approvalLevel." + level);
	}
}

// One entry of the artist search dropdown: the name, its badge, and the button that picks it.
public class ArtistUISettings : MonoBehaviour
{
	public Text nameText;
	public ApprovalLevelBadge badge;
	public Button button;

	void Awake()
	{
		if (button == null) button = GetComponent<Button>();
	}

	public void SetData(string artistName, ApprovalLevel level)
	{
		if (nameText != null) nameText.text = artistName;
		if (badge != null) badge.UpdateUI(level, false);
	}
}

// The panel telling what an artist allows. Picking the artist (not just typing the exact name) also writes its name in the field.
public class ArtistUIDisclaimer : MonoBehaviour
{
	public Text title, description;
	public ApprovalLevelBadge badge;

	public void SetData(ArtistData artist, InputField artistField, bool typedExactName)
	{
		if (artist == null) { gameObject.SetActive(false); return; }
		if (!typedExactName && artistField != null && artistField.text != artist.name) artistField.text = artist.name;
		if (title != null) title.text = artist.name;
		if (description != null) description.text = RDString.Get("editor.LevelSettings.artistDisclaimer." + artist.approvalLevel);
		if (badge != null) badge.UpdateUI(artist.approvalLevel, false);
		gameObject.SetActive(true);
	}
}
