/*
 * Gives game code short routes to shared singletons and settings. RDClass has instance properties
 * that read each singleton when called, so derived classes see whichever instance is current. RDC
 * is a static front that works out window movement from platform, editor and debug settings, and
 * passes several flags through to the shared RDConstants asset.
 */
using DG.Tweening;
using RDLevelEditor;
using RDTools;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

public class RDClass : RDClassDll {
    public scrConductor conductor {
        get {
            return scrConductor.instance;
        }
    }
    public scnBase wrldBase => scnBase.instance;
    /// <summary>
    /// Null when the current scene base is not a scnGame, because the as cast returns null instead
    /// of throwing.
    /// </summary>
    public scnGame game => scnBase.instance as scnGame;
    public scrGameManager gm => scrGameManager.instance;
    public RDInk ink => scrGameManager.instance.inkDialogue;
    public static scrVfxControl Vfx => RDBase.Vfx;
    
    public RDConstants gc => RDConstants.data;

    public bool editorMode => scnEditor.instance != null;
    protected static DebugSettings debugSettings => DebugSettings.instance;
    public scnEditor editor => scnEditor.instance;
    
    public PlatformHelper platformHelper => PlatformHelper.instance;
}

public static class RDC {
    public static RDConstants data => RDConstants.data;
    
    /// <summary>
    /// Mobile and Xbox always get Simulate. Otherwise the level editor's saved value wins while an
    /// editor exists, and the debug setting is used only outside it. The setter writes only the
    /// debug setting, so in those other cases reads do not reflect it.
    /// </summary>
    public static WindowMovement windowMovement {
        get {
            if (scnBase.isMobile || scnBase.isXbox) return WindowMovement.Simulate;
            
            if (scnEditor.instance != null) return Persistence.GetLevelEditorWindowMovement();
            else return DebugSettings.instance.WindowMovement;
        }
        set => DebugSettings.instance.WindowMovement = value;
    }
    public static void UpdateWindowMovement(WindowMovement wm) {
        windowMovement = wm;
        // Saves the getter's result rather than wm, so on mobile or Xbox the value stored is
        // Simulate, and inside the editor it is the level-editor value.
        Persistence.SetWindowMovement(windowMovement);
        PlatformHelper.instance.ResetWindowStageValues();
        Persistence.generalPrefs.Save();
    }

    public static bool windowDance => windowMovement != WindowMovement.Off;

    public static bool pauseEditorAtTheEndOfThisFrame = false;

    /// <summary>
    /// These flags are stored on the shared RDConstants asset, so a write here is seen by every
    /// reader of RDConstants.data.
    /// </summary>
    public static bool retrieveEnglishOnly {
        get => data.retrieveEnglishOnly;
        set => data.retrieveEnglishOnly = value;
    }

    public static bool retrieveKoreanOnly {
        get => data.retrieveKoreanOnly;
        set => data.retrieveKoreanOnly = value;
    }

    public static bool retrieveChineseOnly {
        get => data.retrieveChineseOnly;
        set => data.retrieveChineseOnly = value;
    }


    public static bool compileOnlyLastImportedInk {
        get => data.compileOnlyLastImportedInk;
        set => data.compileOnlyLastImportedInk = value;
    }

    public static bool booth {
        get => data.booth;
        set => data.booth = value;
    }
}
