// Stand-in for Steamworks.NET: only the Workshop item id the game stores; there is no Steam client here.
namespace Steamworks
{
	public struct PublishedFileId_t
	{
	}
}
