/// <summary>
/// Lets a UI event call ShowOttoHeart on the editor instance.
/// </summary>
public class ShowOttoHeart : UnityEngine.MonoBehaviour {
    public void Show() {
        RDLevelEditor.scnEditor.instance.ShowOttoHeart();
    }
}
