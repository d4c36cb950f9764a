/// <summary>
/// Plain record of four strings for a guest: type, name, link and link type.
/// </summary>
public class GuestData
{
	public string type;

	public string link;

	public string linkType;

	public string name;
}
