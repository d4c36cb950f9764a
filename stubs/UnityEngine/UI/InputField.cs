// Stand-in for UnityEngine.UI.InputField: text with limit and validation, caret and selection, focus through the event system, typed keys from Event.current.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class InputField : Selectable, IPointerClickHandler
	{
		public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
		public enum InputType { Standard, AutoCorrect, Password }
		public enum CharacterValidation { None, Integer, Decimal, Alphanumeric, Name, EmailAddress }
		public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }

		public delegate char OnValidateInput(string text, int charIndex, char addedChar);

		[Serializable] public class SubmitEvent : UnityEvent<string> { }
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }

		[SerializeField] Text m_TextComponent;
		[SerializeField] Graphic m_Placeholder;
		[SerializeField] ContentType m_ContentType;
		[SerializeField] InputType m_InputType;
		[SerializeField] LineType m_LineType;
		[SerializeField] CharacterValidation m_CharacterValidation;
		[SerializeField] int m_CharacterLimit;
		[SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
		[SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
		[SerializeField] string m_Text = "";
		OnValidateInput m_OnValidateInput;
		int anchorPos, focusPos;
		bool allowInput, activateNextUpdate, canceled;
		string originalText = "";

		public Text textComponent { get => m_TextComponent; set { m_TextComponent = value; UpdateLabel(); } }
		public Graphic placeholder { get => m_Placeholder; set { m_Placeholder = value; UpdateLabel(); } }
		public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
		public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
		public OnValidateInput onValidateInput { get => m_OnValidateInput; set => m_OnValidateInput = value; }
		public int characterLimit { get => m_CharacterLimit; set => m_CharacterLimit = Math.Max(0, value); }
		public bool isFocused => allowInput;

		public LineType lineType
		{
			get => m_LineType;
			set
			{
				m_LineType = value;
				if (value != LineType.SingleLine && m_ContentType != ContentType.Standard && m_ContentType != ContentType.Autocorrected) m_ContentType = ContentType.Custom;
			}
		}

		// A content type stands for a line type, input type and validation.
		public ContentType contentType
		{
			get => m_ContentType;
			set
			{
				m_ContentType = value;
				if (value == ContentType.Custom) return;
				m_InputType = value == ContentType.Password || value == ContentType.Pin ? InputType.Password : value == ContentType.Autocorrected ? InputType.AutoCorrect : InputType.Standard;
				m_CharacterValidation = value switch
				{
					ContentType.IntegerNumber or ContentType.Pin => CharacterValidation.Integer,
					ContentType.DecimalNumber => CharacterValidation.Decimal,
					ContentType.Alphanumeric => CharacterValidation.Alphanumeric,
					ContentType.Name => CharacterValidation.Name,
					ContentType.EmailAddress => CharacterValidation.EmailAddress,
					_ => CharacterValidation.None,
				};
				if (value != ContentType.Standard && value != ContentType.Autocorrected) m_LineType = LineType.SingleLine;
			}
		}

		// Text set from code goes through the same line, validation and length rules as typed text.
		public string text
		{
			get => m_Text;
			set
			{
				value = (value ?? "").Replace("\0", "");
				if (m_LineType == LineType.SingleLine) value = value.Replace("\n", "").Replace("\t", "");
				if (value == m_Text) return;
				string result;
				if (m_OnValidateInput != null || m_CharacterValidation != CharacterValidation.None)
				{
					OnValidateInput validate = m_OnValidateInput ?? Validate;
					result = "";
					foreach (char ch in value)
					{
						if (m_CharacterLimit > 0 && result.Length >= m_CharacterLimit) break;
						char c = validate(result, result.Length, ch);
						if (c != 0) result += c;
					}
				}
				else result = m_CharacterLimit > 0 && value.Length > m_CharacterLimit ? value.Substring(0, m_CharacterLimit) : value;
				bool changed = result != m_Text;
				m_Text = result;
				anchorPos = Math.Min(anchorPos, m_Text.Length);
				focusPos = Math.Min(focusPos, m_Text.Length);
				if (changed) m_OnValueChanged.Invoke(m_Text);
				UpdateLabel();
			}
		}

		public int caretPosition { get => focusPos; set => anchorPos = focusPos = Mathf.Clamp(value, 0, m_Text.Length); }
		public int selectionAnchorPosition { get => anchorPos; set => anchorPos = Mathf.Clamp(value, 0, m_Text.Length); }

		public void MoveTextEnd(bool shift) { focusPos = m_Text.Length; if (!shift) anchorPos = focusPos; }

		// The label shows the text (hidden for passwords); the placeholder shows while there is none.
		void UpdateLabel()
		{
			if (m_TextComponent != null) m_TextComponent.text = m_InputType == InputType.Password ? new string('*', m_Text.Length) : m_Text;
			if (m_Placeholder != null) m_Placeholder.enabled = m_Text.Length == 0;
		}

		// Focus comes in the next LateUpdate, as in Unity.
		public void ActivateInputField()
		{
			if (m_TextComponent == null || !IsActive()) return;
			activateNextUpdate = true;
		}

		void ActivateNow()
		{
			EventSystem es = EventSystem.current;
			if (es != null && es.currentSelectedGameObject != gameObject) es.SetSelectedGameObject(gameObject);
			allowInput = true;
			originalText = m_Text;
			canceled = false;
			anchorPos = 0;
			focusPos = m_Text.Length;
			UpdateLabel();
		}

		// Losing focus ends the edit: a cancel (Escape) puts the text back; onEndEdit gets the final text.
		public void DeactivateInputField()
		{
			if (!allowInput) return;
			allowInput = false;
			if (canceled) text = originalText;
			anchorPos = focusPos;
			m_OnEndEdit.Invoke(m_Text);
			UpdateLabel();
		}

		protected override void OnDisable() { DeactivateInputField(); base.OnDisable(); }

		public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); ActivateInputField(); }
		public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }

		/// <summary>
		/// A click only asks for focus; the caret is not put at the pointer, whereas Unity places
		/// it at the pressed character.
		/// </summary>
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField();
		}

		protected virtual void LateUpdate()
		{
			if (activateNextUpdate)
			{
				activateNextUpdate = false;
				if (!isFocused) { ActivateNow(); return; }
			}
			if (!isFocused) return;
			// Only Event.current is read, so at most one key press is handled per frame, while
			// Unity works through every queued event with Event.PopEvent.
			Event e = Event.current;
			if (e != null && e.type == EventType.KeyDown) ProcessEvent(e);
		}

		// Handles one key press while focused: editing keys, Enter / Escape, or a typed character.
		public void ProcessEvent(Event e)
		{
			switch (e.keyCode)
			{
				case KeyCode.Backspace: if (anchorPos == focusPos && focusPos > 0) anchorPos = focusPos - 1; DeleteSelection(true); return;
				case KeyCode.Delete: if (anchorPos == focusPos && focusPos < m_Text.Length) anchorPos = focusPos + 1; DeleteSelection(true); return;
				case KeyCode.Home: caretPosition = 0; return;
				case KeyCode.End: MoveTextEnd(false); return;
				// The arrow keys here ignore Shift and Control and only move or collapse the
				// caret. Unity extends the selection with Shift and moves by words with Control.
				// Shortcuts such as select all, copy, cut and paste do nothing in this stub.
				case KeyCode.LeftArrow: caretPosition = anchorPos != focusPos ? Math.Min(anchorPos, focusPos) : focusPos - 1; return;
				case KeyCode.RightArrow: caretPosition = anchorPos != focusPos ? Math.Max(anchorPos, focusPos) : focusPos + 1; return;
				case KeyCode.Escape: canceled = true; DeactivateInputField(); return;
				case KeyCode.Return:
				case KeyCode.KeypadEnter:
					if (m_LineType != LineType.MultiLineNewline) { DeactivateInputField(); return; }
					Append('\n');
					return;
			}
			if (e.character != 0 && (e.character != '\n' || m_LineType != LineType.SingleLine)) Append(e.character);
		}

		protected virtual void Append(char input)
		{
			int at = Math.Min(anchorPos, focusPos);
			if (m_OnValidateInput != null) input = m_OnValidateInput(m_Text, at, input);
			else if (m_CharacterValidation != CharacterValidation.None) input = Validate(m_Text, at, input);
			if (input == 0) return;
			DeleteSelection(false);
			if (m_CharacterLimit > 0 && m_Text.Length >= m_CharacterLimit) { m_OnValueChanged.Invoke(m_Text); return; }
			m_Text = m_Text.Insert(focusPos, input.ToString());
			anchorPos = ++focusPos;
			m_OnValueChanged.Invoke(m_Text);
			UpdateLabel();
		}

		void DeleteSelection(bool sendCallback)
		{
			if (anchorPos == focusPos) return;
			int from = Math.Min(anchorPos, focusPos);
			m_Text = m_Text.Remove(from, Math.Abs(anchorPos - focusPos));
			anchorPos = focusPos = from;
			if (sendCallback) m_OnValueChanged.Invoke(m_Text);
			UpdateLabel();
		}

		// The built-in validations: returns the character to insert at pos, or 0 to refuse it.
		protected char Validate(string text, int pos, char ch)
		{
			switch (m_CharacterValidation)
			{
				case CharacterValidation.Integer:
				case CharacterValidation.Decimal:
					if (ch >= '0' && ch <= '9') return pos == 0 && text.StartsWith("-") ? '\0' : ch;
					if (ch == '-') return pos == 0 && !text.StartsWith("-") ? ch : '\0';
					if ((ch == '.' || ch == ',') && m_CharacterValidation == CharacterValidation.Decimal) return text.IndexOfAny(new[] { '.', ',' }) < 0 ? ch : '\0';
					return '\0';
				case CharacterValidation.Alphanumeric:
					return char.IsLetterOrDigit(ch) && ch < 128 ? ch : '\0';
				case CharacterValidation.Name:
					if (char.IsLetter(ch)) return pos == 0 || text[pos - 1] == ' ' ? char.ToUpperInvariant(ch) : char.ToLowerInvariant(ch);
					if (ch == ' ' || ch == '\'') return pos > 0 && text[pos - 1] != ' ' && text[pos - 1] != '\'' ? ch : '\0';
					return '\0';
				case CharacterValidation.EmailAddress:
					if (ch == '@') return text.IndexOf('@') < 0 ? ch : '\0';
					if (ch == '.') return pos > 0 && text[pos - 1] != '.' ? ch : '\0';
					return char.IsLetterOrDigit(ch) && ch < 128 || "!#$%&'*+-/=?^_`{|}~".IndexOf(ch) >= 0 ? ch : '\0';
			}
			return ch;
		}
	}
}
