/*
 * These tests start the game scene on a fresh save, accept the consent prompt and usually reach a
 * level through PlayWord, which taps the map and the play button. They then drag tiles by world
 * coordinates and check the result through the field's score, tiles and flags, the resource
 * manager's process state and coins, and the text dump from Scene.Show. Lose presses M until a
 * column reaches the top. MergeAwayFromSpecialTile turns the rock on the rock tutorial's field
 * into another special tile. Every helper works on the Scene field that StartGame sets, so each
 * one needs a started game.
 */
using System;
using System.Linq;
using net.priririx.words;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Play, special tiles, losing, pause and the rules they rest on.
    /// </summary>
    public class PlayTests : GameTest
    {
        /// <summary>
        /// World y of the bottom line of tiles; the drags add 0.78 to reach the line above, the
        /// same step the columns are apart.
        /// </summary>
        private const float Bottom = -4.2f;

        [Fact]
        public void FirstWordIsMergedOpenFinishedAndSaved()
        {
            StartGame();
            Tap("UIGDPR.ClickAccept");
            // Bed rewrites word 1 before the map is opened, so the level is built from BED.
            // PlayWord therefore gets start: false, because a second StartGame would build a new
            // scene that Bed never changed.
            Bed();
            PlayWord(1, start: false);
            // Six tiles: the bottom line A B A D C and the E above the C.
            Assert.Equal(6, Scene.Field.RenderLettersOnField.Count);
            // StartGenNum 0: the strip starts six letters before A and shows Z just before A.
            Assert.Equal("UVWXYZABCDEF", Strip());
            Assert.Equal(10 * -44f, StripX());
            // Crowned gives the weights of tiles whose crown sprite is active; only weight 4 has
            // one, which is E under the zero-based weights the OIL comment uses.
            Assert.Equal(new[] { 4 }, Crowned());

            // An unequal tile stops a dragged one, so the drags go round: A over B onto A, the E aside,
            // C over the others onto C.
            Scene.Drag(-2.34f, Bottom, -2.34f, Bottom + 0.78f, -0.78f, Bottom + 0.78f, -0.78f, Bottom);
            // Two A's merged on the bottom line make a B for 10 points, and the B in BED opens.
            Assert.Equal(10, Scene.Field.GameScore);
            Assert.Equal("Bed", Opened());
            // B onto the B just made gives C, and the next drag moves E off the C's column.
            Scene.Drag(-1.56f, Bottom, -0.78f, Bottom);
            Scene.Drag(2.34f, Bottom + 0.78f, 0.78f, Bottom + 0.78f);
            // C is carried over onto the other C and makes D, which opens the last letter. Only
            // the middle letter is still closed.
            Scene.Drag(-0.78f, Bottom, -0.78f, Bottom + 0.78f, 2.34f, Bottom + 0.78f, 2.34f, Bottom);
            Assert.Equal("BeD", Opened());
            // D onto D makes E; four merges at 10 points each give the 40 checked below.
            Scene.Drag(1.56f, Bottom, 2.34f, Bottom);
            // The wait gives the finished word time to switch the process to FinishLevel and show
            // the finish screen.
            Scene.Wait(2f);

            Assert.Equal(GameProcess.FinishLevel, Scene.Resources.Process);
            Assert.Contains("UIFinishGame", Screens());
            Assert.Equal(40, Scene.Field.GameScore);
            // Counts the star images on the finish screen, inactive ones included, whose sprite is
            // the active one: a score of 40 earns two.
            Assert.Equal(2, Scene.Get<UIFinishGame>().GetComponentsInChildren<Image>(true).Count(i => i.name.StartsWith("starImages_") && i.sprite.name == "activeSprite"));
            Assert.Equal(5, Scene.Resources.TotalMoney);
            Assert.True(Scene.Resources.LevelManager.Words[1].IsAvailable);
            // The saved level info must begin with level 1's record and its score of 40, so the
            // result reached PlayerPrefs and not only memory.
            Assert.StartsWith("[{\"id\":1,\"av\":\"t\",\"sc\":40,", PlayerPrefs.GetString(LevelManager.EN_USER_LEVEL_INFO));
        }

        [Fact]
        public void UnequalDropLeavesBothTilesAndAnEqualDropStillMerges()
        {
            PlayWord(1);
            // B dropped on A is unequal, so the line must read as the MergeFirstWord layout, with
            // nothing moved.
            Scene.Drag(-1.56f, Bottom, -0.78f, Bottom);
            Assert.Contains("-4.20 | A B A . . D C", Scene.ShowField());
            // A over B onto A, then the same drag of B onto the B it made.
            Scene.Drag(-2.34f, Bottom, -2.34f, Bottom + 0.78f, -0.78f, Bottom + 0.78f, -0.78f, Bottom);
            Scene.Drag(-1.56f, Bottom, -0.78f, Bottom);
            // A onto A made a B at -0.78, and the B beside it merged into C there, which leaves
            // the two left cells empty.
            Assert.Contains("-4.20 | . . C . . D C", Scene.ShowField());
        }

        [Fact]
        public void RockInABunchBreaksWhenItsLetterMergesAway()
        {
            // The merge is on the second line from the bottom: 9 points.
            Assert.Equal(9, MergeAwayFromSpecialTile(RenderLetterElement.RockWeight));
            // The rock was bunched with the letter that merged away, so no rock remains.
            Assert.DoesNotContain(Scene.Field.RenderLettersOnField, l => l.IsRock());
        }

        [Fact]
        public void KeyOnChestGivesTheChestsCoins()
        {
            PlayWord(8, step: TutorialStep.ChestBunch);
            RenderLetterElement chest = Scene.Field.RenderLettersOnField.Single(l => l.IsChest());
            RenderLetterElement key = Scene.Field.RenderLettersOnField.Single(l => l.IsKeyChest());
            // The expected total is the current coins plus the chest's MatchBonusId, taken before
            // the drag removes the chest.
            int coins = Scene.Resources.TotalMoney + chest.MatchBonusId;

            Scene.Drag(key.tr.position.x, key.tr.position.y, chest.tr.position.x, chest.tr.position.y);

            Assert.Equal(coins, Scene.Resources.TotalMoney);
            // Neither the chest nor any other tile of at least the chest's weight remains, and the
            // score stays 0, so opening a chest earns coins but no points.
            Assert.DoesNotContain(Scene.Field.RenderLettersOnField, l => l.Weight >= RenderLetterElement.ChestWeight);
            Assert.Equal(0, Scene.Field.GameScore);
        }

        [Fact]
        public void FreezeTileLeftAloneStopsTheRise()
        {
            MergeAwayFromSpecialTile(RenderLetterElement.FreezeTimeWeight);
            Assert.True(Scene.Field.IsUsedFreezeTime);
            // Once the freeze tile is used, the line's rise must stand still: after five seconds
            // UpLinePercentage is the value read before.
            float risen = Scene.Field.UpLinePercentage;
            Scene.Wait(5f);
            Assert.Equal(risen, Scene.Field.UpLinePercentage);
        }

        [Fact]
        public void TopLetterTileLeftAloneCastsTheTopLetters()
        {
            bool cast = false;
            // IsUsedCastTopLetter is true only while the cast runs, so each tween step polls it
            // and keeps any true. Scene is null until StartGame returns, and the check stops a
            // step inside it from reading a field of null.
            Action<float> watch = dt => cast |= Scene != null && Scene.Field.IsUsedCastTopLetter;
            Engine.OnTweenStep += watch;
            MergeAwayFromSpecialTile(RenderLetterElement.CastTopWeight);
            // The handler is reached through Engine and not through this scene, so it is removed
            // before any assertion can throw and leave it attached.
            Engine.OnTweenStep -= watch;
            Assert.True(cast);
            // After the cast ends the flag is false again and no top-letter tile is left.
            Assert.False(Scene.Field.IsUsedCastTopLetter);
            Assert.DoesNotContain(Scene.Field.RenderLettersOnField, l => l.IsCastTop());
        }

        [Theory]
        [InlineData("AnimScoreEffect")]
        [InlineData("AnimStoneDestroy")]
        public void AnEffectStartedOverAFreezeEffectStaysWhereItStarted(string effect)
        {
            PlayWord(1, returning: true);
            // One match effect is used twice: first for the freeze on tile 0, then for the chosen
            // effect on tile 1.
            MatchEffectController match = Scene.Get<GameParticles>().GetNotActiveMatchEffect();
            RenderLetterElement frozen = Scene.Field.RenderLettersOnField[0], scored = Scene.Field.RenderLettersOnField[1];
            match.AnimFreezeTime(Scene.Field, frozen);
            if (effect == "AnimScoreEffect")
            {
                match.AnimScoreEffect(Scene.Field, scored, 10);
            }
            else
            {
                match.AnimStoneDestroy(Scene.Field, scored);
            }
            // The position is read before the frozen tile moves up one unit, so the effect must
            // stay at the scored tile and not follow the freeze target.
            Vector3 at = scored.tr.position;
            frozen.tr.position += new Vector3(0f, 1f, 0f);
            Scene.Wait(0.1f);
            Assert.Equal(at, match.transform.position);
        }

        [Fact]
        public void ColumnAtTheTopEndsTheGameButAHeldTileDoesNot()
        {
            PlayWord(1, returning: true);
            RenderLetterElement top = Scene.Field.RenderLettersOnField.OrderByDescending(l => l.tr.position.y).First();
            float x = top.tr.position.x, y = top.tr.position.y;
            // The event data is made with no event system. Point sets Input.mousePosition before
            // each handler call, and that is the only place a position is given.
            PointerEventData pointer = new PointerEventData(null);
            Point(x, y);
            Scene.Field.OnBeginDrag(pointer);
            // The held tile goes up to y 1, then twice to 3.6 near the top, then back to where it
            // started. After each half-second wait the game is still Active, so a dragged tile
            // never triggers the loss.
            foreach (float to in new[] { 1f, 3.6f, 3.6f, y })
            {
                Point(x, to);
                Scene.Field.OnDrag(pointer);
                Scene.Wait(0.5f);
                Assert.Equal(GameProcess.Active, Scene.Resources.Process);
            }
            Scene.Field.OnEndDrag(pointer);

            Lose();
            Assert.Contains("UIGameOver", Screens());
            Assert.False(Scene.Field.gameObject.activeInHierarchy);
            // Word index 0 is level 1; the loss counts one failed attempt.
            Assert.Equal(1, Scene.Resources.LevelManager.Words[0].FailedAttemptsCount);
        }

        [Theory]
        [InlineData("ClickContinueAfterGameOver", 50, GameProcess.Active, 0, false)]
        [InlineData("ClickContinueAfterGameOver", 49, GameProcess.ShopMoney, 49, false)]
        [InlineData("ClickContinueGameRewarded", 0, GameProcess.Active, 0, false)]
        [InlineData("ClickRepeatGame", 0, GameProcess.Active, 0, true)]
        [InlineData("ClickCloseGameOverPanel", 0, GameProcess.Map, 0, false)]
        public void LostGameContinuesRepeatsOrLeaves(string handler, int coins, GameProcess process, int coinsLeft, bool newField)
        {
            PlayWord(1, returning: true);
            Lose();
            // shown starts at -1 so that the handler keeps only the first score announced after
            // the tap.
            int score = Scene.Field.GameScore, shown = -1, created = 0;
            Scene.Field.OnChangeGameScore += s => shown = shown < 0 ? s : shown;
            Scene.Field.OnCreateLevel += w => created++;
            // Coins are set after the loss, so each row decides whether the paid continue can be
            // afforded.
            Scene.Resources.TotalMoney = coins;

            Tap("UIController." + handler);
            Scene.Wait(1f);

            Assert.Equal(process, Scene.Resources.Process);
            Assert.Equal(coinsLeft, Scene.Resources.TotalMoney);
            // The game-over screen is still listed only when the money shop opened over it, as in
            // the 49-coin row, where nothing is charged.
            Assert.Equal(process == GameProcess.ShopMoney, Screens().Contains("UIGameOver"));
            if (process == GameProcess.Active)
            {
                Assert.True(Scene.Field.gameObject.activeInHierarchy);
                Assert.Equal(newField ? 1 : 0, created);
                // A continue keeps the score and holds the rise; a repeat starts over.
                Assert.Equal(!newField, Scene.Field.IsUsedFreezeTime);
                Assert.Equal(newField ? 0 : score, shown);
            }
        }

        [Fact]
        public void PauseHoldsTheRiseThenResumesOrRestarts()
        {
            PlayWord(1, returning: true);
            int lines = 0, created = 0;
            Scene.Field.OnGenerateNewLine += () => lines++;
            Scene.Field.OnCreateLevel += w => created++;

            Tap("UIController.ClickPauseGame");
            Assert.Equal(GameProcess.Pause, Scene.Resources.Process);
            Assert.Contains("UIPause", Screens());
            float risen = Scene.Field.UpLinePercentage;
            Scene.Wait(20f);
            // Twenty seconds of pause produce no new line and no rise.
            Assert.Equal(0, lines);
            Assert.Equal(risen, Scene.Field.UpLinePercentage);

            Tap("UIController.ClickClosePauseGame");
            Scene.Wait(9f);
            Assert.Equal(GameProcess.Active, Scene.Resources.Process);
            Assert.DoesNotContain("UIPause", Screens());
            // Lines count from the subscription, so the single line comes from the nine seconds
            // after the pause closed.
            Assert.Equal(1, lines);

            Tap("UIController.ClickPauseGame");
            Scene.Wait(1f);
            // Playing again from the pause rebuilds the level: one OnCreateLevel, score 0, and a
            // rise below 1 from the start.
            Tap("UIController.ClickPlayGame", "0");
            Assert.Equal(GameProcess.Active, Scene.Resources.Process);
            Assert.Equal(1, created);
            Assert.Equal(0, Scene.Field.GameScore);
            Assert.True(Scene.Field.UpLinePercentage < 1f);
        }

        // OIL: O 14, I 8, L 11; a letter below the start is shifted up by the alphabet's length - 1.
        [Theory]
        [InlineData(0, null, 8, 14)]
        [InlineData(10, null, 11, 8 + 25)]
        [InlineData(10, "L", 14, 8 + 25)]
        [InlineData(10, "IO", 11, 11)]
        [InlineData(10, "OIL", int.MaxValue, int.MinValue)]
        public void LetterWeightsWrapBelowTheStartAndSkipExcludedLetters(int startGenNum, string without, int min, int max)
        {
            StartGame();
            LevelManager levels = Scene.Resources.LevelManager;
            Word word = (Word)levels.Words[6].Clone();
            // Index 6 is the seventh word, OIL.
            Assert.Equal("OIL", word.WordValue);
            word.StartGenNum = startGenNum;
            Assert.Equal(min, levels.GetMinWeightLetter(word, without?.ToCharArray()));
            Assert.Equal(max, levels.GetMaxWeightLetter(word, without?.ToCharArray()));
        }

        [Theory]
        [InlineData(0, 10)]
        [InlineData(10, 5)]
        [InlineData(30, 2)]
        [InlineData(48, 0)]
        [InlineData(500, 0)]
        public void FinishPaysByNewStars(int bestScore, int money)
        {
            StartGame();
            Tap("UIGDPR.ClickAccept");
            // Sets word 1's stored best before the level is played. The rows show the payment
            // falling as that best rises, down to none from 48, which the played score at least
            // reaches.
            Scene.Resources.LevelManager.SetWordScore(1, bestScore);
            // The returning player's start field, all A, merges at once: three stars' worth.
            Bed();
            PlayWord(1, returning: true, start: false);
            Assert.True(Scene.Field.GameScore >= 48);
            TapDeveloperTool("FinishCurrentWord");
            Assert.Equal(GameProcess.FinishLevel, Scene.Resources.Process);
            Assert.Equal(money, Scene.Resources.TotalMoney);
            // A lower score keeps the best.
            Assert.Equal(Math.Max(bestScore, Scene.Field.GameScore), Scene.Resources.LevelManager.Words[0].Score);
        }

        [Fact]
        public void EachLossEndsTheGameOnce()
        {
            PlayWord(1, returning: true);
            int overs = 0, atTop = 0, losses = 0;
            // At each GameOver the handler counts the tiles whose top, y plus 0.35, is above 3.4,
            // using the same border numbers as the game.
            Scene.Resources.OnChangeGameProcess += p =>
            {
                if (p == GameProcess.GameOver)
                {
                    overs++;
                    atTop = Scene.Field.RenderLettersOnField.Count(l => l.tr.position.y + 0.35f > 3.4f);
                }
            };
            // Lose (and continue) until several tiles meet the border in the same step.
            do
            {
                if (losses > 0)
                {
                    // Each repeat pays 50 coins, the amount the continue row above shows is enough
                    // to go on.
                    Scene.Resources.TotalMoney = 50;
                    Tap("UIController.ClickContinueAfterGameOver");
                }
                Lose();
                losses++;
                // One GameOver per loss: if several tiles reached the border in one step and each
                // ended the game, overs would run ahead of losses.
                Assert.Equal(losses, overs);
            }
            while (atTop < 2 && losses < 6);
            Assert.True(atTop > 1);
            Assert.Equal(losses, Scene.Resources.LevelManager.Words[0].FailedAttemptsCount);
        }

        /// <summary>
        /// Word 1 made the short word the guided field finishes in four merges (the data's word 1 takes
        /// more than nine).
        /// </summary>
        private void Bed()
        {
            Word word = Scene.Resources.LevelManager.Words[0];
            word.WordValue = "BED";
            // Letters is rebuilt with only letterValue set, so it matches the new value.
            word.Letters = "BED".Select(c => new WordLetter { letterValue = c }).ToArray();
            // StartGenNum 0 gives the strip UVWXYZABCDEF that the first test checks.
            word.StartGenNum = 0;
        }

        /// <summary>
        /// Starts the game (unless start is false), then plays the word from the map: as a new
        /// player, a returning one (tutorial done), or at a tutorial step with all words open.
        /// </summary>
        private void PlayWord(int level, bool returning = false, TutorialStep? step = null, bool start = true)
        {
            if (start)
            {
                StartGame();
                Tap("UIGDPR.ClickAccept");
            }
            // All words are opened through the developer panel before the step is forced, so the
            // map can reach levels past the player's progress.
            if (step != null)
            {
                TapDeveloperTool("ClickOpenAllWords");
                Scene.Resources.StepTutorial = step.Value;
            }
            // Applied after step, so if both are given the tutorial ends at FinishTutorial.
            if (returning)
            {
                Scene.Resources.IsNeedShowTutorial = false;
                Scene.Resources.StepTutorial = TutorialStep.FinishTutorial;
            }
            Tap("UIController.ClickToMap");
            Scene.Wait(1f);
            // TapMap fails the test when the level can't be tapped on the map.
            Assert.True(Scene.TapMap(level));
            Scene.Wait(1f);
            Tap("UIController.ClickPlayGame", "0");
            Scene.Wait(2f);
            Assert.Equal(GameProcess.Active, Scene.Resources.Process);
        }

        /// <summary>
        /// The rock tutorial's field (word 7), its rock turned into the given tile as a rising line
        /// makes one; the bunch's letter merges away and leaves the tile alone. Answers the merge's points.
        /// </summary>
        private int MergeAwayFromSpecialTile(int weight)
        {
            PlayWord(7, step: TutorialStep.RockBunch);
            // The rock tutorial's field has exactly one rock; Single throws otherwise.
            RenderLetterElement special = Scene.Field.RenderLettersOnField.Single(l => l.IsRock());
            special.SetNewWeight(weight);
            // Single also requires the rock's motion to hold exactly one other tile, the bunched
            // letter.
            RenderLetterElement bunched = special.Motion.renderLetters.Single(l => l != special);
            // The free tile has the bunched tile's weight, is outside its bunch and is off the
            // bottom line, so it can be carried over.
            RenderLetterElement free = Scene.Field.RenderLettersOnField.Single(l => l.Weight == bunched.Weight && l.Motion != special.Motion && l.tr.position.y > Bottom + 0.1f);
            int points = 0;
            // Only the first score change is kept, which is the merge's points.
            Scene.Field.OnChangeGameScore += s => points = points == 0 ? s : points;
            // Over the special tile, which stops the free one, onto the bunched tile.
            float over = free.tr.position.y + 0.78f;
            Scene.Drag(free.tr.position.x, free.tr.position.y, free.tr.position.x, over, bunched.tr.position.x, over, bunched.tr.position.x, bunched.tr.position.y);
            return points;
        }

        /// <summary>
        /// Presses M (a new line at once) until a column reaches the top.
        /// </summary>
        private void Lose()
        {
            // At most 30 presses, 0.8 seconds apart; the loop stops as soon as the process leaves
            // Active.
            for (int i = 0; i < 30 && Scene.Resources.Process == GameProcess.Active; i++)
            {
                Scene.Key("M");
                Scene.Wait(0.8f);
            }
            Assert.Equal(GameProcess.GameOver, Scene.Resources.Process);
        }

        private static void Point(float x, float y)
        {
            // Converts world coordinates to the screen position the drag handlers are given
            // through Input.
            Input.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(x, y, 0f));
        }

        private string Screens()
        {
            // The dump's first line that starts with "screens:" lists the open screens; First
            // throws if there is none.
            return Scene.Show().Split('\n').First(line => line.StartsWith("screens:"));
        }

        private string Strip()
        {
            // One character per strip entry: the last character of each trimmed dump line for the
            // top alphabet list, in dump order.
            return string.Concat(Scene.Show().Split('\n').Where(line => line.StartsWith("Canvas/activeGame/topAlphabetList_")).Select(line => line.Trim().Last()));
        }

        private float StripX()
        {
            return Scene.Get<UIActiveGame>().GetComponentsInChildren<RectTransform>(true).First(t => t.name == "topAlphabetGrid").anchoredPosition.x;
        }

        private int[] Crowned()
        {
            // Each tile needs a crownSprite child, or First throws.
            return Scene.Field.RenderLettersOnField.Where(l => l.GetComponentsInChildren<SpriteRenderer>(true).First(s => s.name == "crownSprite").gameObject.activeSelf).Select(l => l.Weight).ToArray();
        }

        /// <summary>
        /// The word's letters, upper case when open.
        /// </summary>
        private string Opened()
        {
            return string.Concat(Scene.Field.CurrentWord.Letters.Select(l => l.isOpen ? char.ToUpperInvariant(l.letterValue) : char.ToLowerInvariant(l.letterValue)));
        }
    }
}
