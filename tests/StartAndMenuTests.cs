/*
 * Drives the whole game scene through taps, key presses and simulated waits to check the first
 * start, consent, language switching, the map, the word card, energy, the developer panel, the
 * finish and rate-us popups and the back key. There are also direct checks of star, coin-reward
 * and saved-progress calculations on LevelManager. Every scene test begins with StartGame and
 * reaches its screen through the helpers below. Progress writes scores into the level data.
 * OpenCard and Play tap through the map. ChangeLanguage goes through the language popup. The waits
 * after each tap give transitions time to finish before the next assertion reads the state.
 */
using System;
using System.IO;
using System.Linq;
using net.priririx.Extension;
using net.priririx.Lang;
using net.priririx.words;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class StartAndMenuTests : GameTest
    {
        /// <summary>
        /// Read through Scene.Resources on every access rather than cached, so it follows whatever
        /// LevelManager the current Scene holds.
        /// </summary>
        private LevelManager Levels { get { return Scene.Resources.LevelManager; } }

        /// <summary>
        /// Uses activeInHierarchy, so a component also counts as hidden when any of its parents is
        /// inactive.
        /// </summary>
        private bool Shown<T>() where T : Component
        {
            return Scene.Get<T>().gameObject.activeInHierarchy;
        }

        private static T Part<T>(Component owner, string name) where T : Component
        {
            // The true argument includes inactive children, and Unity also returns the owner
            // itself if it matches. First throws when no component of that type has the name,
            // which fails the test at once.
            return owner.GetComponentsInChildren<T>(true).First(c => c.name == name);
        }

        // A player past the tutorial who has scored the first words; the next one is open.
        private void Progress(int scored, int score = 500)
        {
            // Turning the tutorial off first keeps it from covering the menus the tests tap. With
            // scored at 0 only these two flags change.
            Scene.Resources.IsNeedShowTutorial = false;
            Scene.Resources.StepTutorial = TutorialStep.FinishTutorial;
            for (int i = 0; i < scored; i++)
            {
                Levels.Words[i].IsAvailable = true;
                Levels.Words[i].Score = score;
                // Opening the next word after each scored one leaves the word at index scored
                // available. For example, Progress(2, 70) gives Words[0] and Words[1] a score of
                // 70, and Words[3] stays closed, as the restart test checks.
                Levels.SetAvailableNextWord(Levels.Words[i].WordId);
            }
        }

        private void OpenCard(int level)
        {
            Tap("UIController.ClickToMap");
            Scene.Wait(1f);
            // The level is the one-based number on the map. The assertion fails the test when
            // TapMap finds nothing to tap at that level.
            Assert.True(Scene.TapMap(level));
            Scene.Wait(1f);
        }

        private void Play(int level)
        {
            OpenCard(level);
            // The "0" is the argument handed to the play button's handler, the same in every call
            // here.
            Tap("UIController.ClickPlayGame", "0");
            Scene.Wait(2f);
        }

        private void ChangeLanguage(string code)
        {
            // Opens the language popup from the small language button, then picks the entry for
            // the given code.
            Tap("UISmallLangChange.ClickChangeLang");
            Scene.Wait(1f);
            Tap("UILangPopup.ClickChangeLang", code);
            Scene.Wait(2f);
        }

        /// <summary>
        /// Sets money, energy, language and scores after accepting consent, then checks they all
        /// come back after Restart. The energy range allows up to 0.1 of change across the restart.
        /// </summary>
        [Fact]
        public void FirstStartAsksConsentAndTheStateSurvivesARestart()
        {
            StartGame();
            Assert.True(Shown<UIGDPR>());
            Assert.True(Shown<UIMainMenu>());
            Assert.Equal(GameProcess.MainMenu, Scene.Resources.Process);
            Tap("UIGDPR.ClickAccept");
            Assert.False(Shown<UIGDPR>());
            Scene.Resources.TotalMoney = 500;
            Scene.Resources.Energy.Value = 20f;
            ChangeLanguage("RU");
            Progress(2, 70);

            Restart();
            Assert.False(Shown<UIGDPR>());
            Assert.Equal(GameProcess.MainMenu, Scene.Resources.Process);
            Assert.Equal(LanguageManager.LanguageList.Russian, LanguageManager.Instance.currentLang);
            Assert.Equal(70, Levels.Words[1].Score);
            Assert.False(Levels.Words[3].IsAvailable);
            Assert.Equal(500, Scene.Resources.TotalMoney);
            Assert.InRange(Scene.Resources.Energy.Value, 20f, 20.1f);
        }

        /// <summary>
        /// English progress of one word scored 120 is hidden in Russian, where the first word has
        /// no score and the second is closed. It returns when English is chosen again. The button,
        /// flag, level data asset, word text and card title all follow the language.
        /// </summary>
        [Fact]
        public void LanguagePopupSwitchesTextsFlagLevelsAndProgress()
        {
            StartGame();
            Tap("UIGDPR.ClickAccept");
            Progress(1, 120);
            ChangeLanguage("RU");
            Assert.False(Shown<UILangPopup>());
            Assert.Equal(LanguageManager.LanguageList.Russian, LanguageManager.Instance.currentLang);
            // The language button's parent holds the text and flag images checked below. Single
            // fails if more than one UISmallLangChange exists.
            Transform button = UnityEngine.Object.FindObjectsOfType<UISmallLangChange>().Single().transform.parent;
            Assert.Equal("Русский", Part<Text>(button, "langText").text);
            Assert.Equal("ruFlag", Part<Image>(button, "flagImage").sprite.name);
            Assert.Equal("_RULevelData", Levels.CurrLevelData.name);
            Assert.Equal("ЁЖИК", Levels.Words[0].WordValue);
            Assert.Equal(0, Levels.Words[0].Score);
            Assert.False(Levels.Words[1].IsAvailable);
            Assert.True(Scene.TapMap(1));
            Scene.Wait(1f);
            Assert.Equal("Уровень 1", Part<Text>(Scene.Get<UICardWord>(), "titleText").text);
            Tap("UIController.ClickToMap");
            Scene.Wait(1f);

            ChangeLanguage("EN");
            Assert.Equal("MILL", Levels.Words[0].WordValue);
            Assert.Equal(120, Levels.Words[0].Score);
            Assert.True(Levels.Words[1].IsAvailable);
            Assert.Equal("enFlag", Part<Image>(button, "flagImage").sprite.name);

            // A destroyed map answers no language change.
            UIMap map = Scene.Get<UIMap>();
            UnityEngine.Object.Destroy(map.gameObject);
            // Unity destroys objects at the end of a frame, so the scene must run before the
            // subscriber list is read.
            Scene.Wait(0.1f);
            // Reads the private OnChangeLang delegate and checks that the map is no longer among
            // its targets.
            Assert.DoesNotContain(map, Field<Action<LanguageManager.LanguageList>>(LanguageManager.Instance, "OnChangeLang").GetInvocationList().Select(d => d.Target));
        }

        /// <summary>
        /// Scoring three words at 60 in another language must not touch the English score of 120.
        /// That language's own three scores and its opened fourth word must still be there after a
        /// round trip through English.
        /// </summary>
        [Theory]
        [InlineData("ES", LanguageManager.LanguageList.Spanish)]
        [InlineData("FR", LanguageManager.LanguageList.French)]
        [InlineData("TR", LanguageManager.LanguageList.Turkish)]
        [InlineData("IT", LanguageManager.LanguageList.Italian)]
        [InlineData("PTRB", LanguageManager.LanguageList.Portuguese)]
        [InlineData("GE", LanguageManager.LanguageList.German)]
        public void EachLanguageKeepsItsOwnProgress(string code, LanguageManager.LanguageList lang)
        {
            StartGame();
            Tap("UIGDPR.ClickAccept");
            Progress(1, 120);
            ChangeLanguage(code);
            Assert.Equal(lang, LanguageManager.Instance.currentLang);
            Assert.Equal(0, Levels.Words[0].Score);
            Progress(3, 60);
            ChangeLanguage("EN");
            Assert.Equal(120, Levels.Words[0].Score);
            ChangeLanguage(code);
            Assert.Equal(60, Levels.Words[2].Score);
            Assert.True(Levels.Words[3].IsAvailable);
        }

        /// <summary>
        /// Chooses English while it is already the current language, then checks that level 4 still
        /// starts with Words[3] as the current word.
        /// </summary>
        [Fact]
        public void MapFindsItsWordsAfterTheSameLanguageIsChosenAgain()
        {
            StartGame();
            Tap("UIGDPR.ClickAccept");
            Progress(3);
            ChangeLanguage("EN");
            Play(4);
            Assert.Equal(GameProcess.Active, Scene.Resources.Process);
            Assert.Equal(Levels.Words[3].WordId, Scene.Field.CurrentWord.WordId);
        }

        /// <summary>
        /// Closing the money shop reached from the energy panel returns to the energy panel, and
        /// closing that returns to the map.
        /// </summary>
        [Fact]
        public void EachCloseGoesBackOneStep()
        {
            StartGame();
            Tap("UIGDPR.ClickAccept");
            Scene.Resources.Energy.Value = 5f;
            Tap("UIController.ClickToMap");
            Scene.Wait(1f);
            Tap("UIController.ClickEnergyPanel");
            Scene.Wait(1f);
            Tap("UIEnergyPanel.ClickRecoveryEnergy");
            Scene.Wait(1f);
            Assert.Equal(GameProcess.ShopMoney, Scene.Resources.Process);
            Tap("UIController.ClickCloseMoneyShop");
            Scene.Wait(1f);
            Assert.Equal(GameProcess.EnergyPanel, Scene.Resources.Process);
            Tap("UIController.ClickCloseEnergyPanel");
            Scene.Wait(1f);
            Assert.Equal(GameProcess.Map, Scene.Resources.Process);
        }

        /// <summary>
        /// With 40 words scored at 500, level 41 is Current and level 42 is Closed. Setting the
        /// first score to 1 makes level 1 show one active star, while level 2 keeps three.
        /// </summary>
        [Fact]
        public void MapShowsStatesStarsScrollsToTheCurrentWordAndOpensItsCard()
        {
            StartGame();
            Tap("UIGDPR.ClickAccept");
            Progress(40);
            Levels.Words[0].Score = 1;
            Tap("UIController.ClickToMap");
            Scene.Wait(1f);
            UIMapElement[] elements = UnityEngine.Object.FindObjectsOfType<UIMapElement>();
            // Maps a one-based level to its map element by comparing the element's Word reference
            // with the level's entry.
            Func<int, UIMapElement> at = level => elements.Single(e => e.Word == Levels.Words[level - 1]);
            Assert.Equal(UIMapElement.MapElementState.Open, at(1).State);
            Assert.Equal(UIMapElement.MapElementState.Current, at(41).State);
            Assert.Equal(UIMapElement.MapElementState.Closed, at(42).State);
            Assert.Equal(new[] { "activeStarSprite", "noActiveStarSprite", "noActiveStarSprite" },
                Enumerable.Range(0, 3).Select(i => Part<Image>(at(1), "starImages_" + i).sprite.name));
            Assert.All(Enumerable.Range(0, 3), i => Assert.Equal("activeStarSprite", Part<Image>(at(2), "starImages_" + i).sprite.name));
            // Level 41 sits on marker 3 of the second group: 3700 + 300 - 620 of 14335.
            Assert.Equal(3380f / 14335f, Scene.Get<UIMap>().Scroll.verticalNormalizedPosition, 3);

            // Tapping the closed level 42 leaves the game on the map. Only the current level opens
            // its card and sets CurrentWordId.
            Assert.True(Scene.TapMap(42));
            Scene.Wait(1f);
            Assert.Equal(GameProcess.Map, Scene.Resources.Process);
            Assert.True(Scene.TapMap(41));
            Scene.Wait(1f);
            Assert.Equal(GameProcess.CardWord, Scene.Resources.Process);
            Assert.Equal(Levels.Words[40].WordId, Levels.CurrentWordId);
        }

        /// <summary>
        /// A scored word's card shows its text, active sprite and score, with two of three score
        /// images active for 40. The first unscored word, level 9, shows only its number, hides the
        /// score panel and shows a cost of 10.
        /// </summary>
        [Fact]
        public void WordCardShowsTheWordAndPlaySpendsEnergyOrOpensTheEnergyPanel()
        {
            StartGame();
            Tap("UIGDPR.ClickAccept");
            Progress(8, 40);
            OpenCard(1);
            UICardWord card = Scene.Get<UICardWord>();
            Assert.Equal("MILL", Part<Text>(card, "titleText").text);
            Assert.Same(Levels.Words[0].SpriteActive, Part<Image>(card, "wordImage").sprite);
            Assert.Equal("40", Part<Text>(card, "scoreText").text);
            Assert.Equal(new[] { "activeSprite", "activeSprite", "noActiveSprite" },
                Enumerable.Range(0, 3).Select(i => Part<Image>(card, "scoreImages_" + i).sprite.name));
            Tap("UIController.ClickToMap");
            Scene.Wait(1f);

            OpenCard(9);
            Assert.Equal("Level 9", Part<Text>(card, "titleText").text);
            Assert.False(Part<RectTransform>(card, "scorePanel").gameObject.activeSelf);
            Assert.Equal("- 10", Part<Text>(card, "costEnergyText").text);
            // With exactly 10 energy, play opens the energy panel and takes nothing. With 50, play
            // takes 10 straight away, before any wait, and the game becomes Active after the wait.
            Scene.Resources.Energy.Value = 10f;
            Tap("UIController.ClickPlayGame", "0");
            Scene.Wait(1f);
            Assert.Equal(GameProcess.EnergyPanel, Scene.Resources.Process);
            Assert.Equal(10f, Scene.Resources.Energy.Value, 1);
            Scene.Resources.Energy.Value = 50f;
            Tap("UIController.ClickPlayGame", "0");
            Assert.Equal(40f, Scene.Resources.Energy.Value, 1);
            Scene.Wait(1f);
            Assert.Equal(GameProcess.Active, Scene.Resources.Process);
        }

        [Fact]
        public void TenTapsOpenTheDeveloperPanelAndItsToolsWork()
        {
            StartGame();
            Tap("UIGDPR.ClickAccept");
            GameObject panel = Part<RectTransform>(Scene.Root.transform, "developerPanel").gameObject;
            // Nine taps leave the developer panel hidden, and Scene.Tap returns false because its
            // buttons cannot be reached. The tenth tap opens it.
            TapDeveloper(9);
            Assert.False(panel.activeInHierarchy);
            Assert.False(Scene.Tap("UIDeveloperCanvas.ClickAddTotalMoney"));
            TapDeveloper(1);
            Assert.True(panel.activeInHierarchy);

            Tap("UIDeveloperCanvas.ClickAddTotalMoney");
            Assert.Equal(1000, Scene.Resources.TotalMoney);
            Tap("UIDeveloperCanvas.ClickOpenAllWords");
            // Opening all words marks the first 90 as available with a score of 500.
            Assert.All(Levels.Words.Take(90), w => Assert.True(w.IsAvailable && w.Score == 500));
            Play(1);
            Tap("UIDeveloperCanvas.FinishCurrentWord");
            Scene.Wait(3f);
            Assert.True(Shown<UIFinishGame>());

            // Removing the saved prefs resets money to 0 and deletes the English level-info key.
            Tap("UIDeveloperCanvas.ClickRemovePlayerPrefs");
            Assert.Equal(0, Scene.Resources.TotalMoney);
            Assert.False(PlayerPrefs.HasKey(LevelManager.EN_USER_LEVEL_INFO));
        }

        /// <summary>
        /// The three bot names on the finish popup are distinct and none of them starts with
        /// "Bot_". Exactly three scores are shown.
        /// </summary>
        [Fact]
        public void FinishPopupRatesThreeBotsFromThreeStarsDown()
        {
            StartGame();
            Tap("UIGDPR.ClickAccept");
            Play(1);
            TapDeveloperTool("FinishCurrentWord");
            Scene.Wait(3f);
            Assert.True(Shown<UISmallRating>());
            Text[] texts = Scene.Get<UISmallRating>().GetComponentsInChildren<Text>();
            Assert.Equal(3, texts.Where(t => t.name == "name" && !t.text.StartsWith("Bot_")).Select(t => t.text).Distinct().Count());
            int[] scores = texts.Where(t => t.name == "score").Select(t => int.Parse(t.text)).ToArray();
            Assert.Equal(3, scores.Length);
            // The first bot scores as three stars, the last as one: the three-star range lies above the one-star range.
            Assert.True(scores[0] > scores[2]);
        }

        /// <summary>
        /// Progress(level - 1) opens the chosen level, and ten taps open the developer panel so the
        /// word can be finished at once. No store page opens while the finish popup is up. It opens
        /// on closing the popup only after word 5 or 20. Going to the main menu and back to the map
        /// does not ask again, so the count stays at one.
        /// </summary>
        [Theory]
        [InlineData(5, true)]
        [InlineData(6, false)]
        [InlineData(20, true)]
        public void RateUsOpensTheStoreAfterFinishingWordsFiveAndTwenty(int level, bool asks)
        {
            StartGame();
            Tap("UIGDPR.ClickAccept");
            Progress(level - 1);
            TapDeveloper(10);
            Play(level);
            Tap("UIDeveloperCanvas.FinishCurrentWord");
            Scene.Wait(3f);
            Assert.Empty(Application.OpenedUrls);
            Tap("UIController.ClickCloseFinishGamePanel");
            Scene.Wait(1f);
            Assert.Equal(asks, Application.OpenedUrls.Contains(RateUs.StoreUrl));
            Tap("UIController.ClickMainMenu");
            Tap("UIController.ClickToMap");
            Scene.Wait(1f);
            Assert.Equal(asks ? 1 : 0, Application.OpenedUrls.Count(u => u == RateUs.StoreUrl));
        }

        [Fact]
        public void LeaderboardAndAchievementsOpenTheGameServices()
        {
            StartGame();
            // Console output is captured so the game-services calls written to it can be found.
            // The original writer is put back before the assertions.
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            Tap("UIController.ClickToRateTable");
            Tap("UIController.ClickToAchievements");
            Console.SetOut(console);
            Assert.Contains("Social.ShowLeaderboardUI", log.ToString());
            Assert.Contains("Social.ShowAchievementsUI", log.ToString());
        }

        /// <summary>
        /// Each Escape steps back from the card to the map, from the map to the main menu, and out
        /// of the language popup. Quitting is requested only by the Escape pressed on the bare main
        /// menu.
        /// </summary>
        [Fact]
        public void BackKeyLeavesTheCardTheMapTheLanguagePopupAndTheGame()
        {
            StartGame();
            Tap("UIGDPR.ClickAccept");
            Progress(0);
            OpenCard(1);
            Scene.Key("Escape");
            Scene.Wait(1f);
            Assert.False(Shown<UICardWord>());
            Assert.True(Shown<UIMap>());
            Scene.Key("Escape");
            Scene.Wait(1f);
            Assert.True(Shown<UIMainMenu>());
            Assert.False(Shown<UIMap>());
            Tap("UISmallLangChange.ClickChangeLang");
            Scene.Wait(1f);
            Scene.Key("Escape");
            Scene.Wait(1f);
            Assert.False(Shown<UILangPopup>());
            Assert.False(Application.QuitRequested);
            Scene.Key("Escape");
            Assert.True(Application.QuitRequested);
        }

        [Fact]
        public void BackKeyPausesTheGameAndButtonsPlayTheClickSound()
        {
            StartGame();
            Tap("UIGDPR.ClickAccept");
            Progress(0);
            Play(1);
            // Button clicks are recorded in AudioSource.Played. The click clip's name carries the
            // integer value of SoundEffects.UIButtonClick.
            Assert.Contains(AudioSource.Played, clip => clip.name == "soundEffects_" + (int)SoundEffects.UIButtonClick);
            Scene.Key("Escape");
            Scene.Wait(1f);
            Assert.Equal(GameProcess.Pause, Scene.Resources.Process);
            Assert.True(Shown<UIPause>());
        }

        /// <summary>
        /// Both overloads must agree: one reads the score from the word, the other takes it as an
        /// argument. With a length of 10, a score of 192 gives one star and 193 gives two.
        /// </summary>
        [Theory]
        [InlineData(3, 0, 0)]
        [InlineData(10, 192, 1)]
        [InlineData(10, 193, 2)]
        [InlineData(5, 48, 3)]
        [InlineData(24, 383, 2)]
        public void StarsFollowTheScoreAgainstTheWordLength(int length, int score, int stars)
        {
            // The LevelManager is added to an inactive object, so Unity does not run its Awake or
            // OnEnable. Only the calculation is exercised, without a scene.
            GameObject holder = new GameObject("Levels");
            holder.SetActive(false);
            LevelManager levels = holder.AddComponent<LevelManager>();
            Word word = new Word { Letters = new WordLetter[length], Score = score };
            Assert.Equal(stars, levels.CalculationStars(word));
            word.Score = 0;
            Assert.Equal(stars, levels.CalculationStars(word, score));
        }

        // MILL: the highest letter M (weight 12) from StartGenNum 6 gives delta 7; with M open, L gives 6;
        // with every letter open, the whole word counts again.
        [Theory]
        [InlineData(3, 0, 350, 525)]
        [InlineData(-1, 0, 350, 525)]
        [InlineData(2, 0, 280, 420)]
        [InlineData(1, 0, 16, 280)]
        [InlineData(0, 0, 0, 1)]
        [InlineData(3, 1, 294, 441)]
        [InlineData(3, 4, 350, 525)]
        public void CoinRewardStaysInTheRangeOfItsStars(int stars, int opened, int min, int maxExclusive)
        {
            StartGame();
            // Works on a clone of the first word, so opening letters here is kept apart from the
            // level's own word.
            Word mill = (Word)Levels.Words[0].Clone();
            for (int i = 0; i < opened; i++)
            {
                mill.Letters[i].isOpen = true;
            }
            // The reward is random, so 300 draws are checked against the range. The upper bound is
            // exclusive, hence the minus one.
            for (int i = 0; i < 300; i++)
            {
                Assert.InRange(Levels.CalculationRndScoreByStars(mill, stars), min, maxExclusive - 1);
            }
        }

        /// <summary>
        /// The entry with id 2 lands on Words[1] and replaces its availability, its score and, when
        /// fl is present, its failed attempts; without fl the earlier 4 is kept. An unknown id or
        /// truncated JSON leaves the word as Progress set it: available, 30 and 4.
        /// </summary>
        [Theory]
        [InlineData("[{'id':2,'av':'t','sc':77,'fl':1}]", true, 77, 1)]
        [InlineData("[{'id':2,'av':'f','sc':5}]", false, 5, 4)]
        [InlineData("[{'id':999,'av':'t','sc':77,'fl':1}]", true, 30, 4)]
        [InlineData("[{'id':2,'av':'t','sc':77", true, 30, 4)]
        public void LoadingSavedProgressTakesWhatTheSaveHolds(string json, bool available, int score, int failed)
        {
            StartGame();
            Progress(2, 30);
            Levels.Words[1].FailedAttemptsCount = 4;
            // The cases are written with single quotes and turned into JSON double quotes here.
            Levels.LoadUserDataFromJson(json.Replace('\'', '"'));
            Assert.Equal(available, Levels.Words[1].IsAvailable);
            Assert.Equal(score, Levels.Words[1].Score);
            Assert.Equal(failed, Levels.Words[1].FailedAttemptsCount);
        }
    }
}
