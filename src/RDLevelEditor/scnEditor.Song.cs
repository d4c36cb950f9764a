namespace RDLevelEditor
{
	public partial class scnEditor
	{
		// Opening a level clears the song clip, except in the marketplace preview, which this build never enters.
		public bool marketplaceMode;
		/// <summary>
		/// Separate from audioClipCache, which holds plain AudioClips by string key.
		/// </summary>
		public RDAudioClip song;

		// Opens a downloaded or local level package: unzips it and opens its level file.
		void LoadLevel(string path) => OpenFileWithPath(RDPackageInstaller.UnzipAndFindLevel(path));
	}
}
