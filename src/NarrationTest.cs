/*
 * Test scene that speaks values edited in the Inspector while it runs, plus two methods that speak
 * a string directly through UAP_AccessibilityManager. Start turns accessibility on, pauses it and
 * snapshots the watched fields; each Update compares fields against that snapshot, speaks on a
 * change, then refreshes the snapshot.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class NarrationTest : scnBase
{
    [Header("Settings")]
    public int speechRate;

    [Header("Say on change")]
    public int sayInt;
    int lastSayInt;

    public float sayFloat;
    float lastSayFloat;

    public string sayString;
    string lastSayString;

    public string sayStringInterruptable;
    string lastSayStringInterruptable;

    public ElementType elementType;
    ElementType lastElementType;
    public int elementItemsNumber;
    int lastElementItemsNumber;

    public static UAP_AudioQueue audioQueue;

    void Start()
    {
        UAP_AccessibilityManager.EnableAccessibility(true, true);
        UAP_AccessibilityManager.PauseAccessibility(true, false);
        // Taking the snapshot here keeps the first Update from speaking values that were already
        // set before play began.
        lastSayInt = sayInt;
        lastSayFloat = sayFloat;
        lastSayString = sayString;
        lastElementType = elementType;
        lastElementItemsNumber = elementItemsNumber;
    }

    void Update()
    {
        lastSayInt = sayInt;
        lastSayFloat = sayFloat;

        if (lastSayString != sayString)
        {
            Narration.Say(sayString, NarrationCategory.Notification);
        }
        lastSayString = sayString;
        
        // A change to either the element type or its item count speaks sayString along with the
        // type and the count as text, e.g. a count of 4 is passed as "4".
        if (lastElementType != elementType || elementItemsNumber != lastElementItemsNumber)
        {
            Narration.Say(sayString, NarrationCategory.Notification, -1, -1, elementType, elementItemsNumber.ToString());
        }
        lastElementType = elementType;
        lastElementItemsNumber = elementItemsNumber;
    }

    /// <summary>
    /// Identical to Interruptable except for the text spoken and the second Say argument, which is
    /// false here.
    /// </summary>
    public void Uninterruptable()
    {
        UAP_AccessibilityManager.Say(sayString, false, true, UAP_AudioQueue.EInterrupt.Nothing | UAP_AudioQueue.EInterrupt.Navigation | UAP_AudioQueue.EInterrupt.All | UAP_AudioQueue.EInterrupt.Narration | UAP_AudioQueue.EInterrupt.Notification | UAP_AudioQueue.EInterrupt.Instructions);
    }

    public void Interruptable()
    {
        UAP_AccessibilityManager.Say(sayStringInterruptable, true, true, UAP_AudioQueue.EInterrupt.Nothing | UAP_AudioQueue.EInterrupt.Navigation | UAP_AudioQueue.EInterrupt.All | UAP_AudioQueue.EInterrupt.Narration | UAP_AudioQueue.EInterrupt.Notification | UAP_AudioQueue.EInterrupt.Instructions);
    }
}
