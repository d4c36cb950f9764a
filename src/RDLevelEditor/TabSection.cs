/*
 * Base for the editor's event tabs, keyed by the serialized Tab value. Setup, which subclasses
 * reach through base.Setup, takes the tab's event types and shortcut keys from RDEditorConstants.
 * It then finds the control containers by scene object name: one per room for Rows and Sprites,
 * one for any other tab. Show and Hide go through SetVisible, which activates only the current
 * page's container. ChangePage swaps that container and selects a first header, and each
 * LateUpdate refreshes this tab's event controls that flag themselves for a UI update.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

using static RDLevelEditor.RDEditorConstants;
using Tab = RDLevelEditor.Tab;

namespace RDLevelEditor {
  public class TabSection : RDEditorBase {
    [Header("Tab Section")]
    public Tab tab;
    public RectTransform tabRT;
    public RectTransform tabPanel;
    public Toggle[] pageToggles;
    public Button tabButton;

    [NonSerialized] public LevelEventType[] availableEvents;
    [NonSerialized] public RDEditorKeycode[] shortcuts;
    [NonSerialized] public GameObject[] container;
    /// <summary>
    /// Index into container of the shown page; for Rows and Sprites it is the room number, for
    /// single-container tabs it must stay 0.
    /// </summary>
    [NonSerialized] public int pageIndex;

    public int tabIndex {
      get {
        return (int) tab;
      }
    }

    public Color color {
      get {
        // The palette is indexed by the tab's enum value.
        return gc.colorPalette[tabIndex];
      }
    }

    public Transform containerTransform {
      get {
        return container[pageIndex].transform;
      }
    }

    public string tabName {
      get {
        // Enum name, also used to find container objects, e.g. "LevelEventControls_Rows0".
        return tab.ToString();
      }
    }

    public virtual void Setup() {
      List<LevelEventType> events = new List<LevelEventType>();
      foreach (LevelEventType eventType in RDEditorConstants.levelEventTabs[this.tab]) {
        events.Add(eventType);
      }

      availableEvents = events.ToArray();

      List<RDEditorKeycode> shortcutsList = new List<RDEditorKeycode>();
      foreach(LevelEventType eventType in availableEvents) {
        // Shortcut keys line up with the tab's event list by position; IndexOf finds the first
        // match, so a repeated event type would get the first one's key.
        int index = RDEditorConstants.levelEventTabs[this.tab].IndexOf(eventType);
        shortcutsList.Add(RDEditorConstants.eventKeyCodes[this.tab][index]);
      }

      shortcuts = shortcutsList.ToArray();

      if (this is TabSection_Rows || this is TabSection_Sprites) {
        // Rooms and their containers are numbered 0 to 3, found as
        // LevelEventControls_<tabName><i>.
        container = new GameObject[4]; // 4 = rooms
        for (int i = 0; i < 4; i++)
          container[i] = GameObject.Find("LevelEventControls_"+tabName+i);
      } else {
        container = new GameObject[1];
        container[0] = GameObject.Find("LevelEventControls_"+tabName);
      }

      // hide all containers
      Hide(true);
    }

    public void Show(bool animated = true) {
      SetVisible(true, animated);
    }

    public void Hide(bool animated = true) {
      SetVisible(false, animated);
    }

    /// <summary>
    /// Every container is deactivated first, so at most the current page's one ends up active;
    /// UpdateUI runs only when showing.
    /// </summary>
    private void SetVisible(bool visible, bool animated) {
      foreach (GameObject container in this.container) {
        container.SetActive(false);
      }

      if (visible) {
        container[pageIndex].SetActive(true);
        UpdateUI();
      }

      tabPanel.gameObject.SetActive(visible);
      RectTransform rt = tabRT;
      // Visible tabs widen to 20 and hidden ones shrink to 15. DOKill stops any running size tween
      // first so quick toggles don't overlap, and SetUpdate(true) makes the 0.1 s tween ignore
      // Time.timeScale.
      float targetX = visible ? 20f : 15f;
      Vector2 sizeDelta = rt.sizeDelta.WithX(targetX);
      rt.DOKill();
      if(animated)
        rt.DOSizeDelta(sizeDelta, 0.1f).SetUpdate(true).SetId("noKillOnReload");
      else
        rt.sizeDelta = sizeDelta;

      // The visible tab's button is white; hidden ones get a 0.85 grey.
      Color targetColor = visible ? Color.white : RDUtils.GrayColor(0.85f);
      RDUtils.SetNormalColor(tabButton.GetComponent<Button>(), targetColor);

      UpdatePanelAppeareance();
    }

    // used by TabSection_Header's PageButtonEventTrigger, sending the page index instead of true/false to define the bool
    public void ChangePageExternal(int index) {
      ChangePage(index, true);
    }

    /// <summary>
    /// calledByUnity is true when the page toggle itself made the call, so the toggle is left as it
    /// is. If another tab is current, this one is shown first.
    /// </summary>
    public void ChangePage(int index, bool calledByUnity = false) {
      using(new SaveStateScope(true, false, false)) {
        if (editor.currentTabSection != this) {
          editor.ShowTabSection(tab, true, true);
        }

        // Calls from code turn the page toggle on and clear the hovered event control.
        if (!pageToggles[index].isOn && !calledByUnity) {
          pageToggles[index].isOn = true;
          editor.ClearHoveredEventControl();
        }

        container[pageIndex].SetActive(false);
        pageIndex = index;
        container[pageIndex].SetActive(true);

        // On a page with at least one row, selects the first row header if it is active; an empty
        // page selects nothing.
        if(tab == Tab.Rows) {
          foreach(LevelEvent_MakeRow rowData in editor.rowsData) {
            if (rowData.room == pageIndex) {
              RowHeader header = tabSection_rows.rowHeaders[0].GetComponent<RowHeader>(); // select first header
              if (!header.isActiveAndEnabled) break;
              header.Select();
              break;
            }
          }
        } else if (tab == Tab.Sprites) {
          // Headers are rebuilt for the new page before the first one is chosen.
          tabSection_sprites.UpdateHeadersToPage(pageIndex);
          // only select a sprite if pageIndex has sprites
          foreach(LevelEvent_MakeSprite spriteData in editor.spritesData) {
            if (spriteData.room == pageIndex) {
              SpriteHeader header = tabSection_sprites.spriteHeaders[0].GetComponent<SpriteHeader>(); // select first header
              if (!header.isActiveAndEnabled) break;
              header.Select();
              break;
            }
          }
        }
      }

      // The refresh runs after the save-state scope has been disposed.
      UpdateUI();
    }

    private void UpdatePanelAppeareance() {}

    public void ShowNothingSelectedPanel() {
      string noEventSelectedText = RDString.Get("editor.noEventSelected");
      ipm.ShowBlankPanel(noEventSelectedText);
    }

    public void ShowMultipleSelectedPanel() {
      ipm.ShowBlankPanel("");
      ipm.ShowBulkPanel();
    }

    public virtual void UpdateUI() {}

    /// <summary>
    /// Subclasses return the name of their control prefab; the base returns null.
    /// </summary>
    public virtual string DefaultControlName() {
      return null;
    }

    public GameObject GetNewControl() {
      // Loads "LevelEventControl_" plus that name from Resources, e.g. "LevelEventControl_Action",
      // and returns a new instance each call.
      return Instantiate(Resources.Load<GameObject>("LevelEventControl_"+DefaultControlName()));
    }

    /// <summary>
    /// Actions, Sounds, Rooms and Windows use one list each. Rows and Sprites keep a list per page,
    /// and every page is scanned, not only the visible one. Any other tab checks nothing.
    /// </summary>
    public virtual void LateUpdate() {
      int numUpdated = 0;

      if (tab != Tab.Rows && tab != Tab.Sprites) {
        List<LevelEventControl_Base> toCheck = null;

        // only updates needed event controls
        if (tab == Tab.Actions) {
          toCheck = editor.eventControls_actions;
        } else if (tab == Tab.Sounds) {
          toCheck = editor.eventControls_sounds;
        } else if (tab == Tab.Rooms) {
          toCheck = editor.eventControls_rooms;
        } else if (tab == Tab.Windows) {
          toCheck = editor.eventControls_windows;
        }

        if (toCheck != null) {
          foreach (LevelEventControl_Base eventControl in toCheck) {
            if (eventControl.shouldUpdateUI) {
              eventControl.UpdateUIInternal();
              numUpdated++;
            }
          }
        }
      } else if (tab == Tab.Rows) {
        foreach (List<LevelEventControl_Base> eventPage in editor.eventControls_rows) {
          foreach (LevelEventControl_Base eventControl in eventPage) {
            if (eventControl.shouldUpdateUI) {
              eventControl.UpdateUIInternal();
              numUpdated++;
            }
          }
        }
      } else {
        foreach (List<LevelEventControl_Base> eventPage in editor.eventControls_sprites) {
          foreach (LevelEventControl_Base eventControl in eventPage) {
            if (eventControl.shouldUpdateUI) {
              eventControl.UpdateUIInternal();
              numUpdated++;
            }
          }
        }
      }
    }
  }
}
