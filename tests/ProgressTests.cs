/*
 * These tests cover the tutorial's steps, energy costs and refills, the two boosters and the daily
 * gift, through the game scene. Begin accepts the consent prompt, records every tutorial step
 * change into steps, and sets word progress directly in the level manager. Play reaches a word by
 * index. Finish ends the current word through the developer panel. MatchUntil makes merges until
 * the tutorial reaches a given step. Dispose puts the static maximum energy back before the shared
 * cleanup.
 */
using System.Collections.Generic;
using System.Linq;
using net.priririx.words;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Energy, boosters, the daily gift and the tutorial.
    /// </summary>
    public class ProgressTests : GameTest
    {
        /// <summary>
        /// A new list for each test, filled by the OnChangeTutorialStep subscription in Begin; the
        /// tests compare it with the whole expected walk.
        /// </summary>
        private readonly List<TutorialStep> steps = new List<TutorialStep>();

        private ResourceManager Res => Scene.Resources;
        private LevelManager Levels => Scene.Resources.LevelManager;

        /// <summary>
        /// Starts with the first scoredWords words scored and the next one available.
        /// </summary>
        private void Begin(int scoredWords, TutorialStep? step = null)
        {
            StartGame();
            Tap("UIGDPR.ClickAccept");
            // Subscribed before StepTutorial is set, so the starting step is the first entry of
            // every expected list.
            Res.OnChangeTutorialStep += steps.Add;
            // Without a step the tutorial is switched off, and those tests play with no overlays.
            Res.IsNeedShowTutorial = step != null;
            if (step != null)
            {
                Res.StepTutorial = step.Value;
            }
            // Inclusive bound: Begin(6) scores words 0 to 5 with 100 and leaves word 6 open with
            // score 0, so Play(6) plays the next unscored word.
            for (int i = 0; i <= scoredWords; i++)
            {
                Levels.Words[i].IsAvailable = true;
                Levels.Words[i].Score = i < scoredWords ? 100 : 0;
            }
        }

        private void Play(int index)
        {
            Tap("UIController.ClickToMap");
            Scene.Wait(1f);
            // The map's levels count from one, so index 0 is map level 1.
            Assert.True(Scene.TapMap(index + 1));
            Scene.Wait(1f);
            Tap("UIController.ClickPlayGame", "0");
            Scene.Wait(1f);
        }

        private void AssertShown(TutorialStep step, string overlay)
        {
            Assert.Equal(step, Res.StepTutorial);
            // The third line of the Show dump, split on spaces, lists the overlay names that are
            // on screen.
            Assert.Contains(overlay, Scene.Show().Split('\n')[2].Split(' '));
        }

        private void Finish()
        {
            TapDeveloperTool("FinishCurrentWord");
            // Three seconds give the finish screen and any tutorial step after it time to appear.
            Scene.Wait(3f);
        }

        public override void Dispose()
        {
            // MaxEnergy is static, and the amulet test raises it to 100. It is reset before
            // base.Dispose, whose assertion can throw and would skip anything after it.
            Energy.MaxEnergy = 50f;
            base.Dispose();
        }

        [Fact]
        public void TutorialWalksFromSelectLevelToNoScoreUp()
        {
            Begin(0, TutorialStep.SelectLevel);
            Tap("UIController.ClickToMap");
            Scene.Wait(2f);
            AssertShown(TutorialStep.SelectLevel, "tSelectLevel");
            // Both overlays belong to the SelectLevel step.
            AssertShown(TutorialStep.SelectLevel, "tASelectLevel");
            Assert.True(Scene.TapMap(1));
            Scene.Wait(2f);
            AssertShown(TutorialStep.CardLevel, "tCardLevel");
            Tap("UIController.ClickPlayGame", "0");
            Scene.Wait(2f);
            AssertShown(TutorialStep.ActiveGame, "tActiveGame");
            MergeFirstWord();
            // The first word's merges move the tutorial from ActiveGame to NoTutorialInGame.
            MatchUntil(TutorialStep.NoTutorialInGame);
            Finish();
            Tap("UIController.ClickCloseFinishGamePanel");
            // Second word; entering it shows the ScoreUp step, and OK moves on to NoScoreUp.
            Play(1);
            Scene.Wait(1f);
            AssertShown(TutorialStep.ScoreUp, "tScoreUp");
            Tap("UITutorial.ClickOkBtn");
            Assert.Equal(new[] { TutorialStep.SelectLevel, TutorialStep.CardLevel, TutorialStep.ActiveGame, TutorialStep.NoTutorialInGame, TutorialStep.ScoreUp, TutorialStep.NoScoreUp }, steps);
        }

        [Fact]
        public void PausingTheGuidedGameLetsTheLinesRiseAgain()
        {
            Begin(0, TutorialStep.SelectLevel);
            Play(0);
            AssertShown(TutorialStep.ActiveGame, "tActiveGame");
            int lines = 0;
            Scene.Field.OnGenerateNewLine += () => lines++;
            Tap("UIController.ClickPauseGame");
            Tap("UIController.ClickClosePauseGame");
            // Resuming from the pause ends the guided step. Twelve seconds then produce exactly
            // one line, so the rise runs again.
            Scene.Wait(12f);
            Assert.Equal(TutorialStep.NoTutorialInGame, Res.StepTutorial);
            Assert.Equal(1, lines);
        }

        [Fact]
        public void TutorialWalksFromNoScoreUpToRockBunch()
        {
            Begin(2, TutorialStep.NoScoreUp);
            Play(2);
            Finish();
            // Scores word 3 and opens word 4 by hand so that Play(4) can reach it.
            Levels.Words[3].Score = 100;
            Levels.Words[4].IsAvailable = true;
            Tap("UIController.ClickCloseFinishGamePanel");
            Scene.Wait(2f);
            AssertShown(TutorialStep.Gift, "tGift");
            // The controller opens the gift popup named in the argument, which moves the tutorial
            // through Gift and GiftPopup.
            Tap("UIController.AnimShowPopupFromTop", "UIGiftPopup");
            Tap("UIGiftPopup.ClickClosePopup");
            Play(4);
            Finish();
            AssertShown(TutorialStep.DoubleMoney, "tDoubleMoney");
            Tap("UIFinishGame.ClickDoubleMoney");
            Assert.Equal(new[] { TutorialStep.NoScoreUp, TutorialStep.Gift, TutorialStep.GiftPopup, TutorialStep.PrepareDoubleMoney, TutorialStep.DoubleMoney, TutorialStep.RockBunch }, steps);
        }

        [Fact]
        public void TutorialWalksFromRockBunchToPrepareFreeze()
        {
            Begin(6, TutorialStep.RockBunch);
            Play(6);
            AssertShown(TutorialStep.RockBunch, "tRockBunch");
            // Merges on the rock field until the tutorial reaches ChestBunch.
            MatchUntil(TutorialStep.ChestBunch);
            Finish();
            Play(7);
            AssertShown(TutorialStep.ChestBunch, "tChestBunch");
            MatchUntil(TutorialStep.Energy_1);
            Tap("UIController.ClickPauseGame");
            // Energy is lowered during the pause, so playing again brings up the first energy
            // step.
            Res.Energy.Value = 5f;
            Tap("UIController.ClickPlayGame", "0");
            Scene.Wait(2f);
            AssertShown(TutorialStep.Energy_1, "tEnergy_1");
            // Refilling without enough coins opens the money shop (ShopMoney), and closing it
            // leads to Energy_2.
            Tap("UIEnergyPanel.ClickRecoveryEnergy");
            Scene.Wait(2f);
            AssertShown(TutorialStep.ShopMoney, "tShopMoney");
            Tap("UIController.ClickCloseMoneyShop");
            Scene.Wait(2f);
            AssertShown(TutorialStep.Energy_2, "tEnergy_2");
            // With 500 coins the refill goes through and the tutorial moves on to
            // PrepareFreezeTimeBooster.
            Res.TotalMoney = 500;
            Tap("UIEnergyPanel.ClickRecoveryEnergy");
            Assert.Equal(new[] { TutorialStep.RockBunch, TutorialStep.ChestBunch, TutorialStep.Energy_1, TutorialStep.ShopMoney, TutorialStep.Energy_2, TutorialStep.PrepareFreezeTimeBooster }, steps);
        }

        [Fact]
        public void GuidedFirstGameEndsItsStepBeforeTheFinishPopup()
        {
            Begin(0, TutorialStep.SelectLevel);
            Play(0);
            AssertShown(TutorialStep.ActiveGame, "tActiveGame");
            MergeFirstWord();
            MatchUntil(TutorialStep.NoTutorialInGame);
            Assert.Equal(GameProcess.Active, Res.Process);
            Finish();
            Assert.Equal(GameProcess.FinishLevel, Res.Process);
            // By the time the finish screen is up, the guided game's overlay is gone.
            Assert.DoesNotContain("tActiveGame", Scene.Show().Split('\n')[2].Split(' '));
        }

        [Fact]
        public void TutorialWalksFromTheFreezeStepsThroughTheTopLetterStepsToFinishTutorial()
        {
            Begin(10, TutorialStep.FreezeTimeBooster_3);
            // One freeze in stock, so the freeze tap at step 3 can be used.
            Res.BFreezeTime.Count = 1;
            Play(10);
            Tap("UIBoosterPanel.ClickFreeze");
            Tap("UIController.ClickPauseGame");
            Tap("UIController.ClickPlayGame", "0");
            Scene.Wait(2f);
            AssertShown(TutorialStep.CastTopLetterBooster_1, "tCastTopLetter_1");
            Tap("UIBoosterPanel.ClickTopCast");
            AssertShown(TutorialStep.CastTopLetterBooster_2, "tCastTopLetter_2");
            // Takes the second booster row, the top-letter one, from the shop.
            Tap("UIBoosterShopElement.getBtn", "1");
            MatchUntil(TutorialStep.CastTopLetterBooster_3);
            AssertShown(TutorialStep.CastTopLetterBooster_3, "tCastTopLetter_3");
            Tap("UIBoosterPanel.ClickTopCast");
            Assert.Equal(new[] { TutorialStep.FreezeTimeBooster_3, TutorialStep.PrepareCastTopLetterBooster, TutorialStep.CastTopLetterBooster_1, TutorialStep.CastTopLetterBooster_2, TutorialStep.PrepareCastTopLetterBooster_3, TutorialStep.CastTopLetterBooster_3, TutorialStep.FinishTutorial }, steps);
        }

        [Fact]
        public void TutorialTeachesTheFreezeBooster()
        {
            Begin(6, TutorialStep.PrepareFreezeTimeBooster);
            Play(6);
            AssertShown(TutorialStep.FreezeTimeBooster_1, "tFreezeTime_1");
            Tap("UIBoosterPanel.ClickFreeze");
            AssertShown(TutorialStep.FreezeTimeBooster_2, "tFreezeTime_2");
            // Takes the first row, the freeze, and the game stays Active.
            Tap("UIBoosterShopElement.getBtn", "0");
            Assert.Equal(GameProcess.Active, Res.Process);
            MatchUntil(TutorialStep.FreezeTimeBooster_3);
            AssertShown(TutorialStep.FreezeTimeBooster_3, "tFreezeTime_3");
            Tap("UIBoosterPanel.ClickFreeze");
            Assert.Equal(new[] { TutorialStep.PrepareFreezeTimeBooster, TutorialStep.FreezeTimeBooster_1, TutorialStep.FreezeTimeBooster_2, TutorialStep.PrepareFreezeTimeBooster_3, TutorialStep.FreezeTimeBooster_3, TutorialStep.PrepareCastTopLetterBooster }, steps);
            // The freeze taken from the shop was spent by the last tap, leaving none.
            Assert.Equal(0, Res.BFreezeTime.Count);
        }

        /// <summary>
        /// Drags a tile sideways onto an equal tile on its line, or over an equal column top lower
        /// down, until the tutorial reaches the step; with no such pair it waits for a new line.
        /// </summary>
        private void MatchUntil(TutorialStep step)
        {
            // Up to 30 rounds; each makes one drag or waits once.
            for (int i = 0; i < 30 && Res.StepTutorial != step; i++)
            {
                // Only tiles with weight under 1000 are considered for the search.
                List<RenderLetterElement> tiles = Scene.Field.RenderLettersOnField.Where(l => l.Weight < 1000).ToList();
                // A cell counts as empty when no considered tile is within 0.1 of it on both axes.
                bool Empty(float x, float y) => !tiles.Any(t => Mathf.Abs(t.tr.position.x - x) < 0.1f && Mathf.Abs(t.tr.position.y - y) < 0.1f);
                // Checks only the cells strictly between x1 and x2 on line y. Example: from -2.34
                // to 0 is 3 steps of 0.78, so cells -1.56 and -0.78 are checked. For neighbours
                // the range is empty, and Max(0, …) keeps the count from going negative when both
                // x are equal.
                bool Clear(float x1, float x2, float y) => Enumerable.Range(1, System.Math.Max(0, Mathf.RoundToInt(Mathf.Abs(x2 - x1) / 0.78f) - 1))
                    .All(k => Empty(x1 + (x2 > x1 ? 0.78f : -0.78f) * k, y));
                // The pair: equal weights, different columns, b no higher than a, and a alone in
                // its motion so it moves freely. b is either on a's line or has an empty cell
                // above it, and the path along a's line is clear. The first pair found is used.
                RenderLetterElement[] pair = (from a in tiles
                    from b in tiles
                    let pa = a.tr.position
                    let pb = b.tr.position
                    where a.Weight == b.Weight && Mathf.Abs(pa.x - pb.x) > 0.5f && pb.y < pa.y + 0.1f && a.Motion.renderLetters.Count == 1
                        && (pb.y > pa.y - 0.1f || Empty(pb.x, pb.y + 0.78f)) && Clear(pa.x, pb.x, pa.y)
                    select new[] { a, b }).FirstOrDefault();
                if (pair == null)
                {
                    // With no pair, ten seconds are allowed for a new line to bring tiles in.
                    Scene.Wait(10f);
                    continue;
                }
                Vector3 from = pair[0].tr.position;
                // The drag stays on a's line and ends in b's column.
                Scene.Drag(from.x, from.y, pair[1].tr.position.x, from.y);
            }
            Assert.Equal(step, Res.StepTutorial);
        }

        [Theory]
        [InlineData(6, 0, 0f)]
        [InlineData(7, 39, 10f)]
        [InlineData(7, 40, 15f)]
        [InlineData(7, 79, 15f)]
        [InlineData(7, 80, 20f)]
        public void PlayingCostsEnergyByWordIndexFromSevenScoredWords(int scoredWords, int index, float cost)
        {
            Begin(scoredWords);
            Levels.Words[index].IsAvailable = true;
            // The costs seen: index 0 after six scored words costs nothing, while after seven
            // scored words index 39 costs 10, indexes 40 to 79 cost 15, and index 80 costs 20.
            Play(index);
            Assert.Equal(50f - cost, Res.Energy.Value, 1);
        }

        [Fact]
        public void EnergyRefillsEverySecondTwiceAsFastWithTheAmuletAndAfterARestart()
        {
            Begin(0);
            Energy energy = Res.Energy;
            energy.Value = 20f;
            Scene.Wait(180f);
            // One unit in 180 seconds: 20 becomes 21.
            Assert.Equal(21f, energy.Value, 2);
            energy.BuyEnergyAmulet();
            Assert.Equal(100f, Energy.MaxEnergy);
            Scene.Wait(180f);
            Assert.Equal(73f, energy.Value, 2);
            Scene.Quit();
            // Written after Quit, so the next scene reads 10 energy saved 1800 seconds ago. The
            // check of 30 is 20 units in that time, one per 90 seconds, twice the rate at the
            // start of the test.
            PlayerPrefs.SetFloat(Energy.ENERGY_VALUE, 10f);
            PlayerPrefs.SetString(Energy.LAST_SAVE_ENERGY, (Helpers.GetCurrentUnixTimestamp() - 1800).ToString());
            PlayerPrefs.Save();
            StartGame();
            Assert.Equal(30f, Res.Energy.Value, 1);
        }

        [Fact]
        public void EnergyPanelShowsTheBarAndTimeAndRefillsForCoins()
        {
            Begin(0);
            Res.Energy.Value = 20f;
            Res.TotalMoney = 500;
            Tap("UIController.ClickEnergyPanel");
            string shown = Scene.Show();
            Assert.Contains("valueText: 20/50", shown);
            // 30 missing units at 180 seconds each is 5400 seconds, shown as 01:30:00.
            Assert.Contains("timeText: 01:30:00", shown);
            Assert.Contains("costText: 120", shown);
            Tap("UIEnergyPanel.ClickRecoveryEnergy");
            Assert.Equal(50f, Res.Energy.Value);
            // The refill shown as 120 coins takes 500 down to 380 and fills energy to 50.
            Assert.Equal(380, Res.TotalMoney);
            Assert.Contains("valueText: 50/50", Scene.Show());
        }

        [Fact]
        public void WithoutEnoughCoinsBoosterBuyAndEnergyRefillOpenTheMoneyShop()
        {
            Begin(6);
            Play(6);
            Res.Energy.Value = 20f;
            Tap("UIBoosterPanel.ClickFreeze");
            // Coins are left as Begin leaves them; the buy opens the money shop and adds no
            // freeze.
            Tap("UIBoosterShopElement.buyBtn", "0");
            Assert.Equal(GameProcess.ShopMoney, Res.Process);
            Assert.Equal(0, Res.BFreezeTime.Count);
            Tap("UIController.ClickEnergyPanel");
            Tap("UIEnergyPanel.ClickRecoveryEnergy");
            Assert.Equal(GameProcess.ShopMoney, Res.Process);
            // The refill also fails for lack of coins, and energy stays at 20.
            Assert.Equal(20f, Res.Energy.Value, 1);
        }

        [Fact]
        public void FreezeStopsRisingLinesAndTopLetterRaisesLetters()
        {
            Begin(10);
            Res.BFreezeTime.Count = 2;
            Res.BCastTopLetter.Count = 2;
            Play(10);
            int lines = 0;
            Scene.Field.OnGenerateNewLine += () => lines++;
            Tap("UIBoosterPanel.ClickFreeze");
            Scene.Wait(15f);
            Assert.Equal(0, lines);
            // Takes a snapshot of the weights before the cast, so at least one tile must come out
            // heavier afterwards.
            Dictionary<RenderLetterElement, int> weights = Scene.Field.RenderLettersOnField.ToDictionary(l => l, l => l.Weight);
            Tap("UIBoosterPanel.ClickTopCast");
            Scene.Wait(2f);
            Assert.Contains(weights, w => w.Key.Weight > w.Value);
            Assert.Equal(1, Res.BFreezeTime.Count);
            Assert.Equal(1, Res.BCastTopLetter.Count);
            Scene.Wait(15f);
            // The later 15 seconds bring new lines again, so the freeze ends.
            Assert.True(lines > 0);
        }

        [Fact]
        public void OnlyOneFreezeRunsAtATime()
        {
            Begin(6);
            Res.BFreezeTime.Count = 2;
            Play(6);
            Tap("UIBoosterPanel.ClickFreeze");
            Tap("UIBoosterPanel.ClickFreeze");
            // The second tap, while the first freeze is still running, leaves the second booster
            // unused.
            Assert.Equal(1, Res.BFreezeTime.Count);
        }

        [Theory]
        [InlineData(5, 1, 1)]
        [InlineData(6, 0, 1)]
        [InlineData(9, 0, 1)]
        [InlineData(10, 0, 0)]
        public void BoostersOpenAtSixAndTenScoredWords(int scoredWords, int freezeLeft, int topLeft)
        {
            Begin(scoredWords);
            Res.BFreezeTime.Count = 1;
            Res.BCastTopLetter.Count = 1;
            // Plays the first unscored word. Five scored words leave both boosters unused. Six to
            // nine let only freeze work, and ten let both work.
            Play(scoredWords);
            Tap("UIBoosterPanel.ClickFreeze");
            Tap("UIBoosterPanel.ClickTopCast");
            Assert.Equal(freezeLeft, Res.BFreezeTime.Count);
            Assert.Equal(topLeft, Res.BCastTopLetter.Count);
        }

        [Fact]
        public void BoosterShopBuysForCoinsAndShowsDetails()
        {
            Begin(6);
            Res.TotalMoney = 500;
            Play(6);
            Tap("UIBoosterPanel.ClickFreeze");
            Scene.Wait(1f);
            Tap("UIBoosterShopElement.buyBtn", "0");
            Assert.Equal(1, Res.BFreezeTime.Count);
            // One freeze bought for 100 coins.
            Assert.Equal(400, Res.TotalMoney);
            Tap("UIBoosterShopElement.infoBtn", "0");
            Scene.Wait(1f);
            Assert.Contains("mainDesc: Stops the rising lines for 20 seconds.", Scene.Show());
            // Setting a row's values again replaces its preview.
            UIBoosterShopElement row = Scene.Get<UIShopBoosters>().GetComponentsInChildren<UIBoosterShopElement>()[0];
            // The shop's private boosterShopElements array is read through Field, and row 0's
            // values are set a second time.
            row.SetValues(Field<BoosterShopElement[]>(Scene.Get<UIShopBoosters>(), "boosterShopElements")[0], Scene.UI);
            Scene.Wait(0.1f);
            Assert.Single(row.GetComponentsInChildren<Transform>(true), t => t.name.StartsWith("BoosterIcon"));
        }

        [Fact]
        public void DailyGiftGivesItsRewardThenTheTimeLeftUntilTwentyHoursPass()
        {
            Begin(0);
            Tap("UIController.AnimShowPopupFromTop", "UIGiftPopup");
            int money = Res.TotalMoney;
            Assert.Contains("rewardText: Daily gift: " + money + " coins!", Scene.Show());
            Tap("UIGiftPopup.ClickClosePopup");
            Scene.Wait(1f);
            Tap("UIController.AnimShowPopupFromTop", "UIGiftPopup");
            string shown = Scene.Show();
            // One second after the gift was taken, the popup shows time left just under twenty
            // hours and no reward.
            Assert.Contains("timeText: 19:59:5", shown);
            Assert.DoesNotContain("rewardText", shown);
            Assert.Equal(money, Res.TotalMoney);
            Scene.Quit();
            // Dates the last gift 72000 seconds, twenty hours, back, so the restarted game pays
            // the gift again.
            PlayerPrefs.SetString("LAST_GET_GIFT", (Helpers.GetCurrentUnixTimestamp() - 72000).ToString());
            PlayerPrefs.Save();
            StartGame();
            Tap("UIController.AnimShowPopupFromTop", "UIGiftPopup");
            Assert.True(Res.TotalMoney > money);
        }
    }
}
