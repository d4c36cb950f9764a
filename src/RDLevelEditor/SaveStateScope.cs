/*
 * Disposable scope that optionally saves an undo state, then raises editor.changingState until
 * Dispose lowers it, even when saving is skipped.
 */
using System;

namespace RDLevelEditor
{
	public class SaveStateScope : IDisposable
	{
		private scnEditor editor => scnEditor.instance;

		public SaveStateScope(bool clearRedo = true, bool skipSaving = false, bool skipTimelinePos = false)
		{
			if (!skipSaving)
			{
				editor.SaveState(clearRedo, skipTimelinePos);
			}
			editor.changingState++;
		}

		public void Dispose()
		{
			editor.changingState--;
		}
	}
}
