using System.Globalization;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// An editor input field that will not keep a value it cannot hold: when editing ends on an invalid text
// (not a number, in the culture the editor parses with, in a number field; empty unless the field is nullable)
// the text the edit started from comes back.
public class RDInputField : InputField
{
	public bool isNullableField;
	string textBeforeEdit = "";

	protected override void Awake()
	{
		base.Awake();
		onEndEdit.AddListener(s =>
		{
			if (IsInvalid(s)) text = textBeforeEdit;
		});
	}

	public override void OnSelect(BaseEventData eventData)
	{
		textBeforeEdit = text;
		base.OnSelect(eventData);
	}

	protected virtual bool IsInvalid(string str)
	{
		bool integer = contentType == ContentType.IntegerNumber, number = integer || contentType == ContentType.DecimalNumber;
		if (string.IsNullOrWhiteSpace(str)) return number && !isNullableField;
		if (integer) return !int.TryParse(str, NumberStyles.Integer, CultureInfo.CurrentCulture, out _);
		return number && !float.TryParse(str, NumberStyles.Float, CultureInfo.CurrentCulture, out _);
	}
}
