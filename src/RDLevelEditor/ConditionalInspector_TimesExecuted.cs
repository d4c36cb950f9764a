/*
 * Edits the maximum run count of a times-executed conditional as text and parses it back to an
 * integer on save.
 */
using UnityEngine.UI;

namespace RDLevelEditor;

public class ConditionalInspector_TimesExecuted : ConditionalInspector
{
    public InputField timesExecutedMaxTimes;

    private void OnEnable()
    {
        // Listeners are removed before resetting to "0" so the reset pushes no update, and
        // repeated enables never stack handlers.
        timesExecutedMaxTimes.onValueChanged.RemoveAllListeners();
        timesExecutedMaxTimes.text = "0";
        timesExecutedMaxTimes.onValueChanged.AddListener(delegate
        {
            editor.conditionalsPanel.UpdateConditional();
        });
    }

    public override void UpdateData(Conditional rawConditional)
    {
        var conditional_TimesExecuted = (Conditional_TimesExecuted)rawConditional;
        timesExecutedMaxTimes.text = conditional_TimesExecuted.maxTimes.ToString();
    }

    public override Conditional Save(int id)
    {
        // Text that does not parse as an integer, including empty text, is saved as 0.
        return new Conditional_TimesExecuted(id)
        {
            maxTimes = int.TryParse(timesExecutedMaxTimes.text, out var parsedMaxTimes) ? parsedMaxTimes : 0
        };
    }
}
