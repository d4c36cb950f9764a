/*
 * Runs the editor's inspector area: it finds or builds one InspectorPanel per panel type, then
 * shows exactly one view at a time, whether a type's panel, the bulk-selection panel or a blank
 * panel. Setup fills a type-keyed dictionary once, from panels already under content and from
 * generated containers for every other InspectorPanel subclass. Each Show method first calls
 * HideAll, which also runs Setup if Start has not yet done so, and then sizes the scroll content
 * to the visible panel. The blank panel's text combines a caller message with the game's mistake
 * count and any level variables that differ from their defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class RDInspectorPanelManager : RDEditorBase
    {
        public GameObject[] eventListPanels;
        public RectTransform emptyPanel;
        public RectTransform bulkPanel;
        public RectTransform content;
        public RectTransform viewport;
        public Image background;
        public Text emptyInspectorLabel;
        public ScrollRect scrollRect;
        public Scrollbar scrollBar;
        public Button expandInspectorButton;
        public Text gridViewLabel;
        public GameObject emptyInspectorPanel;
        public GameObject positionPrefab;
        
        /// <summary>
        /// Caller text without the generated suffix, kept so UpdateBlankPanel can rebuild the label
        /// without appending the suffix twice.
        /// </summary>
        private string emptyPanelText = "";

        /// <summary>
        /// One panel per concrete InspectorPanel type; filled only by Setup.
        /// </summary>
        Dictionary<Type, InspectorPanel> inspectorPanels;
        
        /// <summary>
        /// Makes Setup idempotent, so Start and HideAll can both call it in either order.
        /// </summary>
        bool didSetup = false;

        void Start()
        {
            Setup();
        }

        void Setup()
        {
            if (didSetup)
            {
                return;
            }
            
            didSetup = true;
            
            inspectorPanels = new Dictionary<Type, InspectorPanel>();
            
            // The true argument also finds inactive panels, which is the normal state of hidden
            // inspectors.
            InspectorPanel[] panels = content.GetComponentsInChildren<InspectorPanel>(true);

            // manually add any inspectors that have custom naming
            // or otherwise aren't automatically generated
            List<Type> manualInspectorTypes = new List<Type>();

            // A type found more than once keeps its first panel and only logs the duplicate, but
            // it is still excluded from automatic creation below.
            foreach (var panel in panels) {
                Type type = panel.GetType();
            
                if (inspectorPanels.ContainsKey(type))
                {
                    print("key: " + type + " already exists");
                }
                else
                {
                    inspectorPanels.Add(type, panel);
                }
                
                // automatically awaken / awake each panel
                panel.gameObject.SetActive(true);
                panel.gameObject.SetActive(false);

                manualInspectorTypes.Add(panel.GetType());
            }

            // Automatically create the rest
            Type[] panelTypes = typeof(InspectorPanel).Assembly.GetTypes()
                .Where(type => type.IsSubclassOf(typeof(InspectorPanel)) && !manualInspectorTypes.Contains(type))
                .ToArray();

            // Every InspectorPanel subclass in the same assembly that has no panel under content
            // gets a container cloned from emptyInspectorPanel.
            foreach (Type panelType in panelTypes)
            {
                // Removes the namespace and class prefix from the full type name, so a type named
                // InspectorPanel_X becomes a GameObject named X.
                string name = panelType.ToString().Replace("RDLevelEditor.InspectorPanel_", "");
                
                GameObject container = Instantiate(emptyInspectorPanel, content.transform);
                container.name = name;
                // The container is deactivated before AddComponent, so the new panel's Awake is
                // held back until auto is set and the container is reactivated.
                container.SetActive(false);
                InspectorPanel component = container.AddComponent(panelType) as InspectorPanel;
                
                RectTransform rt;

                if (!container.TryGetComponent(out rt)) {
                    container.AddComponent<RectTransform>();
                }
                        
                // Unlike the manual panels, generated containers are left active; they stay
                // visible until HideAll deactivates them.
                component.auto = true;
                container.SetActive(true);
                
                inspectorPanels.Add(panelType, component);
            }
            
            RDStringToUIText.Apply(emptyInspectorLabel, shouldOverrideLocalization: true);
        }

        /// <summary>
        /// Indexer lookup: throws KeyNotFoundException for a type that has no panel, and fails
        /// before Setup has run.
        /// </summary>
        public InspectorPanel Get(Type type)
        {
            return inspectorPanels[type];
        }
        
        /// <summary>
        /// Same lookup by generic type; the as cast returns the panel typed as T.
        /// </summary>
        public T Get<T>() where T : InspectorPanel
        {
            return inspectorPanels[typeof(T)] as T;
        }

        /// <summary>
        /// Returns the first panel whose object is active in the hierarchy, or null when all are
        /// hidden; HideAll plus a single Show keeps this to at most one panel.
        /// </summary>
        public InspectorPanel GetCurrent()
        {
            foreach (var kvp in inspectorPanels)
            {
                if (kvp.Value.gameObject.activeInHierarchy)
                {
                    return kvp.Value;
                }
            }

            return null;
        }

        public void HideAll()
        {
            // Setup runs here as well, because HideAll can be called through the Show methods
            // before this component's Start.
            Setup();

            foreach (var kvp in inspectorPanels)
            {
                kvp.Value.gameObject.SetActive(false);
            }

            foreach (GameObject go in eventListPanels)
            {
                if (go != null)
                {
                    go.gameObject.SetActive(false);   
                }
            }

            emptyPanel.gameObject.SetActive(false);
            bulkPanel.gameObject.SetActive(false);
            editor.conditionalsPanel.gameObject.SetActive(false);
            
            // Resets the backdrop to palette entry 9; a panel that is shown afterwards may change
            // it.
            background.color = RDConstants.data.colorPalette[9];
        }

        /// <summary>
        /// Makes the scroll content exactly as tall as the given panel, then sets both anchored y
        /// positions to 0 so the view starts at the top.
        /// </summary>
        public void UpdateContentHeight(RectTransform panel)
        {
            float height = panel.sizeDelta.y;
            content.sizeDelta = content.sizeDelta.WithY(height);
            
            // anchor content to defaults
            RDUtils.AnchorPosY(panel, 0f);
            RDUtils.AnchorPosY(content, 0f);
        }

        public void UpdateLevelEventHeight(float height, bool scrollToTop)
        {
            // Adds 20 units of padding, so a height of 300 gives content 320 tall; the scroll
            // position changes only when scrollToTop is true.
            content.sizeDelta = content.sizeDelta.WithY(height + 20);
            if (scrollToTop) RDUtils.AnchorPosY(content, 0f);
        }

        public void ShowBlankPanel(string text = "")
        {
            HideAll();

            // Stored before the suffix is appended below; see emptyPanelText.
            emptyPanelText = text;
            
            emptyPanel.gameObject.SetActive(true);
            // Moves the blank panel to the last child of content, which is the child
            // IsSelectEventPanelVisible looks at.
            emptyPanel.SetAsLastSibling();
            emptyInspectorLabel.gameObject.SetActive(true);

            text += GetEmptyPanelStrings();

            emptyInspectorLabel.text = text;
            UpdateContentHeight(emptyPanel);
            
            // The inspector title shows only the file name of the opened level, without its
            // directory.
            editor.inspectorTitle.text = Path.GetFileName(editor.openedFilePath);
        }

        /// <summary>
        /// Refreshes the mistakes and variable lines while keeping the stored caller text; with
        /// onlyIfVisible it does nothing when the blank panel is inactive.
        /// </summary>
        public void UpdateBlankPanel(bool onlyIfVisible = false)
        {
            if (onlyIfVisible && !emptyPanel.gameObject.activeSelf) return;
            
            string text = emptyPanelText;
            text += GetEmptyPanelStrings();
            
            emptyInspectorLabel.text = text;
        }

        public void ShowBulkPanel()
        {
            HideAll();
                
            // Initialize runs before the panel is activated and before the content is sized to it.
            bulkPanel.GetComponent<BulkSelectPanel>().Initialize();
            bulkPanel.gameObject.SetActive(true);
            
            UpdateContentHeight(bulkPanel);
            // Fills the localized template's [amount] placeholder with the number of selected
            // controls.
            editor.inspectorTitle.text = RDString.Get("editor.eventCount").Replace("[amount]", editor.selectedControls.Count.ToString());
        }

        /// <summary>
        /// Empty when no game exists or the total is exactly zero, so GetEmptyPanelStrings then
        /// adds no extra blank line.
        /// </summary>
        public string GetMistakesString()
        {
            if (game == null || game.mistakesManager.mistakes == 0f)
            {
                return "";
            }
            
            // Rounded to 4 decimals, so 1.23456 is shown as 1.2346.
            string mistakes = Math.Round(game.mistakesManager.mistakes, 4).ToString();
            
            if (GC.twoPlayerMode)
            {
                // In two-player mode the total is shown as a sum of the two players, for example
                // "1 + 2.5 = 3.5".
                mistakes = $"{Math.Round(game.mistakesManager.mistakesP1, 4)} + {Math.Round(game.mistakesManager.mistakesP2, 4)} = {mistakes}"; 
            }

            return RDString.Get("rankscreen.mistakes").Replace("[mistakes]", mistakes);
        }

        /// <summary>
        /// Builds one "name: value" line for each level variable that differs from its default, in
        /// the order b0 to b9, i0 to i9, then f0 to f9; empty when no game exists.
        /// </summary>
        public string GetRDCodeVariables()
        {
            if (game == null)
            {
                return "";
            }

            LevelBase currentLevel = game.currentLevel;
            
            string text = "";

            // A boolean is listed only when it differs from the level's default: when booleans
            // default to true, only false ones are shown, and when they default to false, only
            // true ones.
            bool showDue = !game.currentLevel.booleansDefaultToTrue;
            
            if (currentLevel.b0 == showDue)
            {
                text += $"b0: {currentLevel.b0}\n";
            }

            if (currentLevel.b1 == showDue)
            {
                text += $"b1: {currentLevel.b1}\n";
            }

            if (currentLevel.b2 == showDue)
            {
                text += $"b2: {currentLevel.b2}\n";
            }

            if (currentLevel.b3 == showDue)
            {
                text += $"b3: {currentLevel.b3}\n";
            }

            if (currentLevel.b4 == showDue)
            {
                text += $"b4: {currentLevel.b4}\n";
            }

            if (currentLevel.b5 == showDue)
            {
                text += $"b5: {currentLevel.b5}\n";
            }

            if (currentLevel.b6 == showDue)
            {
                text += $"b6: {currentLevel.b6}\n";
            }

            if (currentLevel.b7 == showDue)
            {
                text += $"b7: {currentLevel.b7}\n";
            }

            if (currentLevel.b8 == showDue)
            {
                text += $"b8: {currentLevel.b8}\n";
            }

            if (currentLevel.b9 == showDue)
            {
                text += $"b9: {currentLevel.b9}\n";
            }
            
            // Integers and floats default to zero, so only nonzero values are listed.
            if (currentLevel.i0 != 0)
            {
                text += $"i0: {currentLevel.i0}\n";
            }

            if (currentLevel.i1 != 0)
            {
                text += $"i1: {currentLevel.i1}\n";
            }

            if (currentLevel.i2 != 0)
            {
                text += $"i2: {currentLevel.i2}\n";
            }

            if (currentLevel.i3 != 0)
            {
                text += $"i3: {currentLevel.i3}\n";
            }

            if (currentLevel.i4 != 0)
            {
                text += $"i4: {currentLevel.i4}\n";
            }

            if (currentLevel.i5 != 0)
            {
                text += $"i5: {currentLevel.i5}\n";
            }

            if (currentLevel.i6 != 0)
            {
                text += $"i6: {currentLevel.i6}\n";
            }

            if (currentLevel.i7 != 0)
            {
                text += $"i7: {currentLevel.i7}\n";
            }

            if (currentLevel.i8 != 0)
            {
                text += $"i8: {currentLevel.i8}\n";
            }

            if (currentLevel.i9 != 0)
            {
                text += $"i9: {currentLevel.i9}\n";
            }
            
            if (currentLevel.f0 != 0)
            {
                text += $"f0: {currentLevel.f0}\n";
            }

            if (currentLevel.f1 != 0)
            {
                text += $"f1: {currentLevel.f1}\n";
            }

            if (currentLevel.f2 != 0)
            {
                text += $"f2: {currentLevel.f2}\n";
            }

            if (currentLevel.f3 != 0)
            {
                text += $"f3: {currentLevel.f3}\n";
            }

            if (currentLevel.f4 != 0)
            {
                text += $"f4: {currentLevel.f4}\n";
            }

            if (currentLevel.f5 != 0)
            {
                text += $"f5: {currentLevel.f5}\n";
            }

            if (currentLevel.f6 != 0)
            {
                text += $"f6: {currentLevel.f6}\n";
            }

            if (currentLevel.f7 != 0)
            {
                text += $"f7: {currentLevel.f7}\n";
            }

            if (currentLevel.f8 != 0)
            {
                text += $"f8: {currentLevel.f8}\n";
            }

            if (currentLevel.f9 != 0)
            {
                text += $"f9: {currentLevel.f9}\n";
            }

            return text;
        }

        public string GetEmptyPanelStrings()
        {
            string mistakes = GetMistakesString();
            // Always starts with two newlines; a blank line after the mistakes is added only when
            // there are mistakes. With no mistakes and i0 = 3, the result is "\n\ni0: 3\n".
            string s = "\n\n" + mistakes + (mistakes == "" ? "" : "\n\n") + GetRDCodeVariables();
            return s;
        }
        
        public bool IsSelectEventPanelVisible()
        {
            // Only the last child of content is checked, so content must have at least one child;
            // ShowBlankPanel moves the blank panel into that last place.
            var lastChild = content.transform.GetChild(content.transform.childCount - 1);
            
            SelectLevelEventPanel selectPanel;
            return lastChild.gameObject.activeSelf && lastChild.TryGetComponent(out selectPanel);
        }

        /// <summary>
        /// Checked every frame: the expand button shows while the left panel is expanded or while
        /// the scrollbar is active, meaning the content overflows.
        /// </summary>
        void Update()
        {
            bool showButton = editor.leftPanelIsExpanded || scrollBar.gameObject.activeSelf;
            expandInspectorButton.gameObject.SetActive(showButton);
        }
    }
}
