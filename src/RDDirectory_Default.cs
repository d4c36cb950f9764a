/// <summary>
/// Implements RDDirectory's existence check and directory creation directly with
/// System.IO.Directory.
/// </summary>
public class RDDirectory_Default : RDDirectory
{
	#region Methods

	protected override bool InternalExists(string path)
	{
		return System.IO.Directory.Exists(path);
	}

	protected override void InternalCreateDirectory(string path)
	{
		System.IO.Directory.CreateDirectory(path);
	}

	#endregion
}
