/*
 * On wake the object is hidden, and it stays visible only on the beta branch.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
	public class RDBetaLock : RDEditorBase
	{
		private void Awake()
		{
			gameObject.SetActive(false);
			if (GC.onBetaBranch)
			{
				gameObject.SetActive(true);
			}
		}
	}
}
