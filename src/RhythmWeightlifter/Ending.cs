/*
 * Runs the end-of-game championship screen in two stages. ShowScoreboard merges the player's score
 * into the stored high scores, fills the score cells in rank order, records playerHighScoreRank,
 * and plays a timed DOTween sequence that drops the title, slides in the results, expands the
 * player's row and narrates the result. ShowReward then reads that rank to pick a Best, Good or
 * Bad ending, slides the scoreboard away and reveals the ending art and a three-line description
 * one line at a time. Both end by showing the down arrow.
 */
using DG.Tweening;
using RDTools;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace RhythmWeightlifter {
	public class Ending : MonoBehaviour {
		public RectTransform endingContainer;

		public RectTransform titleContainer;
		public Text titleText;

		public RectTransform resultsPanel;
		public ScoreEntryCell[] scoreEntryCells;
		public GameObject endingDownArrow;

		private Sequence highScoreSequence;

		public Image resultArt;
		public Text resultDescription;

		/// <summary>
		/// One-based place written by ShowScoreboard and read by ShowReward, so ShowScoreboard has
		/// to run first. If the player's entry does not land in a displayed cell, the value is left
		/// as it was.
		/// </summary>
		public int playerHighScoreRank;

		const float titleYStart = 30f;
		const float minTitleY = -73f;
		const float titleAndResultsYDistance = 30f;

		const float resultsPanelYStart = -173f;
		const float resultsPanelYEnd = -44f;

		public void ShowScoreboard(int playerScore) {
			// Copies the stored list so adding the player's entry leaves the static high scores
			// unchanged.
			List<ScoreEntry> scores = new(scnRhythmWeightlifter.highScores);

			ScoreEntry playerScoreEntry = default;
			playerScoreEntry.character = Character.Athlete;
			playerScoreEntry.score = playerScore;
			playerScoreEntry.initialsKey = "rhythmWeightlifter.initialsAthlete";
			scores.Add(playerScoreEntry);

			// OrderByDescending is a stable sort and the player was added last, so on a tied score
			// the player ranks below the stored entry.
			scores = scores.OrderByDescending(x => x.score).ToList();

			int i = 0;
			int p1Rank = 0;

			// Takes one entry per cell, so scores must hold at least as many entries as there are
			// cells.
			foreach (ScoreEntryCell scoreEntryCell in scoreEntryCells) {
				ScoreEntry score = scores[i];
				int place = i + 1;
				// The player is recognised by the Athlete character; p1Rank stays 0 if none is
				// found, which makes the first cell the highlighted one.
				bool isPlayer = score.character == Character.Athlete;

				scoreEntryCell.Setup(isPlayer, place, score);

				if (isPlayer) {
					p1Rank = i;
					playerHighScoreRank = place;
				}

				i++;
			}

			endingContainer.gameObject.SetActive(true);

			titleContainer.gameObject.SetActive(true);
			resultsPanel.gameObject.SetActive(true);

			endingDownArrow.gameObject.SetActive(false);

			resultArt.gameObject.SetActive(false);
			resultDescription.gameObject.SetActive(false);

			titleContainer.AnchorPosY(titleYStart);
			resultsPanel.AnchorPosY(resultsPanelYStart);

			ScoreEntryCell playerCell = scoreEntryCells[p1Rank];
			RectTransform playerCellRt = playerCell.background.rectTransform;

			// Built before the sequence starts; [ianScore] takes the top entry's score, which is
			// the player's own when they place first.
			string scoreboardNarration = RDString.Get("narration.rhythmWeightlifter." + (playerHighScoreRank == 1 ? "scoreboardWin" : "scoreboardLose")).Replace("[score]", playerScore.ToString()).Replace("[ianScore]", scores[0].score.ToString()).Replace("[place]", playerHighScoreRank.ToString());

			highScoreSequence = DOTween.Sequence()
				.PrependInterval(0.5f)
				.AppendCallback(delegate {
					RWPlaySound("sndChampionshipTitleFall");
				})
				.Append(titleContainer.DOAnchorPosY(minTitleY, 0.4f).SetEase(Ease.InQuad))
				.AppendCallback(delegate {
					Narration.Say(titleText.text, NarrationCategory.Notification);
					RWPlaySound("sndChampionshipTitleLand");
				})
				.Append(titleContainer.DOAnchorPosY(minTitleY + 10f, 0.2f).SetEase(Ease.OutQuad))
				.Append(titleContainer.DOAnchorPosY(minTitleY, 0.2f).SetEase(Ease.InQuad))
				.AppendCallback(delegate {
					RWPlaySound("sndChampionshipTitleLand", 0.25f, 0.98f);
				})
				.Append(titleContainer.DOAnchorPosY(minTitleY + 2f, 0.1f).SetEase(Ease.OutQuad))
				.Append(titleContainer.DOAnchorPosY(minTitleY, 0.1f).SetEase(Ease.InQuad))
				.AppendCallback(delegate {
					RWPlaySound("sndChampionshipTitleLand", 0.2f, 0.98f);
				})
				.AppendInterval(1.5f)
				.AppendCallback(delegate {
					RWPlaySound("sndChampionshipResultsEnter");
				})
				.Append(resultsPanel.DOAnchorPosY(resultsPanelYEnd, 1f).SetEase(Ease.OutQuart))
				.OnUpdate(delegate {
					float titleMax = resultsPanel.anchoredPosition.y + titleAndResultsYDistance;
					if (titleContainer.anchoredPosition.y < titleMax) {
						titleContainer.AnchorPosY(titleMax);
					}
				})
				.AppendCallback(delegate {
					Narration.Say(RDString.Get("narration.rhythmWeightlifter.scoreboard"), NarrationCategory.Description);
				})
				.AppendInterval(1f)
				.AppendCallback(delegate {
					RWPlaySound("sndChampionshipEntryExpand");
				})
				.Append(playerCellRt.DOSizeDelta(playerCellRt.sizeDelta.WithY(13f), 0.3f).SetEase(Ease.OutBack))
				.AppendCallback(delegate {
					playerCell.PlayBlink();
					RWPlaySound("sndChampionshipEntryBlink");
				})
				.Join(playerCell.foreground.DOFade(0f, 1.5f).SetEase(Ease.InQuad))
				.AppendCallback(delegate {
					Narration.Say(scoreboardNarration, NarrationCategory.Description);
				})
				.AppendInterval(3.5f)
				.AppendCallback(delegate {
					ShowDownArrow();
				});
		}

		public void ShowReward() {
			// Places 2 and 3 share the Good ending; any other rank, including 0, gives Bad.
			string keySuffix = playerHighScoreRank switch {
				1 => "Best",
				2 => "Good",
				3 => "Good",
				_ => "Bad",
			};

			string resultDescriptionString = RDString.Get("rhythmWeightlifter.endingResult" + keySuffix);
			resultDescription.font = RDString.GetAppropiateFontForString(resultDescriptionString);
			string[] lines = resultDescriptionString.Split('\n');

			resultDescription.gameObject.SetActive(true);
			resultDescription.text = "";

			resultArt.sprite = Resources.Load<Sprite>("RWL_ending_" + keySuffix);

			// The title and the results panel slide off opposite sides at the same time.
			DOTween.Sequence(titleContainer.DOAnchorPosX(-250f, 0.7f).SetEase(Ease.InCubic)
					.OnStart(delegate { RWPlaySound("sndChampionshipResultsExit"); }))
				.Join(resultsPanel.DOAnchorPosX(250f, 0.7f).SetEase(Ease.InCubic))
				.AppendCallback(delegate { endingDownArrow.SetActive(false); })
				.AppendInterval(2f)
				.AppendCallback(delegate {
					resultArt.gameObject.SetActive(true);
					RWPlaySound("sndChampionshipEnding" + keySuffix);
					Narration.Say(RDString.Get("narration.rhythmWeightlifter.ending" + keySuffix), NarrationCategory.Description);
				})
				.AppendCallback(delegate { Narration.Say(RDString.Get("narration.rhythmWeightlifter.endingTextPrefix"), NarrationCategory.Description); })
				.AppendInterval(2f)
				.AppendCallback(delegate {
					resultDescription.text = lines[0];
					RWPlaySound("sndChampionshipDialogue_0");
					Narration.Say(lines[0], NarrationCategory.Notification);
				})
				.AppendInterval(2f)
				.AppendCallback(delegate {
					// The text grows line by line; the last step shows the whole string, including
					// any lines past the third.
					resultDescription.text = lines[0] + "\n" + lines[1];
					RWPlaySound("sndChampionshipDialogue_1");
					Narration.Say(lines[1], NarrationCategory.Notification);
				})
				.AppendInterval(2f)
				.AppendCallback(delegate {
					resultDescription.text = resultDescriptionString;
					RWPlaySound("sndChampionshipDialogue_2");
					Narration.Say(lines[2], NarrationCategory.Notification);
				})
				.AppendCallback(delegate {
					ShowDownArrow();
				});
		}

		void ShowDownArrow() {
			// The guard keeps the continue prompt from replaying when both sequences reach this
			// call.
			if (endingDownArrow.activeSelf) return;
			endingDownArrow.SetActive(true);
			if (Narration.IsEnabled) {
				scrConductor.PlayImmediately("sndPressToContinue", 1f, RDUtils.GetMixerGroup("InterfaceSoundsParent"), 1f, 0f);
			}
		}

		AudioSource RWPlaySound(string sound, float volume = 1f, float pitch = 1f) {
			return scrConductor.PlayImmediately(sound, volume, RDUtils.GetMixerGroup("IanDesktop"), pitch);
		}
	}
}
