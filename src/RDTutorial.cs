/*
 * Slides the notes sprite from (-40,-40) to (40,40) each second on a linear restarting loop;
 * SetNotesColor only recolors it.
 */
using UnityEngine;
using DG.Tweening;

public class RDTutorial : RDBase
{
    public Transform notesTr;
    public tk2dTiledSprite notes;

    void Start()
    {
        notesTr.localPosition = new Vector2(-40f, -40f);
        notesTr.DOLocalMove(new Vector2(40f, 40f), 1f)
            .SetEase(Ease.Linear)
            .SetLoops(-1);
    }

    public void SetNotesColor(Color color)
    {
        notes.color = color;
    }
}
