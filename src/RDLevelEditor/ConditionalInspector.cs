/*
 * Base class for the per-type conditional editing panels. UpdateData fills the controls from a
 * conditional, Save builds a new conditional with the given id, and Toggle shows or hides the
 * container.
 */
using DG.Tweening;
using RDLevelEditor;
using SFB;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public abstract class ConditionalInspector : RDEditorBase {
        public ConditionalType typeName;
        public GameObject container;
        public RectTransform rectTransform;

        public abstract void UpdateData(Conditional conditional);
        public abstract Conditional Save(int id);

        public void Toggle(bool show) => container.SetActive(show);
    }
}
