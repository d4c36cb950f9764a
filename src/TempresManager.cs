/*
 * Runs a tapping mini-game over a row of bars. Each tap lights the next bar and records its time.
 * From the third tap on, the gap since the previous tap must be longer than the gap before it.
 * Tapping the last bar wins, and the score is the time from the first tap to the last. A missed
 * tap either ends the game (freeplay) or fades the bars back and starts over. Once a game has
 * finished, Tap begins a hold-to-restart: Update completes it with Restart if the hold lasts long
 * enough, and starts RevertRestart if it is released early. The best score is the lowest time,
 * kept in Persistence.
 */
using System;
using System.Collections;
using DG.Tweening;
using RDLevelEditor;
using UnityEngine;
using UnityEngine.UI;

public class TempresManager : RDBase
{
[HideInInspector]
public scnIanDesktop ianDesktop;

[HideInInspector]
public bool initalized;

public bool freeplay;
public bool enableInput;
public Bar[] bars;
public Color defaultColor;
public Color succeededColor;
public Color firstSuccessColor;
public float barSpacing;

[Header("Start")]
public Vector2 startSize;
public float startScaleTime;
public AnimationCurve startScaleEase;

[Header("Tap")]
public Vector2 tapSize;
public float tapTime;
public AnimationCurve tapEase;

[Header("Failed")]
public float changeColorTime;
public AnimationCurve changeColorEase;

[Header("Succeeded all")]
public AnimationCurve firstSuccessEase;
public AnimationCurve freeplaySuccessEase;
public Vector2 succeededAllMinSize;
public Vector2 succeededAllMaxSize;
public float suceededAllTime;
public Text scoreText;
public Text bestText;

[Header("Restart")]
public float restartTime;
public float automaticRestartThreshold;
public AnimationCurve moveRestartEase;
public AnimationCurve scaleRestartEase;
public AnimationCurve colorRestartEase;
/// <summary>
/// Time.time of the tap that began the restart hold.
/// </summary>
private float tapButtonPressedTime;
private bool isRestarting;
private AudioSource restartSound;

[Header("Restart Completed")]
private int tapCount;
private bool currentGameHasFinished;
private bool exiting;
/// <summary>
/// Set when a dev override accepted a late tap; blocks saving a best score.
/// </summary>
private bool cheated;

private void Awake()
{
scrConductor.LoadSavedAudioSettings();
}

private void Start()
{
scoreText.text = string.Empty;
bestText.text = string.Empty;
PreInitializeBars();
initalized = true;
}

public void PreInitializeBars()
{
foreach (Bar bar in bars)
{
bar.PreInitialize();
}
}

public void InitializeBars()
{
foreach (Bar bar in bars)
{
bar.Initialize();
}
}

public void CancelAnimations()
{
foreach (Bar bar in bars)
{
bar.CancelAnimations();
}
}

private void Update()
{
if (isRestarting)
{
// For example, with restartTime 1 and threshold 0.8, holding for more than 0.8 seconds completes
// the restart.
if ((RDInput.anyPlayerIsPressed || Input.GetMouseButton(0))
&& Time.time - tapButtonPressedTime > restartTime * automaticRestartThreshold) {
Restart();
return;
}

// A release before that point animates the bars back over the time already held.
if (RDInput.anyPlayerRelease || Input.GetMouseButtonUp(0))
{
StartCoroutine(RevertRestart());
}
}
}

public void Restart()
{
isRestarting = false;
scoreText.text = string.Empty;
scoreText.gameObject.SetActive(false);
bestText.gameObject.SetActive(false);
currentGameHasFinished = false;
foreach (Bar bar in bars)
{
bar.SetColor(defaultColor, restartTime - automaticRestartThreshold, colorRestartEase);
}
tapCount = 0;
cheated = false;
}

public IEnumerator RevertRestart()
{
// Reverting takes as long as the hold did, so the bars return at the pace they moved.
float timeToGoBack = Time.time - tapButtonPressedTime;
// After a win or a freeplay miss, tapCount points at the bar with the longest interval. That
// interval is the reference the other bars are scaled against.
float maxTimeLength = bars[tapCount].tapTime - bars[tapCount - 1].tapTime;
CancelAnimations();
restartSound.DOFadeStop(timeToGoBack);
yield return null;
for (var i = 0; i < bars.Length; i++)
{
Bar bar = bars[i];

bar.AnimateAnchorY(true, timeToGoBack, scaleRestartEase);
// Bar 0 and bars past tapCount + 1 shrink to the minimum, bar tapCount grows to the maximum, and
// the rest get heights proportional to their intervals, matching the end-of-game layout.
if (i != tapCount)
{
if (i == 0 || i > tapCount + 1)
{
bar.Scale(succeededAllMinSize, timeToGoBack, scaleRestartEase);
}
else
{
ScaleBarRelativeToOthers(bar, maxTimeLength, timeToGoBack, scaleRestartEase);
}
}
else
{
bar.image.color = succeededColor;
bar.Scale(succeededAllMaxSize, timeToGoBack, scaleRestartEase);
}
}
}

public void Tap()
{
if (currentGameHasFinished)
{
// A tap after the game has finished starts the restart hold instead of playing.
restartSound = PlaySound("sndTempres_Restart", false);
tapButtonPressedTime = Time.time;
isRestarting = true;
for (var i=0; i<bars.Length; i++)
{
Bar bar = bars[i];
bar.AnimateAnchorY(false, restartTime, moveRestartEase);
// The bar at tapCount keeps its anchored position; the others slide to y = 0.
if (i != tapCount)
{
bar.MoveUsingAnchoredPosition(new Vector2(bar.rectTransform.anchoredPosition.x, 0f), restartTime, moveRestartEase);
}
bar.Scale(startSize, restartTime, scaleRestartEase);
}
return;
}

bool isInTime = tapCount <= 1 || Time.time - bars[tapCount - 1].tapTime > bars[tapCount - 1].tapTime - bars[tapCount - 2].tapTime;

// In dev builds, holding control accepts a late tap but marks the run as cheated.
if ((isDev && RDInput.controlIsPressed) || isInTime)
{
if (!isInTime)
{
cheated = true;
}
PlaySound($"sndTempres_Hit{tapCount}", true);
Bar bar = bars[tapCount];
bar.image.color = succeededColor;
bar.ScaleInstant(tapSize);
bar.Scale(startSize, tapTime, tapEase);
bar.tapTime = Time.time;
// The last bar ends the game before tapCount is advanced, so WinGame reads tapCount as the last
// index.
if (tapCount == bars.Length - 1) {
StartCoroutine(WinGame());
return;
}

tapCount++;
return;
}

PlaySound($"sndTempres_Fail{tapCount}", true);
// In freeplay a miss still records its time on the current bar and ends the game, with the bars
// showing the intervals reached.
if (freeplay) {
currentGameHasFinished = true;
enableInput = false;

bars[tapCount].tapTime = Time.time;
// The last accepted interval is the longest so far, since each must beat the previous one, so it
// serves as the maximum for scaling.
float length = bars[tapCount - 1].tapTime - bars[tapCount - 2].tapTime;

for (var i = 0; i < bars.Length; i++)
{
Bar bar = bars[i];

bar.AnimateAnchorY(true, suceededAllTime, freeplaySuccessEase);
if (i == 0 || i > tapCount)
{
bar.Scale(succeededAllMinSize, suceededAllTime, freeplaySuccessEase);
}
else if (i == tapCount - 1)
{
bar.Scale(succeededAllMaxSize, suceededAllTime, freeplaySuccessEase);
}
else {
ScaleBarRelativeToOthers(bar, length, suceededAllTime, freeplaySuccessEase);
}
}
StartCoroutine(ActivateTapButton(suceededAllTime));
// Moves back to the bar with the longest interval, which Tap and RevertRestart treat as the
// maximum bar.
tapCount--;
return;
}

// Outside freeplay, the bars tapped so far fade back and the run restarts from bar 0 once the fade
// ends.
enableInput = false;
for (var i = 0; i < tapCount; i++)
{
bars[i].SetColor(defaultColor, changeColorTime, changeColorEase);
}
StartCoroutine(ActivateTapButton(changeColorTime));
tapCount = 0;
}

private string FormatScore(float score)
{
return score.ToString("F3");
}

public IEnumerator WinGame()
{
enableInput = false;
currentGameHasFinished = true;
float maxTimeLength = bars[tapCount].tapTime - bars[tapCount - 1].tapTime;
yield return new WaitForSecondsRealtime(1f);
PlaySound("sndTempres_Win", false);

// Lower is better; a stored value of zero or less is treated as no best yet.
float bestScore = bars[tapCount].tapTime - bars[0].tapTime;
float oldBestScore = Persistence.GetTempresScore();
if(!cheated && (oldBestScore <= 0 || bestScore < oldBestScore))
{
Persistence.SetTempresScore(bestScore);
bestText.text = RDString.Get("tempres.newBest");
}
else
{
bestText.text = oldBestScore <= 0 ? "" : RDString.Get("tempres.hiScore").Replace("[score]", FormatScore(oldBestScore));
}
RDStringToUIText.Apply(bestText);
if (!freeplay) {
for (var i = 0; i < bars.Length; i++)
{
Bar bar = bars[i];
// The i / 20 delay staggers the bars by 0.05 seconds each.
bar.Scale(new Vector2(startSize.x, 0f), suceededAllTime / 2f, firstSuccessEase, i / 20f);
bar.SetColor(firstSuccessColor, 0.6f, changeColorEase);
}
if (ianDesktop)
{
ianDesktop.StartLoginAnimation();
}
}
else
{
for (var i = 0; i < bars.Length; i++)
{
Bar bar = bars[i];

bar.AnimateAnchorY(true, suceededAllTime, freeplaySuccessEase);
if (i == 0)
{
bar.Scale(succeededAllMinSize, suceededAllTime, freeplaySuccessEase);
}
else if (i == tapCount)
{
bar.Scale(succeededAllMaxSize, suceededAllTime, freeplaySuccessEase);
}
else
{
ScaleBarRelativeToOthers(bar, maxTimeLength, suceededAllTime, freeplaySuccessEase);
}
}
scoreText.text = FormatScore(bars[tapCount].tapTime - bars[0].tapTime);
scoreText.gameObject.SetActive(true);
bestText.gameObject.SetActive(true);

// Only freeplay re-enables input after the win animation.
yield return ActivateTapButton(suceededAllTime);
}
}

public void ScaleBarRelativeToOthers(Bar bar, float maxTimeLength, float duration, AnimationCurve ease)
{
// Ratio of this bar's interval to the longest one. For example, 0.9 / 1.5 = 0.6 puts the height at
// 60% between the minimum and maximum y; Mathf.Lerp clamps the ratio to 0..1.
float ratio = (bar.tapTime - bars[bar.index - 1].tapTime) / maxTimeLength;
float scaleY = Mathf.Lerp(succeededAllMinSize.y, succeededAllMaxSize.y, ratio);
Vector2 scale = new Vector2(succeededAllMaxSize.x, scaleY);
bar.Scale(scale, duration, ease);
}

public IEnumerator ActivateTapButton(float waitTime)
{
yield return new WaitForSecondsRealtime(waitTime);
// An exit in progress keeps input disabled.
if (!exiting)
{
enableInput = true;
}
}

private AudioSource PlaySound(string soundName, bool panByBarPosition = false)
{
// Pans from -0.3 to 0.3 across the row. With 8 bars and tapCount 0, (0 + 0.5) / 8 = 0.0625 gives
// -0.2625.
float pan = panByBarPosition ? Mathf.Lerp(-0.3f, 0.3f, (tapCount+0.5f)/bars.Length) : 0f;
return scrConductor.PlayImmediately(soundName, 1f, RDUtils.GetMixerGroup("IanDesktop"), 1f, pan);
}

public void ExitGame()
{
// Repeated calls do nothing after the first.
if (exiting) return;
exiting = true;
enableInput = false;
printe("exiting...");
scnBase.GoToLevelSelect();
}
}
