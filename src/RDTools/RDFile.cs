/*
 * Static file and directory calls forward to one shared instance per class, held in a private
 * static field, so callers never name an implementation. Each public method passes its arguments
 * unchanged to the matching protected Internal member.
 */
using System.Text;

// File access through one replaceable implementation (RDFile_Default uses System.IO); a null encoding means the default one.
public abstract class RDFile
{
	/// <summary>
	/// Set by the static initializer, so an implementation exists before the first static call
	/// forwards to it.
	/// </summary>
	static RDFile current = new RDFile_Default();

	/// <summary>
	/// Each subclass picks the encoding that a null argument stands for.
	/// </summary>
	protected abstract Encoding DefaultEncoding { get; }

	public static bool Exists(string path) => current.InternalExists(path);
	public static string ReadAllText(string path, Encoding encoding = null) => current.InternalReadAllText(path, encoding);
	public static byte[] ReadAllBytes(string path) => current.InternalReadAllBytes(path);
	public static void WriteAllText(string path, string data, Encoding encoding = null) => current.InternalWriteAllText(path, data, encoding);
	public static void WriteAllBytes(string path, byte[] bytes) => current.InternalWriteAllBytes(path, bytes);
	/// <summary>
	/// With the default false, whether an existing destination file is replaced is left to the
	/// implementation.
	/// </summary>
	public static void Copy(string sourceFileName, string destFileName, bool overwrite = false) => current.InternalCopy(sourceFileName, destFileName, overwrite);

	protected abstract void InternalWriteAllText(string path, string data, Encoding encoding = null);
	protected abstract void InternalWriteAllBytes(string path, byte[] bytes);
	protected abstract string InternalReadAllText(string path, Encoding encoding = null);
	protected abstract byte[] InternalReadAllBytes(string path);
	protected abstract bool InternalExists(string path);
	protected abstract void InternalCopy(string sourceFileName, string destFileName, bool overwrite = false);
	protected abstract void InternalDelete(string path);
	protected abstract void InternalMove(string sourceFileName, string destFileName);
	protected abstract void InternalCreate(string path);
}

// Directory access through one replaceable implementation (RDDirectory_Default uses System.IO).
public abstract class RDDirectory
{
	/// <summary>
	/// Same pattern as RDFile: one instance, made when the type is first used.
	/// </summary>
	static RDDirectory current = new RDDirectory_Default();

	public static bool Exists(string path) => current.InternalExists(path);
	public static void CreateDirectory(string path) => current.InternalCreateDirectory(path);

	protected abstract bool InternalExists(string path);
	protected abstract void InternalCreateDirectory(string path);
}
