/*
 * Holds shared state for the scene. Money, best score, the tutorial step and player flags are read
 * from and written to PlayerPrefs on every access. The game process is kept in a field with a
 * stack of earlier processes. Awake stores the first-start time. Start builds the level data for
 * the current language, subscribes to language changes to rebuild it, and enters the main menu. A
 * pause or a call to SaveAllToPlayerPrefs writes the level progress and flushes PlayerPrefs to
 * disk.
 */
using System;
using System.Collections.Generic;
using net.priririx.Lang;
using UnityEngine;

namespace net.priririx.words
{
    /// <summary>
    /// Scene-wide state: the game process, the tutorial step, money and the player's flags, all
    /// kept in PlayerPrefs, and the managers set in the scene.
    /// </summary>
    public class ResourceManager : SceneSingleton<ResourceManager>
    {
        private const string TOTAL_MONEY = "TOTAL_MONEY";
        private const string BEST_SCORE = "BEST_SCORE";
        private const string STEP_TUTORIAL = "STEP_TUTORIAL";
        private const string IS_NEED_SHOW_TUTORIAL = "IS_NEED_SHOW_TUTORIAL";
        private const string IS_NO_ADS = "IS_NO_ADS";
        private const string IS_NEED_SHOWING_RATE_US = "IS_NEED_SHOWING_RATE_US";
        private const string FIRST_LAUNCH_GAME = "FIRST_LAUNCH_GAME";

        public event _ChangeGameProcessDelegate OnChangeGameProcess;
        public event _SimpleDelegate<TutorialStep> OnChangeTutorialStep;
        public event _SimpleDelegate<int> OnChangeTotalMoney;
        public event _SimpleDelegate<bool> OnSaveAllData;

        [SerializeField] private AudioManager audioManager;
        [SerializeField] private LevelManager levelManager;
        [SerializeField] private Energy energy;
        [SerializeField] private Booster bFreezeTime;
        [SerializeField] private Booster bCastTopLetter;
        [SerializeField] private BonusMoneyOffer bonusMoneyOffer;

        /// <summary>
        /// Starts as None, so the first ChangeGameProcess, made from Start, pushes None as the
        /// bottom of the stack.
        /// </summary>
        private GameProcess process = GameProcess.None;
        private readonly Stack<GameProcess> prevProcesses = new Stack<GameProcess>();
        /// <summary>
        /// Null means no word list has been built yet, so the first InitLevelData always calls
        /// Init.
        /// </summary>
        private LanguageManager.LanguageList? levelDataLang;

        public AudioManager Audio { get { return audioManager; } }
        public LevelManager LevelManager { get { return levelManager; } }
        public Energy Energy { get { return energy; } }
        public Booster BFreezeTime { get { return bFreezeTime; } }
        public Booster BCastTopLetter { get { return bCastTopLetter; } }
        public BonusMoneyOffer BonusMoneyOffer { get { return bonusMoneyOffer; } }
        public GameProcess Process { get { return process; } }

        public TutorialStep StepTutorial
        {
            // With nothing saved, the tutorial starts at SelectLevel.
            get { return (TutorialStep)PlayerPrefs.GetInt(STEP_TUTORIAL, (int)TutorialStep.SelectLevel); }
            set
            {
                PlayerPrefs.SetInt(STEP_TUTORIAL, (int)value);
                OnChangeTutorialStep?.Invoke(value);
            }
        }

        public bool IsNeedShowTutorial
        {
            // With nothing saved, the tutorial is shown.
            get { return PlayerPrefs.GetInt(IS_NEED_SHOW_TUTORIAL, 1) == 1; }
            set { PlayerPrefs.SetInt(IS_NEED_SHOW_TUTORIAL, value ? 1 : 0); }
        }

        public int TotalMoney
        {
            get { return PlayerPrefs.GetInt(TOTAL_MONEY, 0); }
            set
            {
                PlayerPrefs.SetInt(TOTAL_MONEY, value);
                OnChangeTotalMoney?.Invoke(value);
            }
        }

