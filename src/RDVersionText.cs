/*
 * Shows one of two version lines, and NextPage toggles between them. Page 0 shows a studio name
 * with the application version. Page 1 shows the release number, platform, build commit and build
 * date.
 */
using UnityEngine;
using UnityEngine.UI;

public class RDVersionText : MonoBehaviour
{
	private void Awake()
	{
		this.SetPage(0);
	}

	public void NextPage()
	{
		int page;
		if (this.page == 0)
		{
			page = 1;
		}
		else
		{
			page = 0;
		}
		this.SetPage(page);
	}

	private void SetPage(int page)
	{
		this.page = page;
		string text = "";
		if (page == 0)
		{
			text = "Example Studio";
		}
		this.text.text = ((page == 0) ? (text + " / v" + Application.version) : string.Format("r{0} ({1}, {2}, {3})", new object[]
		{
			Releases.releaseNumber,
			RDBase.platform,
			Releases.buildCommit,
			Releases.buildDate
		}));
	}

	public Text text;
	private int page;
}
