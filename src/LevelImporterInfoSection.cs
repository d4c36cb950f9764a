/*
 * Keeps a titled, counted group of imported-level rows, showing the group when its first row
 * arrives and hiding it when the list empties or is cleared.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LevelImporterInfoSection : MonoBehaviour
{
    public void Add(ImportLevel level, string infoText, int siblingIndex, bool showCheckIssues)
    {
        level.infoText.text = infoText;
        level.infoText.font = RDString.GetAppropiateFontForString(infoText);
        level.transform.SetSiblingIndex(siblingIndex);
        this.levels.Add(level);
        // The count suffix is rebuilt on every add, so a third row gives the title followed by "
        // (3)".
        this.titleText.text = RDString.Get(this.titleKey) + " (" + this.levels.Count.ToString() + ")";
        this.titleText.font = RDString.GetAppropiateFontForString(this.titleText.text);
        // Activation happens only on the zero-to-one transition.
        if (this.levels.Count == 1)
        {
            base.gameObject.SetActive(true);
        }
    }

    public void Remove(ImportLevel level)
    {
        // Unlike Clear, this only drops the reference and leaves the row's GameObject alive.
        this.levels.Remove(level);
        this.titleText.text = RDString.Get(this.titleKey) + " (" + this.levels.Count.ToString() + ")";
        if (this.levels.Count == 0)
        {
            base.gameObject.SetActive(false);
        }
    }

    public void Clear()
    {
        foreach (ImportLevel importLevel in this.levels)
        {
            // Skips rows whose objects were already destroyed elsewhere.
            if (importLevel != null)
            {
                UnityEngine.Object.Destroy(importLevel.gameObject);
            }
        }
        this.levels = new List<ImportLevel>();
        base.gameObject.SetActive(false);
    }

    public List<ImportLevel> levels;

    public string titleKey;

    public Text titleText;

    public Button clearButton;
}