        public int BestScore
        {
            get { return PlayerPrefs.GetInt(BEST_SCORE, 0); }
            set { PlayerPrefs.SetInt(BEST_SCORE, value); }
        }

        public bool IsNoAds
        {
            get { return PlayerPrefs.GetInt(IS_NO_ADS, 0) == 1; }
            set { PlayerPrefs.SetInt(IS_NO_ADS, value ? 1 : 0); }
        }

        public bool IsNeedShowingRateUs
        {
            get { return PlayerPrefs.GetInt(IS_NEED_SHOWING_RATE_US, 0) == 1; }
            set { PlayerPrefs.SetInt(IS_NEED_SHOWING_RATE_US, value ? 1 : 0); }
        }

        /// <summary>
        /// Unix time of the first start, stored at that start.
        /// </summary>
        public double FirstLaunchGame
        {
            // The value is stored as a string because PlayerPrefs has no double. It is written and
            // parsed with the device's current culture.
            get { return Convert.ToDouble(PlayerPrefs.GetString(FIRST_LAUNCH_GAME, "0")); }
        }

        private void Awake()
        {
            // HasKey keeps the first stored start time, so later starts do not overwrite it.
            if (!PlayerPrefs.HasKey(FIRST_LAUNCH_GAME))
            {
                PlayerPrefs.SetString(FIRST_LAUNCH_GAME, Helpers.GetCurrentUnixTimestamp().ToString());
            }
        }

        /// <summary>
        /// Runs after every Awake, so the language manager has read the saved language.
        /// </summary>
        private void Start()
        {
            InitLevelData();
            LanguageManager.Instance.OnChangeLang += LanguageManager_OnChangeLang;
            ChangeGameProcess(GameProcess.MainMenu);
        }

        private void OnDestroy()
        {
            // At teardown the language manager may already be gone. The check avoids touching it
            // then.
            if (!LanguageManager.IsNull)
            {
                LanguageManager.Instance.OnChangeLang -= LanguageManager_OnChangeLang;
            }
        }

        private void OnApplicationPause(bool pause)
        {
            if (pause)
            {
                // Saving happens only on entering pause, not on resuming.
                SaveAllToPlayerPrefs();
            }
        }

        /// <summary>
        /// Re-creates the word list only for another language than the one it was loaded for, so
        /// the existing words keep their objects; the saved progress is loaded either way.
        /// </summary>
        private void InitLevelData()
        {
            if (levelDataLang != LanguageManager.Instance.currentLang)
            {
                levelDataLang = LanguageManager.Instance.currentLang;
                levelManager.Init();
            }
            // Progress is reloaded even when the list is kept, so the words reflect the stored
            // state.
            levelManager.LoadFromPlayerPrefs();
        }

        private void LanguageManager_OnChangeLang(LanguageManager.LanguageList lang)
        {
            InitLevelData();
        }

        /// <summary>
        /// Keeps the process it leaves on a stack, so each ChangePrevGameProcess goes back one step.
        /// </summary>
        public void ChangeGameProcess(GameProcess newProcess)
        {
            // Example: None to MainMenu to Game leaves a stack of MainMenu over None.
            // ChangePrevGameProcess then returns to MainMenu, then to None.
            prevProcesses.Push(process);
            process = newProcess;
            OnChangeGameProcess?.Invoke(newProcess);
        }

        public void ChangePrevGameProcess()
        {
            // Going back pushes nothing, so it cannot be undone. An empty stack gives None.
            process = prevProcesses.Count > 0 ? prevProcesses.Pop() : GameProcess.None;
            OnChangeGameProcess?.Invoke(process);
        }

        public void SaveAllToPlayerPrefs()
        {
            // Level progress is written into PlayerPrefs first, so the following Save flushes it
            // to disk together with the other keys.
            levelManager.SaveUserLevelToPlayerPrefs();
            PlayerPrefs.Save();
            OnSaveAllData?.Invoke(true);
        }
    }
}
