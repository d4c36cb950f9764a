// Stand-in for the game's Steam wrappers (SteamIntegration, SteamWorkshop, namespace SteamworksHelper): Steam is not available here, so it is never initialized and every Workshop request fails.
using System;
using System.Collections;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;

public static class SteamIntegration
{
	public static bool initialized => false;
	public static bool IsSteamInBigPictureMode => false;

	public static void OpenConnection() => Debug.Log("Steam is not available: not initialized.");
	public static void CheckCallbacks() { }
	public static void StoreStats() { }
}

public static class SteamWorkshop
{
	public class Item
	{
		public PublishedFileId_t id;
		public string title;
		public string previewImagePath;
	}

	public static bool OperationSucceeded { get; private set; }
	public static List<string> errors = new List<string>();
	public static List<string> warnings = new List<string>();
	public static List<Item> resultItems = new List<Item>();
	public static int totalPublishedItems;
	public static int itemsUnsubscribed;
	public static bool isDownloadingItem => false;

	public static void Initialize() => Fail();
	public static void CheckUploadInfo() { }
	public static void CheckDownloadInfo() { }
	public static void ClearItemsInfoCache() => resultItems.Clear();
	public static bool OverlayEnabled() => false;
	public static void OpenWorkshop() => Fail();
	public static void OpenAgreement() => Fail();
	public static void ShowItemOnWorkshop(PublishedFileId_t id) => Fail();
	public static void ShowLastUploadedItemOnWorkshop() => Fail();
	public static void UnsubscribeItem(PublishedFileId_t id) => Fail();

	public static IEnumerator GetLocalItems()
	{
		Fail();
		yield break;
	}

	public static IEnumerator GetPublishedItems(int page, Action<int> onItemLoaded)
	{
		Fail();
		yield break;
	}

	public static IEnumerator UploadToWorkshop(string title, string folder, string previewImagePath, string description, string[] tags, PublishedFileId_t id)
	{
		Fail();
		yield break;
	}

	// Every request ends as Steam would answer without a client: failed, no items, one error.
	static void Fail()
	{
		OperationSucceeded = false;
		resultItems.Clear();
		totalPublishedItems = 0;
		warnings.Clear();
		errors.Clear();
		errors.Add("steamNotAvailable");
		Debug.Log("Steam Workshop is not available.");
	}
}

namespace SteamworksHelper
{
	static class StandIn { }
}
