/*
 * Builds a toggle group for an enum, bool or int property, one toggle per option. The options come
 * from the attribute, or else from the enum names or "off"/"on" for a bool. The toggles are laid
 * out in two columns, and UpdateUI and Save convert between the event value and the selected
 * toggle's option string. AddListeners must run before Start because UpdateGrid needs values and
 * grid. SetToggleOptions and SetThemeOptions reuse the toggles already created, hiding the surplus
 * and laying the grid out again.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Math = System.Math;

namespace RDLevelEditor
{
    public class PropertyControl_ToggleGroup : PropertyControl
    {
        public override GameObject controlObject => toggleGroup.gameObject;
        
        public ToggleGroup toggleGroup;
        private GridLayoutGroup grid;

        /// <summary>
        /// Option strings; AddListeners also uses them as the toggle objects' names.
        /// </summary>
        private string[] values;
        private ToggleGroupAttribute controlAttribute => (ToggleGroupAttribute)propertyInfo.controlAttribute;
        public string[] toggleOptions => values;

        /// <summary>
        /// Null when the property is not an enum.
        /// </summary>
        private Type enumType => (propertyInfo.NullableUnderlying as EnumPropertyInfo)?.enumType;
        private bool isEnum => propertyInfo.NullableUnderlying is EnumPropertyInfo;

        private void Start()
        {
            UpdateGrid();
        }

        /// <summary>
        /// Two columns, each half the available width minus 2. The row count is ceil(n/2), and the
        /// height is 14 per row plus 2 between rows: 5 options give 3 rows and 46.
        /// </summary>
        private void UpdateGrid()
        {
            float cellWidth = ((controlAttribute.multiline ? Property.propertySize : Property.controlSize) - 2) / 2f;
            int constraintCount = (int)Math.Ceiling(values.Length / 2f);
            int height = 14 * constraintCount + 2 * (constraintCount - 1);
            grid.cellSize = new Vector2(cellWidth, 14);
            grid.constraintCount = constraintCount;
            SetPropertyControlHeight(height);
            // The grid is enabled for a single forced canvas update to place the children, then
            // disabled so that the manual shift below is not overwritten.
            grid.enabled = true;
            Canvas.ForceUpdateCanvases();
            grid.enabled = false;
            // With an odd count, the lone last toggle is moved right by half its width.
            if (values.Length % 2 != 0)
            {
                RectTransform trans = toggleGroup.transform.GetChild(values.Length - 1).GetComponent<RectTransform>();
                trans.localPosition = new Vector2(trans.localPosition.x + trans.sizeDelta.x / 2, trans.localPosition.y);
            }
        }

        public override void AddListeners(InspectorPanel.ChangeAction action)
        {
            GameObject prefab = RDConstants.data.toggleControlPrefab;
            Transform parent = toggleGroup.transform;
            grid = toggleGroup.GetComponent<GridLayoutGroup>();

            bool hasToggleIcon = controlAttribute.icons;
            // The sprite folder is the custom icon name, else the enum type name, else the
            // property name.
            string toggleIconName = controlAttribute.customIcon ?? (isEnum ? enumType.Name : propertyInfo.name);
            
            // Without attribute options, any property other than an enum or bool throws
            // NotImplementedException.
            values = controlAttribute.options ?? (propertyInfo.NullableUnderlying switch
            {
                EnumPropertyInfo => Enum.GetNames(enumType),
                BoolPropertyInfo => new[] { "off", "on" },
                _ => throw new NotImplementedException()
            });
            foreach (string toggleName in values)
            {
                GameObject newToggle = Instantiate(prefab, parent, false);
                newToggle.name = toggleName;
                PropertyControl_Toggle toggleObject = newToggle.GetComponent<PropertyControl_Toggle>();
                toggleObject.toggle.group = toggleGroup;
                
                Image icon = toggleObject.icon;
                Text label = toggleObject.text;
                RDStringToUIText.Apply(label, true, false, 0f);
                
                icon.gameObject.SetActive(hasToggleIcon);
                label.gameObject.SetActive(!hasToggleIcon);
                if (hasToggleIcon)
                {
                    // Looks for "Editor/{name}/{name}_{option}". When it is missing, the toggle
                    // falls back to a localized text label.
                    Sprite sprite = Resources.Load<Sprite>("Editor/" + toggleIconName + "/" + toggleIconName + "_" + toggleName);
                    if (sprite == null)
                    {
                        label.gameObject.SetActive(true);
                        icon.gameObject.SetActive(false);
                        label.text = RDString.Get($"enum.{enumType.Name}.{toggleName}");
                    }
                    else
                    {
                        icon.sprite = sprite;
                        // The icon is sized to the sprite's own pixel size.
                        icon.GetComponent<RectTransform>().sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
                    }
                }
                else if (!(propertyInfo.NullableUnderlying is IntPropertyInfo))
                {
                    // A bool yields keys such as "enum.ToggleBool.on".
                    string stringKey = controlAttribute.customLocalizationKey ?? "enum." +
                        (isEnum
                            ? enumType.Name
                            : "ToggleBool");
                    label.text = RDString.Get($"{stringKey}.{toggleName}");
                }
                
                InspectorPanel.RegisterToggle(toggleObject.toggle, action, null, "sndButtonClick");
            }
        }

        public override void Setup() { }

        public override void UpdateUI(LevelEvent_Base levelEvent)
        {
            object eventValue = GetEventValue(levelEvent);
            // Bools map to "on"/"off"; other values use ToString, so an enum shows its member
            // name.
            RDEditorUtils.SetValue(toggleGroup, propertyInfo.NullableUnderlying is BoolPropertyInfo ? (bool)eventValue ? "on" : "off" : eventValue.ToString());
        }

        public override void Save(LevelEvent_Base levelEvent)
        {
            // The active toggle's option string is parsed back; enum parsing ignores case.
            object objValue = propertyInfo.NullableUnderlying switch
            {
                EnumPropertyInfo => Enum.Parse(enumType, RDEditorUtils.GetValueFromActiveToggle(toggleGroup), true),
                IntPropertyInfo => Convert.ToInt32(RDEditorUtils.GetValueFromActiveToggle(toggleGroup)),
                BoolPropertyInfo => RDEditorUtils.GetValueFromActiveToggle(toggleGroup) == "on",
                _ => throw new NotImplementedException()
            };
            SetEventValue(levelEvent, objValue);
        }

        /// <summary>
        /// Only existing children are reused: those at index options.Length and beyond are hidden,
        /// and the rest are relabelled from the localization keys.
        /// </summary>
        public void SetToggleOptions<T>(T[] options)
        {
            values = options.OfType<object>().Select(x => x.ToString()).ToArray();
            Transform parent = toggleGroup.transform;
            for (int i = 0; i < parent.childCount; i++)
            {
                bool active = i < options.Length;
                PropertyControl_Toggle child = parent.GetChild(i).GetComponent<PropertyControl_Toggle>();
                child.gameObject.SetActive(active);
                if (active)
                {
                    string stringKey = controlAttribute.customLocalizationKey ?? "enum." +
                                       (isEnum
                                           ? enumType.Name
                                           : "ToggleBool");
                    child.text.text = RDString.Get($"{stringKey}.{values[i]}");
                }
            }
            UpdateGrid();
        }

        /// <summary>
        /// Here values hold the localized display text, from "{customLocalizationKey}.variant{i}"
        /// or else "editor.SetTheme.defaultVariant{i}".
        /// </summary>
        public void SetThemeOptions(int options, string customLocalizationKey)
        {
            values = new string[options];
            Transform parent = toggleGroup.transform;
            for (int i = 0; i < parent.childCount; i++)
            {
                bool active = i < options;
                PropertyControl_Toggle child = parent.GetChild(i).GetComponent<PropertyControl_Toggle>();
                child.gameObject.SetActive(active);
                if (active)
                {
                    string message = RDString.GetWithCheck($"{customLocalizationKey}.variant{i}", out bool exists);
                    if (!exists)
                    {
                        message = RDString.Get($"editor.SetTheme.defaultVariant{i}");
                    }
                    child.text.text = message;
                    values[i] = message;
                }
            }
            UpdateGrid();
        }
    }
}
