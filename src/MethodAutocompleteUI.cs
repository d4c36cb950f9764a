/*
 * Shows an autocomplete popup for custom method calls typed into an InputField. Search splits the
 * input into an optional scope prefix, a method name and any typed arguments. It collects void
 * methods of the level class, LevelBase, scrVfxControl and RDRoom through reflection, and caches
 * them per type in a static dictionary. It then builds one button per match, and each button fills
 * the field with a call template. Update moves a highlighted index with the arrow keys, and Return
 * clicks the highlighted button. DumpPublicCustomMethods reuses the same scopes and stringifying
 * to report methods marked with ListedMethod.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using RDLevelEditor;

public class MethodAutocompleteUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
	public RectTransform resultsContainer;
	public GameObject resultPrefab;

	public bool isHovering;
	int resultCount;

	int selectedResult;
	Button selectedButton;

	scnEditor editor => scnEditor.instance;

	void Awake() {
		resultPrefab.SetActive(false);
	}

	/// <summary>
	/// DeclaredOnly leaves out inherited methods, which is why the level scope searches both the
	/// level's own class and LevelBase.
	/// </summary>
	static BindingFlags scopeFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.InvokeMethod;
	static readonly Dictionary<string, Type> scopes = new Dictionary<string, Type> {
		["level"] = typeof(LevelBase),
		["vfx"] = typeof(scrVfxControl),
		["room"] = typeof(RDRoom)
	};

	/// <summary>
	/// Each entry holds the display type name and its default literal; a method with any parameter
	/// of another type is not listed.
	/// </summary>
	static readonly Dictionary<Type, string[]> supportedArgumentTypes = new Dictionary<Type, string[]> {
		[typeof(int)] = new[] { "int", "0" },
		[typeof(float)] = new[] { "float", "0" },
		[typeof(string)] = new[] { "string", "\"\"" },
		[typeof(bool)] = new[] { "bool", "false" }
	};

	/// <summary>
	/// For Foo(int count, string easeType) this gives "Foo(int count, string easeType)" with
	/// defaults "0, \"Linear\""; a method with no parameters gives "Foo()" and "". The method
	/// returns false at the first unsupported parameter.
	/// </summary>
	static bool StringifyMethod(MethodInfo methodInfo, out string stringified, out string defaultArgs) {
		stringified = null;
		defaultArgs = null;

		var parameters = methodInfo.GetParameters();
		var functionArgs = new List<string>();
		var functionDefaultArgs = new List<string>();

		foreach (var parameter in parameters) {
			var type = parameter.ParameterType;
			if (!supportedArgumentTypes.TryGetValue(type, out var supportedType)) {
				return false;
			}

			functionArgs.Add(string.Join(" ", supportedType[0], parameter.Name));
			functionDefaultArgs.Add(GetDefaultArg(parameter.Name, supportedType[0], supportedType[1]));
		}

		stringified = $"{methodInfo.Name}({string.Join(", ", functionArgs)})";
		defaultArgs = string.Join(", ", functionDefaultArgs);

		return true;
	}

	/// <summary>
	/// Chooses defaults by parameter name: a string named colorA gives "\"ffffff\"", and a float
	/// named alpha gives 1. A float named alphaX gets 0, because float names must match exactly.
	/// </summary>
	static string GetDefaultArg(string name, string type, string defaultVal) {
		if (type == "string") {
			if (name.StartsWith("ease")) {
				return "\"Linear\"";
			}

			if (name.StartsWith("color") || name.StartsWith("colHex")) {
				return "\"ffffff\"";
			}
		} else if (type == "float") {
			if (name == "scale" || name == "alpha" || name == "opacity") {
				return "1";
			}
		}

		return defaultVal;
	}

	public void ShowPopup() {
		if (gameObject.activeSelf) {
			return;
		}

		gameObject.SetActive(true);
	}

	public void HidePopup() {
		if (!gameObject.activeSelf) {
			return;
		}

		isHovering = false;
		gameObject.SetActive(false);
	}

	public void OnPointerEnter(PointerEventData data) {
		isHovering = true;
	}

	public void OnPointerExit(PointerEventData data) {
		isHovering = false;
	}

	/// <summary>
	/// The member order is the sort order of the list: Public first, then DevOnly, then ClassOnly.
	/// </summary>
	public enum CustomMethodVisibility {
		Public,
		DevOnly,
		ClassOnly
	}

	public class CachedMethodInfo {
		public string name;
		public string stringified;
		public string key;
		public string args;
		public CustomMethodVisibility visibility;
	}

	/// <summary>
	/// The cache is filled once per type and shared by all instances, so the isDev filter and the
	/// keys that were in place on that first fill stay in effect.
	/// </summary>
	static readonly Dictionary<Type, List<CachedMethodInfo>> methodInfoCache = new Dictionary<Type, List<CachedMethodInfo>>();
	public void Search(InputField inputField, string inputString) {
		if (inputField.text.Length < 1 || !inputField.isFocused) {
			HidePopup();
			return;
		}

		var classType = typeof(LevelBase);
		// When the level's customClass parses as a Level value, methods come from that level's
		// type; otherwise they come from LevelBase alone.
		if (Enum.TryParse(editor.levelSettings.customClass, out Level targetLevel)) {
			classType = LevelSelector.GetLevelTypeFromEnum(targetLevel);
		}

		foreach (Transform child in resultsContainer) {
			Destroy(child.gameObject);
		}

		// Tracing "vfx.Shake(1,": method is ["vfx.Shake", "1,"], so prefix is "vfx" and methodName
		// is "Shake". Since method[1] has more than one character, its last character is dropped
		// and the rest is split into ["1"], which counts as typing arguments. "Shake(" and
		// "Shake(x" do not count.
		var method = inputString.Split('(');
		if (method.Length > 2) {
			HidePopup();
			return;
		}

		var parts = method[0].Split('.');
		if (parts.Length > 2) {
			HidePopup();
			return;
		}

		var methodName = parts[parts.Length - 1];
		var prefix = parts.Length == 2 ? parts[0] : null;

		var isTypingArguments = method.Length == 2 && method[1].Length > 1;
		var typedArgs = isTypingArguments ? method[1].Substring(0, method[1].Length - 1).Split(',') : new string[0];
		isTypingArguments = typedArgs.Length != 0;

		resultCount = 0;
		foreach (var scope in scopes) {
			// A scope passes when its name contains the prefix, so "ro" matches room. An empty
			// prefix, as in ".Foo", lets every scope through.
			if (prefix != null && prefix.Length > 0 && !scope.Key.Contains(prefix)) {
				continue;
			}

			// With no prefix, typing part of a scope name, such as "vf", lists every method of
			// that scope.
			var showAll = prefix == null && scope.Key.Contains(methodName);
			var isLevelScope = scope.Key == "level";

			var scopeTypes = new List<Type> { scope.Value };
			// The level's own class is inserted first, so its methods are listed before
			// LevelBase's.
			if (isLevelScope && classType != scope.Value) {
				scopeTypes.Insert(0, classType);
			}

			foreach (var scopeType in scopeTypes) {
				if (!methodInfoCache.ContainsKey(scopeType)) {
					var methodInfos = scopeType.GetMethods(scopeFlags);
					var cachedInfos = new List<CachedMethodInfo>();
					foreach (var methodInfo in methodInfos) {
						if (methodInfo.ReturnType != typeof(void)) {
							continue;
						}

						var customAttribute = methodInfo.GetCustomAttribute<ListedMethodAttribute>();
						// Outside dev builds, only methods carrying ListedMethodAttribute are
						// cached.
						if (!RDBase.isDev && customAttribute == null) {
							continue;
						}

						if (!StringifyMethod(methodInfo, out var stringified, out var args)) {
							continue;
						}

						// A localization key exists only when the attribute asks for a
						// description, and it is later passed to UpdateMethodDesc.
						var key = customAttribute != null && customAttribute.showDescription ? $"customMethod.{scope.Key}.{methodInfo.Name}" : null;
						// A method counts as class-only when it is found in a level subclass but
						// LevelBase declares no public instance method with that name.
						var isClassSpecific = isLevelScope && scope.Value.GetMethod(methodInfo.Name, scopeFlags) == null;
						cachedInfos.Add(new CachedMethodInfo {
							name = methodInfo.Name,
							stringified = stringified,
							key = key,
							args = args,
							visibility = isClassSpecific ? CustomMethodVisibility.ClassOnly : customAttribute == null ? CustomMethodVisibility.DevOnly : CustomMethodVisibility.Public
						});
					}
					cachedInfos = cachedInfos.OrderBy(x => (int) x.visibility).ThenBy(x => x.name, StringComparer.OrdinalIgnoreCase).ToList();
					methodInfoCache.Add(scopeType, cachedInfos);
				}

				foreach (var info in methodInfoCache[scopeType]) {
					if (showAll || info.name.Contains(methodName, StringComparison.CurrentCultureIgnoreCase)) {
						var result = Instantiate(resultPrefab, resultsContainer);
						var text = result.GetComponentInChildren<Text>();
						var button = result.GetComponentInChildren<Button>();
						result.SetActive(true);
						// Public and dev-only level methods appear bare, and every other entry
						// gets its scope name in front, as in "vfx.Shake(int x)" or "level.Foo()".
						text.text = ((scope.Key == "level" && info.visibility != CustomMethodVisibility.ClassOnly) ? info.stringified : String.Join('.', scope.Key, info.stringified));
						// Dev-only entries are drawn dark red, class-only entries dark blue, and
						// public entries black.
						text.color = (info.visibility == CustomMethodVisibility.DevOnly ? new Color(0.5f, 0f, 0f) : info.visibility == CustomMethodVisibility.ClassOnly ? new Color(0f, 0f, 0.5f) : Color.black);
						button.onClick.AddListener(() => {
							// While arguments are being typed, clicking does nothing, so those
							// arguments are not overwritten.
							if (isTypingArguments) {
								return;
							}

							// Room methods are inserted with "room1." rather than the scope name,
							// and level methods get "level." only when they are class-only.
							var prefix = (scope.Key == "level" ? (info.visibility == CustomMethodVisibility.ClassOnly ? "level." : "") : (scope.Key == "room" ? "room1." : scope.Key + "."));

							inputField.text = prefix + info.name + '(' + info.args + ')';
							inputField.Select();
							inputField.MoveTextEnd(false);
							//caret one place to the left, since that's probably the best place to put it lol
							//moveTextend false does NOT move the caret properly
							//however, changing `shift` to true DOES move the caret properly, no idea why
							inputField.caretPosition = inputField.text.Length - 1;
							InspectorPanel_CallCustomMethod.UpdateMethodDesc(info.name, info.key);
						});
						resultCount++;
					}
				}
			}
		}

		if (resultCount < 1) {
			HidePopup();
			return;
		}

		var rectTransform = GetComponent<RectTransform>();
		// Aligns the popup with the input field's height, then moves it down by 17 units.
		rectTransform.position = rectTransform.position.WithY(inputField.transform.position.y);
		rectTransform.anchoredPosition = rectTransform.anchoredPosition.WithY(rectTransform.anchoredPosition.y - 17);

		// Each row takes 16 units plus 4 of padding: 3 results give 52. The popup is capped at
		// 100, so from 7 results on (116) the container is taller than the popup.
		var containerHeight = resultCount * 16 + 4;
		resultsContainer.sizeDelta = new Vector2(resultsContainer.sizeDelta.x, containerHeight); //probs an easier way to calculate, this works ok tho
		var rectHeight = Mathf.Min(containerHeight, 100);
		rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, rectHeight);
		selectedResult = 0;
		ShowPopup();
	}

	void Update() {
		// The arrow keys only change the index; UpdateSelection clamps it to the range of the
		// results.
		if (Input.GetKeyDown(KeyCode.DownArrow)) {
			selectedResult++;
		}
		if (Input.GetKeyDown(KeyCode.UpArrow)) {
			selectedResult--;
		}
		if (Input.GetKeyDown(KeyCode.Return)) {
			resultsContainer.transform.GetChild(selectedResult).GetComponent<Button>().onClick.Invoke();
		}
		UpdateSelection();
	}

	void UpdateSelection() {
		if (resultCount < 1) {
			return;
		}

		// Clamps the index: with 5 results, 7 becomes 4 and -1 becomes 0.
		selectedResult = Math.Max(0, Math.Min(selectedResult, resultCount - 1));

		if (selectedButton != null) {
			// The previous highlight is reset to clear before the new button is coloured with its
			// selected colour.
			selectedButton.SetNormalColor(Color.clear);
		}

		selectedButton = resultsContainer.GetChild(selectedResult).GetComponent<Button>();
		selectedButton.SetNormalColor(selectedButton.colors.selectedColor);
	}

	//the game needs to be running for this to work properly (i expect)
	public static void DumpPublicCustomMethods(bool justPrintErrors = false) {
		if (!Application.isPlaying) {
			print("The game must be running to do this!");
			return;
		}

		var invalidMethods = new List<string>();
		var undocumentedMethods = new List<string>();
		var documentedMethods = new List<string>();
		var validCount = 0;

		foreach (var scope in scopes) {
			// Only the base scope types are checked, not level subclasses. A listed method is
			// invalid when it returns a value or has a parameter of an unsupported type.
			foreach (var methodInfo in scope.Value.GetMethods(scopeFlags)) {
				var methodName = scope.Key + "." + methodInfo.Name;
				var customAttribute = methodInfo.GetCustomAttribute<ListedMethodAttribute>();
				if (customAttribute == null) {
					continue;
				}

				if (methodInfo.ReturnType != typeof(void) || !StringifyMethod(methodInfo, out var stringified, out var args)) {
					invalidMethods.Add(methodName);
					continue;
				}

				validCount++;
				// A method without a key counts as documented when showDescription is false,
				// because it needs no key.
				RDString.GetWithCheck($"customMethod.{methodName}", out var exists);
				if (!exists && customAttribute.showDescription) {
					undocumentedMethods.Add(methodName);
				} else {
					documentedMethods.Add(methodName);
				}
			}
		}

		// This mode only logs warnings, for invalid methods and for missing keys, and skips the
		// full report.
		if (justPrintErrors) {
			foreach (var method in invalidMethods) {
				Debug.LogWarning($"<b>[CUSTOM METHOD]</b> Public custom method <b>{method}</b> is invalid and will not be listed.");
			}
			if (undocumentedMethods.Count > 0) {
				Debug.LogWarning($"<b>[CUSTOM METHODS]</b> {undocumentedMethods.Count} public custom method(s) below have no localization key yet! " +
				$"Add them to the localization sheet, or use [ListedMethod(false)] to disable their description.\n" +
				$"{string.Join("\n", undocumentedMethods.Select(x => $"customMethod.{x}"))}\n");
			}
			return;
		}

		// The report is printed as one message whose first line holds the total count.
		var lines = new List<string> {
			$"<b>Total methods: {validCount}</b> (click for details!)",
			"",
		};
		if (invalidMethods.Count > 0) {
			invalidMethods.Sort();
			lines.Add($"<b>!!! These methods are BROKEN and DO NOT APPEAR !!!</b>");
			foreach (var method in invalidMethods) {
				lines.Add(method ?? "");
			}
			lines.Add("");
		}
		if (undocumentedMethods.Count > 0) {
			undocumentedMethods.Sort();
			lines.Add($"<b>> {undocumentedMethods.Count} methods missing localization key:</b>");
			foreach (var method in undocumentedMethods) {
				lines.Add("customMethod." + method);
			}
			lines.Add("");
		}

		documentedMethods.Sort();
		lines.Add($"<b>> {documentedMethods.Count} methods configured and localized:</b>");
		foreach (var method in documentedMethods) {
			lines.Add("customMethod." + method);
		}

		lines.Add("\n==========");
		print(string.Join("\n", lines));
	}
}
