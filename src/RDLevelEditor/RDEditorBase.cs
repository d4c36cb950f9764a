/*
 * Base class for the editor's components. It offers shortcut properties to the editor, conductor,
 * game and constants singletons, and typed access to the six tab sections by their fixed index.
 * Each property is read again on every access, and nothing is cached. It also has a helper that
 * plays a sound through a named audio mixer group.
 */
using UnityEngine;

namespace RDLevelEditor
{
    public class RDEditorBase : RDBaseDllDummy
    {
        public scnEditor editor => scnEditor.instance;
        public RDInspectorPanelManager ipm => editor.inspectorPanelManager;

        public Timeline timeline => scnEditor.instance.timelineScript;
        public scrConductor conductor => scrConductor.instance;
        public RDConstants constants => RDConstants.data;
        public scnGame game => scnEditor.gameInstance;

        /// <summary>
        /// Tab Section Index (TSI)
        ///   Represents the Page (aka Category) of the TabSection
        /// </summary>
        public const int SongTabIndex = 0, RowsTabIndex = 1, ActionsTabIndex = 2, RoomsTabIndex = 3, SpritesTabIndex = 4, WindowsTabIndex = 5;
        /// <summary>
        /// Row index meaning every row at once.
        /// </summary>
        public const int AllRowsIndex = -1;

        /// <summary>
        /// Each cast assumes the editor's tabSections array holds the matching type at that index.
        /// </summary>
        public TabSection_Song tabSection_song => (TabSection_Song)editor.tabSections[SongTabIndex];
        public TabSection_Rows tabSection_rows => (TabSection_Rows)editor.tabSections[RowsTabIndex];
        public TabSection_Actions tabSection_actions => (TabSection_Actions)editor.tabSections[ActionsTabIndex];
        public TabSection_Rooms tabSection_rooms => (TabSection_Rooms)editor.tabSections[RoomsTabIndex];
        public TabSection_Sprites tabSection_sprites => (TabSection_Sprites)editor.tabSections[SpritesTabIndex];
        public TabSection_Windows tabSection_windows => (TabSection_Windows)editor.tabSections[WindowsTabIndex];

        public RDConstants gc => RDConstants.data;
        public int cellWidth => timeline.cellWidth;
        public int cellHeight => timeline.cellHeight;

        protected static DebugSettings debugSettings => DebugSettings.instance;

        public T GetPanel<T>() where T : InspectorPanel
        {
            return editor.inspectorPanelManager.Get<T>();
        }

        /// <summary>
        /// The group name is turned into a mixer group; the sound plays at once, and its
        /// AudioSource is returned.
        /// </summary>
        public AudioSource LevelEditorPlaySound(string sound, string group = "LevelEditorParent", float volume = 1, float pitch = 1, float pan = 0)
        {
            return scrConductor.PlayImmediately(sound, volume, group: group.GetMixerGroup(), pitch, pan);
        }
    }
}
