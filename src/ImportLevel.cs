/*
 * Holds the UI references and runtime state for one level entry. Awake caches the Text component
 * of progressText. Start allows the remove button to toggle and sets the info text font size to 6
 * when the language is CJK or reduced pixel font use is on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ImportLevel : MonoBehaviour
{
    public CustomLevelData customLevel;
    public Button checkIssuesButton;
    [System.NonSerialized]
    public RDLevelEditor.RDLevelSettings settings;

    [System.NonSerialized]
    public bool isUrl;
    [System.NonSerialized]
    public string path;

    [System.NonSerialized]
    public List<LevelErrorName> errorsName;
    [System.NonSerialized]
    public bool canToggleRemoveButton;
    [System.NonSerialized]
    public bool canToggleCheckIssuesButton;

    public GameObject progressImage;
    public GameObject progressText;
    public Text infoText; 

    [System.NonSerialized]
    public string errorToken;
    [System.NonSerialized]
    public Text progress;

    private void Awake()
    {
        progress = progressText.GetComponent<Text>();
    }
    void Start()
    {
        canToggleRemoveButton = true; 

        if (RDString.isCJK || Persistence.GetReducePixelFontUsage())
            infoText.fontSize = 6;
    }
}
