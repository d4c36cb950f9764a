using System;
using UnityEngine;

// How far an artist has allowed their music in custom levels (from the artist list service).
public enum ApprovalLevel { Pending, Unknown, Declined, PartiallyDeclined, PartiallyAllowed, Allowed }

[Serializable]
public class ArtistData
{
	public string name;
	public ApprovalLevel approvalLevel;
	public string nameLowercase => name?.ToLower().Trim();
}

// The editor's client of the online artist list. That service cannot be reached from here: the list stays unloaded
// (artists is null), which the editor treats as "no artists known": every artist is Pending, none is approved.
public class EditorWebServices : MonoBehaviour
{
	public static ArtistData[] artists;

	public void LoadAllArtists(Action onLoaded)
	{
		Debug.Log("EditorWebServices: the artist list service is not available here; no artists loaded.");
	}
}
