namespace RDTools
{
	public static partial class RDUtils
	{
	}
}
