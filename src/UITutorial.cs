/*
 * Runs the tutorial overlays. It listens to game-process and tutorial-step events from the
 * ResourceManager singleton and to letter events from the game field, then picks the CanvasGroup
 * overlay that fits the stored tutorial step and fades it in after a delay. Counted letter matches
 * move the stored step forward. Before each overlay is shown, HideAllTutorial starts fading out
 * whatever is open. Overlays shown during play clear gameField.IsNewLineUp while open and set it
 * again when hidden. countMatchLetter is shared by every counted step and is reset to 0 whenever
 * one of them advances.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace net.priririx.words {
	public class UITutorial : MonoBehaviour {
		[SerializeField]
		GameField gameField;

		[Header("UI")]
		[SerializeField]
		CanvasGroup tSelectLevel;

		[SerializeField]
		CanvasGroup tASelectLevel;

		[SerializeField]
		CanvasGroup tCardLevel;

		[SerializeField]
		CanvasGroup tActiveGame;

		[SerializeField]
		CanvasGroup tActiveGameMask;

		[SerializeField]
		CanvasGroup tActiveGameStep1;

		[SerializeField]
		CanvasGroup tActiveGameHand;

		[SerializeField]
		Text activeGameText;

		[SerializeField]
		CanvasGroup tScoreUp;

		[SerializeField]
		CanvasGroup tGift;

		[SerializeField]
		CanvasGroup tDoubleMoney;

		[SerializeField]
		CanvasGroup tRockBunch;

		[SerializeField]
		CanvasGroup tChestBunch;

		[SerializeField]
		CanvasGroup tEnergy_1;

		[SerializeField]
		CanvasGroup tShopMoney;

		[SerializeField]
		CanvasGroup tEnergy_2;

		[SerializeField]
		CanvasGroup tFreezeTime_1;

		[SerializeField]
		CanvasGroup tFreezeTime_2;

		[SerializeField]
		CanvasGroup tFreezeTime_3;

		[SerializeField]
		CanvasGroup tCastTopLetter_1;

		[SerializeField]
		CanvasGroup tCastTopLetter_2;

		[SerializeField]
		CanvasGroup tCastTopLetter_3;

		ResourceManager _resourceManager{
			get { return ResourceManager.Instance; }
		}

		/// <summary>
		/// Counts letter matches within the current counted step. Each branch that advances the
		/// step resets it to 0, and so does pausing during ActiveGame, so the next counted step
		/// starts from zero.
		/// </summary>
		private int countMatchLetter;

		private void OnEnable() {
			_resourceManager.OnChangeTutorialStep += Tutorial_ChangeTutorialStep;
			_resourceManager.OnChangeGameProcess += ResourceManager_OnChangeGameProcess;
			gameField.OnMatchingLetter += GameField_OnMatchingLetter;
			gameField.OnSetStaticPos += GameField_OnSetStaticPos;
			gameField.OnDragStart += GameField_OnDragStart;
		}

		private void OnDisable() {
			// The ResourceManager singleton may no longer exist when this component is disabled,
			// so its handlers are removed only while it does. gameField is a serialized reference
			// and is always unsubscribed.
			if (!ResourceManager.IsNull) {
				_resourceManager.OnChangeTutorialStep -= Tutorial_ChangeTutorialStep;
				_resourceManager.OnChangeGameProcess -= ResourceManager_OnChangeGameProcess;
			}
			gameField.OnMatchingLetter -= GameField_OnMatchingLetter;
			gameField.OnSetStaticPos -= GameField_OnSetStaticPos;
			gameField.OnDragStart -= GameField_OnDragStart;
		}

		/// <summary>
		/// Fades out the pointing hand on a drag. Once the fade completes and the hand is
		/// deactivated, the activeSelf check makes later drags do nothing.
		/// </summary>
		private void GameField_OnDragStart(MotionLetterElement letter) {
			if (tActiveGameHand.gameObject.activeSelf) {
				tActiveGameHand.DOFade(0, 0.3f).OnComplete(() => {tActiveGameHand.gameObject.SetActive(false);});
			}
		}

		/// <summary>
		/// Every step change first hides whatever overlay is open. ScoreUp is checked against the
		/// stored step rather than the argument, and it hides again so it can replace an overlay shown just
		/// above it.
		/// </summary>
		private void Tutorial_ChangeTutorialStep(TutorialStep step) {
			HideAllTutorial();
			// These two steps are set by counted matches during play rather than by a screen
			// change, so their overlays are shown straight from the step event.
			if (step == TutorialStep.FreezeTimeBooster_3) {
				AnimShowTutorialWindow(tFreezeTime_3);
			}
			if (step == TutorialStep.CastTopLetterBooster_3) {
				AnimShowTutorialWindow(tCastTopLetter_3);
			}
			if (_resourceManager.Process == GameProcess.Active && _resourceManager.StepTutorial == TutorialStep.ScoreUp) {
				HideAllTutorial();
				AnimShowTutorialWindow(tScoreUp);
			}
		}

		/// <summary>
		/// Chooses an overlay for the screen just entered, based on the stored step. Every branch
		/// except Pause also requires IsNeedShowTutorial.
		/// </summary>
		private void ResourceManager_OnChangeGameProcess(GameProcess process) {
			if (process == GameProcess.Map) {
				if (_resourceManager.IsNeedShowTutorial && _resourceManager.StepTutorial == TutorialStep.SelectLevel) {
					HideAllTutorial();
					AnimShowTutorialWindow(tSelectLevel);
					AnimShowTutorialWindow(tASelectLevel);
				}
				if (_resourceManager.IsNeedShowTutorial && _resourceManager.StepTutorial == TutorialStep.Gift) {
					HideAllTutorial();
					AnimShowTutorialWindow(tGift);
				}
			}
			else if (process == GameProcess.CardWord) {
				if (_resourceManager.IsNeedShowTutorial && _resourceManager.StepTutorial == TutorialStep.CardLevel) {
					HideAllTutorial();
					AnimShowTutorialWindow(tCardLevel);
				}
			}
			else if (process == GameProcess.Active) {
				if (_resourceManager.IsNeedShowTutorial) {
					if (_resourceManager.StepTutorial == TutorialStep.ActiveGame) {
						// The ActiveGame overlay has layers. The step text and the hand start
						// fully visible, and the mask fades in over 0.3 s. HideAllTutorial does
						// not touch these layers; the drag and match handlers fade them out.
						tActiveGameStep1.gameObject.SetActive(true);
						tActiveGameStep1.alpha = 1f;
						tActiveGameHand.gameObject.SetActive(true);
						tActiveGameHand.alpha = 1f;
						tActiveGameMask.gameObject.SetActive(true);
						tActiveGameMask.alpha = 0f;
						tActiveGameMask.DOFade(1, 0.3f);
						// The caption starts at MatchGame_1. AnimActiveGameText later loads
						// MatchGame_2 and onward as matches come in.
						activeGameText.text = net.priririx.Lang.LanguageManager.Instance.GetText("Tutorial", "MatchGame_1");
						HideAllTutorial();
						AnimShowTutorialWindow(tActiveGame);
					} else if (_resourceManager.StepTutorial == TutorialStep.ScoreUp) {
						HideAllTutorial();
						AnimShowTutorialWindow(tScoreUp);
					} else if (_resourceManager.StepTutorial == TutorialStep.RockBunch  && _resourceManager.LevelManager.GetIndexWordById((_resourceManager.LevelManager.CurrentWordId)) == 6) {
						HideAllTutorial();
						AnimShowTutorialWindow(tRockBunch);
					} else if (_resourceManager.StepTutorial == TutorialStep.ChestBunch  && _resourceManager.LevelManager.GetIndexWordById((_resourceManager.LevelManager.CurrentWordId)) == 7) {
						HideAllTutorial();
						AnimShowTutorialWindow(tChestBunch);
					} else if (_resourceManager.StepTutorial == TutorialStep.FreezeTimeBooster_1 && _resourceManager.BFreezeTime.IsOpen()) {
						HideAllTutorial();
						AnimShowTutorialWindow(tFreezeTime_1);
					} else if (_resourceManager.StepTutorial == TutorialStep.CastTopLetterBooster_1 && _resourceManager.BCastTopLetter.IsOpen()) {
						HideAllTutorial();
						AnimShowTutorialWindow(tCastTopLetter_1);
					} 
				}
			}
			else if (process == GameProcess.FinishLevel) {
				if (_resourceManager.IsNeedShowTutorial && _resourceManager.StepTutorial == TutorialStep.DoubleMoney) {
					HideAllTutorial();
					// DoubleMoney waits 2.5 s before fading in, instead of the default 0.8 s.
					AnimShowTutorialWindow(tDoubleMoney, 2.5f);
				}
			} else if (process == GameProcess.EnergyPanel) {
				// Energy_1 appears only when the player lacks the energy to start a new game.
				if (_resourceManager.IsNeedShowTutorial && !_resourceManager.Energy.IsEnoughEnergyForNewGame && _resourceManager.StepTutorial == TutorialStep.Energy_1) {
					HideAllTutorial();
					AnimShowTutorialWindow(tEnergy_1);
				}
				if (_resourceManager.IsNeedShowTutorial && _resourceManager.StepTutorial == TutorialStep.Energy_2) {
					HideAllTutorial();
					AnimShowTutorialWindow(tEnergy_2);
				}
			} else if (process == GameProcess.ShopMoney) {
				if (_resourceManager.IsNeedShowTutorial && _resourceManager.StepTutorial == TutorialStep.ShopMoney) {
					HideAllTutorial();
					AnimShowTutorialWindow(tShopMoney);
				}
			}else if (process == GameProcess.ShopBoosters) {
				if (_resourceManager.IsNeedShowTutorial && _resourceManager.StepTutorial == TutorialStep.FreezeTimeBooster_2) {
					HideAllTutorial();
					AnimShowTutorialWindow(tFreezeTime_2);
				} else if (_resourceManager.IsNeedShowTutorial && _resourceManager.StepTutorial == TutorialStep.CastTopLetterBooster_2) {
					HideAllTutorial();
					AnimShowTutorialWindow(tCastTopLetter_2);
				}
			}else if (process == GameProcess.Pause) {
				// Pausing during ActiveGame skips the rest of that tutorial: the counter resets,
				// the step jumps to NoTutorialInGame and the overlays close. This check does not
				// require IsNeedShowTutorial.
				if (_resourceManager.StepTutorial == TutorialStep.ActiveGame) {
					countMatchLetter = 0;
					_resourceManager.StepTutorial = TutorialStep.NoTutorialInGame;
					HideAllTutorial();
				}	
			}
			
		}

		/// <summary>
		/// Advances the tutorial on each letter match. Exactly one branch runs, chosen by the
		/// stored step.
		/// </summary>
		void GameField_OnMatchingLetter(RenderLetterElement letter) {

			if (_resourceManager.IsNeedShowTutorial) {
				if (_resourceManager.StepTutorial == TutorialStep.PrepareFreezeTimeBooster_3) {
					countMatchLetter++;
					// The fifth match in this preparation step switches to FreezeTimeBooster_3 and
					// resets the count. The CastTopLetter branch below works the same way.
					if (countMatchLetter >= 5) {
						_resourceManager.StepTutorial = TutorialStep.FreezeTimeBooster_3;
						countMatchLetter = 0;
					}
				} else if (_resourceManager.StepTutorial == TutorialStep.ActiveGame) {
					countMatchLetter++;
					// Every match in this step starts a fade-out of the first-step panel and the
					// mask.
					tActiveGameStep1.DOFade(0, 0.3f).OnComplete(() => {tActiveGameStep1.gameObject.SetActive(false);});
					tActiveGameMask.DOFade(0, 0.3f).OnComplete(() => {tActiveGameMask.gameObject.SetActive(false);});

					// Trace of the step: from the fifth match on, IsNewLineUp is set true. Matches
					// 1 through 6 swap the caption to MatchGame_2 through MatchGame_7. The ninth
					// match ends the step.
					if (countMatchLetter > 4) {
						gameField.IsNewLineUp = true;
					}
					if (countMatchLetter < 7)
						AnimActiveGameText(countMatchLetter);
					if (countMatchLetter == 9) {
						_resourceManager.StepTutorial = TutorialStep.NoTutorialInGame;
						countMatchLetter = 0;
					}
				} else if (_resourceManager.StepTutorial == TutorialStep.PrepareCastTopLetterBooster_3) {
					countMatchLetter++;
					if (countMatchLetter >= 5) {
						_resourceManager.StepTutorial = TutorialStep.CastTopLetterBooster_3;
						countMatchLetter = 0;
					}
				} else if (_resourceManager.StepTutorial == TutorialStep.NoTutorialInGame && _resourceManager.LevelManager.GetIndexWordById(_resourceManager.LevelManager.CurrentWordId) == 1 ) {
					countMatchLetter++;
					if (countMatchLetter >= 2) {
						_resourceManager.StepTutorial = TutorialStep.ScoreUp;
						countMatchLetter = 0;
					}
				} else if (_resourceManager.StepTutorial == TutorialStep.RockBunch && _resourceManager.LevelManager.GetIndexWordById(_resourceManager.LevelManager.CurrentWordId) == 6 ) {
					// Here no counting happens: the first match on word 6 moves straight to
					// ChestBunch, and the first match on word 7 moves to Energy_1.
					_resourceManager.StepTutorial = TutorialStep.ChestBunch;
				} else if (_resourceManager.StepTutorial == TutorialStep.ChestBunch && _resourceManager.LevelManager.GetIndexWordById(_resourceManager.LevelManager.CurrentWordId) == 7 ) {
					_resourceManager.StepTutorial = TutorialStep.Energy_1;
				}
			}
		}

		void GameField_OnSetStaticPos(MotionLetterElement m) {
			
		}

		/// <summary>
		/// True from the moment AnimShowTutorialWindow activates an overlay, while its alpha is
		/// still 0 during the delay. It stays true through the fade-out until the tween's
		/// OnComplete deactivates the overlay.
		/// </summary>
		public bool IsTutorialShown() {
			return tCardLevel.gameObject.activeSelf 
			       || tActiveGame.gameObject.activeSelf 
			       || tSelectLevel.gameObject.activeSelf 
			       || tScoreUp.gameObject.activeSelf 
			       || tRockBunch.gameObject.activeSelf 
			       || tChestBunch.gameObject.activeSelf 
			       || tGift.gameObject.activeSelf 
			       || tDoubleMoney.gameObject.activeSelf 
			       || tEnergy_1.gameObject.activeSelf 
			       || tShopMoney.gameObject.activeSelf 
			       || tEnergy_2.gameObject.activeSelf 
			       || tFreezeTime_1.gameObject.activeSelf 
			       || tFreezeTime_2.gameObject.activeSelf 
				   || tFreezeTime_3.gameObject.activeSelf 
				   || tCastTopLetter_1.gameObject.activeSelf
				   || tCastTopLetter_2.gameObject.activeSelf 
				   || tCastTopLetter_3.gameObject.activeSelf;
		}

		/// <summary>
		/// Acts only in the ScoreUp step. It closes the overlays and stores NoScoreUp, so the step
		/// checks that compare against ScoreUp no longer match.
		/// </summary>
		public void ClickOkBtn() {
			if (_resourceManager.StepTutorial == TutorialStep.ScoreUp) {
				HideAllTutorial();
				_resourceManager.StepTutorial = TutorialStep.NoScoreUp;
			}
		}

		/// <summary>
		/// Starts a fade-out only for overlays whose GameObject is active. The eight overlays that
		/// AnimShowTutorialWindow pairs with IsNewLineUp = false set it back to true here, right
		/// away rather than when the fade ends. The two booster shop overlays leave it unchanged.
		/// </summary>
		void HideAllTutorial() {
			if (tCardLevel.gameObject.activeSelf) {
				AnimHideTutorialWindow(tCardLevel);
			}
			if (tActiveGame.gameObject.activeSelf) {
				AnimHideTutorialWindow(tActiveGame);
				gameField.IsNewLineUp = true;
			}
			if (tSelectLevel.gameObject.activeSelf) {
				AnimHideTutorialWindow(tSelectLevel);
			}
			if (tASelectLevel.gameObject.activeSelf) {
				AnimHideTutorialWindow(tASelectLevel);
			}
			if (tScoreUp.gameObject.activeSelf) {
				AnimHideTutorialWindow(tScoreUp);
				gameField.IsNewLineUp = true;
			}
			if (tRockBunch.gameObject.activeSelf) {
				AnimHideTutorialWindow(tRockBunch);
				gameField.IsNewLineUp = true;
			}
			if (tChestBunch.gameObject.activeSelf) {
				AnimHideTutorialWindow(tChestBunch);
				gameField.IsNewLineUp = true;
			}
			if (tGift.gameObject.activeSelf) {
				AnimHideTutorialWindow(tGift);
			}
			if (tDoubleMoney.gameObject.activeSelf) {
				AnimHideTutorialWindow(tDoubleMoney);
			}
			if (tEnergy_1.gameObject.activeSelf) {
				AnimHideTutorialWindow(tEnergy_1);
			}
			if (tShopMoney.gameObject.activeSelf) {
				AnimHideTutorialWindow(tShopMoney);
			}
			if (tEnergy_2.gameObject.activeSelf) {
				AnimHideTutorialWindow(tEnergy_2);
			}
			if (tFreezeTime_1.gameObject.activeSelf) {
				AnimHideTutorialWindow(tFreezeTime_1);
				gameField.IsNewLineUp = true;
			}
			if (tFreezeTime_2.gameObject.activeSelf) {
				AnimHideTutorialWindow(tFreezeTime_2);
				
			}
			if (tFreezeTime_3.gameObject.activeSelf) {
				AnimHideTutorialWindow(tFreezeTime_3);
				gameField.IsNewLineUp = true;
			}
			if (tCastTopLetter_1.gameObject.activeSelf) {
				AnimHideTutorialWindow(tCastTopLetter_1);
				gameField.IsNewLineUp = true;
			}
			if (tCastTopLetter_2.gameObject.activeSelf) {
				AnimHideTutorialWindow(tCastTopLetter_2);
				
			}
			if (tCastTopLetter_3.gameObject.activeSelf) {
				AnimHideTutorialWindow(tCastTopLetter_3);
				gameField.IsNewLineUp = true;
			}
		}

		/// <summary>
		/// Sets alpha to 0 before activating so the overlay does not appear at its old alpha. It
		/// then waits the delay and fades in over 0.52 s. With the default delay it is fully
		/// visible after 1.32 s.
		/// </summary>
		void AnimShowTutorialWindow(CanvasGroup canv, float delay = 0.8f) {
			canv.alpha = 0;
			canv.gameObject.SetActive(true);
			canv.DOFade(1, 0.52f).SetDelay(delay);
			if (canv == tActiveGame
				|| canv == tScoreUp
			    || canv == tRockBunch
			    || canv == tChestBunch
			    || canv == tFreezeTime_1 
			    || canv == tFreezeTime_3 
			    || canv == tCastTopLetter_1 
			    || canv == tCastTopLetter_3) {
				gameField.IsNewLineUp = false;
			}
		}

		/// <summary>
		/// Forces alpha to 1 so the 0.4 s fade always starts from full opacity. The GameObject is
		/// deactivated only when the fade completes.
		/// </summary>
		void AnimHideTutorialWindow(CanvasGroup canv) {
			canv.alpha = 1;
			canv.DOFade(0, 0.4f).OnComplete(() => {canv.gameObject.SetActive(false);});
		}

		/// <summary>
		/// Swaps the caption in two halves of 0.4 s each. First the old text fades out while moving
		/// to y -424. On completion it jumps to -504, loads MatchGame_(step+1) and fades in while
		/// rising to -464. For example, step 3 loads MatchGame_4.
		/// </summary>
		void AnimActiveGameText(int step) {
			activeGameText.DOFade(0, 0.4f);
			activeGameText.rectTransform.DOAnchorPosY(-424f, 0.4f).OnComplete(() => {
				activeGameText.rectTransform.anchoredPosition = new Vector2(activeGameText.rectTransform.anchoredPosition.x, -504f);
				activeGameText.text = net.priririx.Lang.LanguageManager.Instance.GetText("Tutorial", "MatchGame_" + (step + 1));
				activeGameText.rectTransform.DOAnchorPosY(-464f, 0.4f);
				activeGameText.DOFade(1, 0.4f);
			});
			
		}
	}
}
