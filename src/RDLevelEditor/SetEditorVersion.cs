/*
 * Replaces the placeholder "[editor_version]" in this object's text with the editor's display
 * version once, at Start. A UI Text component is checked first, then a TextMesh, and if neither
 * exists a message is printed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class SetEditorVersion : MonoBehaviour
    {
        const string keyword = "[editor_version]";

        public void Start()
        {
            var uii = GetComponent<Text>();
            var tmpro = GetComponent<TextMesh>();

            string version = RDEditorConstants.DisplayVersion;

            if (uii != null)
            {
                // Every occurrence of the placeholder is replaced. Text without the placeholder is
                // left as is.
                uii.text = uii.text.Replace(keyword, version);
            }
            else if (tmpro != null)
            {
                tmpro.text = tmpro.text.Replace(keyword, version);
            }
            else
            {
                print("couldn't find either UI.Text or TextMesh to replace text!");
            }
        }
    }
}
