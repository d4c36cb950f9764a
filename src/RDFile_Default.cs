/*
 * Implements the RDFile operations by calling System.IO.File directly, using the level editor's
 * default level encoding whenever a text read or write passes no encoding.
 */
using System.Text;

public class RDFile_Default : RDFile
{
	#region Properties

	protected override Encoding DefaultEncoding => RDLevelEditor.RDEditorConstants.DefaultLevelEncoding;

	#endregion

	#region Methods

	protected override void InternalWriteAllText(string path, string data, Encoding encoding = null)
	{
		// Null means the default level encoding, so text written and read back without an explicit
		// encoding uses the same one.
		encoding = encoding ?? DefaultEncoding;

		System.IO.File.WriteAllText(path, data, encoding);
	}

	protected override void InternalWriteAllBytes(string path, byte[] bytes)
	{
		System.IO.File.WriteAllBytes(path, bytes);
	}

	protected override string InternalReadAllText(string path, Encoding encoding = null)
	{
		encoding = encoding ?? DefaultEncoding;

		return System.IO.File.ReadAllText(path, encoding);
	}

	protected override byte[] InternalReadAllBytes(string path)
	{
		return System.IO.File.ReadAllBytes(path);
	}

	protected override bool InternalExists(string path)
	{
		return System.IO.File.Exists(path);
	}

	protected override void InternalCopy(string sourceFileName, string destFileName, bool overwrite = false)
	{
		// With overwrite false, System.IO.File.Copy throws when the destination already exists.
		System.IO.File.Copy(sourceFileName, destFileName, overwrite);
	}

	protected override void InternalDelete(string path)
	{
		System.IO.File.Delete(path);
	}

	protected override void InternalMove(string sourceFileName, string destFileName)
	{
		System.IO.File.Move(sourceFileName, destFileName);
	}

	protected override void InternalCreate(string path)
	{
		// Creates or truncates the file and disposes the returned stream at once, so no handle
		// stays open.
		System.IO.File.Create(path).Dispose();
	}

	#endregion
}
