/*
 * Drives the game's screens and popups from one event: it subscribes to ResourceManager's
 * game-process change and, for each new process, hides the popups that are open and shows the
 * panels that belong to it, using DOTween slides and fades. The public button handlers mostly play
 * a click sound and ask ResourceManager for a new process, so the visible change happens in the
 * event handler, not in the handler that was clicked. All popup shows and hides share one sequence
 * field, and any sequence still playing is completed before the next one starts. One full-screen
 * image covers panel swaps, and a second one dims the background behind popups. The Escape key is
 * turned into the back action that fits the current process.
 */
using UnityEngine.UI;
using DG.Tweening;
using net.priririx.Lang;
using net.priririx.ads;
using UnityEngine;

namespace net.priririx.words {
    /// <summary>
    /// Holds the scene references for every panel and popup. Its state is limited to the two tween
    /// fields below; which screen is current is read from ResourceManager.Instance.Process.
    /// </summary>
    public class UIController : MonoBehaviour {
        /// <summary>
        /// Switched on when play starts and off on game over. The play handlers call ResetGame or
        /// ContinueGame on it after the process has been changed to Active.
        /// </summary>
        [SerializeField] GameField gameField;

        [Header("UI")]
        [SerializeField] Canvas canvas;
        [SerializeField] UIActiveGame activeGame;
        [SerializeField] UIFinishGame finishGame;
        [SerializeField] UIGameOver gameOver;
        [SerializeField] UIPause pauseGame;
        [SerializeField] UIMainMenu mainMenu;
        [SerializeField] UICardWord cardWord;
        [SerializeField] UIShopMoney shopMoney;
        [SerializeField] UIShopBoosters shopBoosters;
        [SerializeField] UIEnergyPanel energyPanel;
        [SerializeField] UISettings settings;
        [SerializeField] UIGiftPopup giftPopup;
        [SerializeField] UIBoosterDetailPopup boosterDetailPopup;
        /// <summary>
        /// Full-screen image. AnimActivePanel and AnimFade drive its alpha toward 1 and back to 0
        /// to hide panel swaps.
        /// </summary>
        [SerializeField] Image fadeArea;
        /// <summary>
        /// Background dimmer for popups. It is faded to 0.47 while a popup slides in, and faded to
        /// 0 on hide only in the processes listed in AnimHidePopup.
        /// </summary>
        [SerializeField] Image fadeAreaPopup;
        [SerializeField] GameObject loadingPanel;
        [SerializeField] UIBigPopupWindow bigPopupWindow;
        [SerializeField] UITutorial tutorial;
        [SerializeField] UIMap map;
        /// <summary>
        /// Switched on and off together with map in the Active, MainMenu, Map and social branches.
        /// </summary>
        [SerializeField] GameObject uiMap;
        [SerializeField] UIFirstDaySpecialOfferPopup firstDayOfferPopup;
        [SerializeField] UIBonusMoneySpecialOfferPopup bonusMoneyOfferPopup;
        [SerializeField] UILangPopup langPopup;
        [SerializeField] UIGDPR gdpr;

        [Header("Social")]
        [SerializeField] UILoginPopup socialLogin;
        [SerializeField] UIVkPanel vkPanel;
        [SerializeField] UIVkFriends vkFriends;
        [SerializeField] UIFbPanel fbPanel;

        /// <summary>
        /// The one sequence for the latest popup show or hide. A new show or hide calls Kill(true)
        /// on it while it plays, which completes it first, so the earlier panel ends at its target
        /// position and its completion callback still runs.
        /// </summary>
        private Sequence activePopupSeq;
        /// <summary>
        /// Pending delayed call from ShowBonusMoneyOffer. It is kept so that a repeat call or
        /// StopTweenBonusMoneyOffer can kill it before it fires.
        /// </summary>
        private Tween buyBonusMoneyOfferTween;


        public UIBoosterDetailPopup BoosterDetailPopup {
            get { return boosterDetailPopup; }
        }

        public UIBigPopupWindow BigPopupWindow {
            get { return bigPopupWindow; }
        }

        public UIShopBoosters ShopBoosters {
            get { return shopBoosters; }
        }

        public UIGiftPopup GiftPopup {
            get { return giftPopup; }
        }

        public Canvas UICanvas {
            get { return canvas; }
        }

        public UIFirstDaySpecialOfferPopup FirstDayOfferPopup {
            get { return firstDayOfferPopup; }
        }

        public UIBonusMoneySpecialOfferPopup BonusMoneyOfferPopup {
            get { return bonusMoneyOfferPopup; }
        }

        void Start() {
            // GetInt returns the default 0 when the key is absent, so the consent panel shows on
            // first launch. It also shows for any stored 0. Nothing in this class writes the key.
            if(PlayerPrefs.GetInt("ACCEPT_GDPR", 0) == 0) {
                gdpr.gameObject.SetActive(true);
            }
        }

        void OnEnable() {
            // Subscribing here and unsubscribing in OnDisable means that a disabled controller
            // ignores process changes.
            ResourceManager.Instance.OnChangeGameProcess += ResourceManager_OnChangeGameProcess;
        }

        void OnDisable() {
            // The IsNull check lets the controller skip touching Instance when ResourceManager
            // reports that it is gone.
            if(!ResourceManager.IsNull) {
                ResourceManager.Instance.OnChangeGameProcess -= ResourceManager_OnChangeGameProcess;
            }
        }

        void Update() {
            // Escape is ignored completely while the tutorial is shown, so a tutorial step can't
            // be skipped with the back key.
            if(Input.GetKeyDown(KeyCode.Escape)) {
                if(!tutorial.IsTutorialShown()) {
                    bool isHideAnyPopup = false;
                    // The two offer popups take priority over the process. If either one is open,
                    // this press only hides it, and the process-based action below is skipped.
                    if(firstDayOfferPopup.gameObject.activeSelf) {
                        AnimHidePopupToTop(firstDayOfferPopup);
                        isHideAnyPopup = true;
                    }

                    if(bonusMoneyOfferPopup.gameObject.activeSelf) {
                        AnimHidePopupToTop(bonusMoneyOfferPopup);
                        isHideAnyPopup = true;
                    }

                    if(!isHideAnyPopup) {
                        // Each process gets the back action that fits it. In Active, Escape
                        // pauses. In Pause, Settings and SelectLevel it goes to the main menu. On
                        // MainMenu it quits the application. Any process without a case, for
                        // example GameOver, also falls to the main menu.
                        switch(ResourceManager.Instance.Process) {
                            case GameProcess.MainMenu:
                                Application.Quit();
                                break;
                            case GameProcess.Active:
                                ClickPauseGame();
                                break;
                            case GameProcess.FinishLevel:
                                ClickToMap();
                                break;
                            case GameProcess.Pause:
                                ClickMainMenu();
                                break;
                            case GameProcess.SelectLevel:
                                ClickMainMenu();
                                break;
                            case GameProcess.CardWord:
                                ClickToMap();
                                break;
                            case GameProcess.ShopMoney:
                                // The ShopMoney, EnergyPanel, ShopBoosters and social-panel cases
                                // all end in ChangePrevGameProcess through their close handlers.
                                // They return to whatever process was active before, rather than
                                // to a fixed screen.
                                ClickCloseMoneyShop();
                                break;
                            case GameProcess.EnergyPanel:
                                ClickCloseEnergyPanel();
                                break;
                            case GameProcess.Settings:
                                ClickMainMenu();
                                break;
                            case GameProcess.ShopBoosters:
                                ClickCloseSettingsPanel();
                                break;

                            // Social
                            case GameProcess.VkPanel:
                                ClickCloseMoneyShop();
                                break;
                            case GameProcess.VkFriends:
                                ClickCloseMoneyShop();
                                break;
                            case GameProcess.FbPanel:
                                ClickCloseMoneyShop();
                                break;
                            case GameProcess.SocialLogin:
                                ClickToMap();
                                break;
                            default:
                                ClickMainMenu();
                                break;
                        }
                    }
                }
            }
        }

        private void ResourceManager_OnChangeGameProcess(GameProcess process) {
            // Each branch hides only popups whose activeSelf is true, so no hide animation runs on
            // an inactive panel. Then it shows the ones the new process needs. Processes with no
            // case here, such as SelectLevel, leave the UI as it is.
            switch(process) {
                case GameProcess.MainMenu:
                    // The main menu is entered without the full-screen fade. Panels are switched
                    // directly, and only the popups slide out.
                    mainMenu.gameObject.SetActive(true);
                    activeGame.gameObject.SetActive(false);
                    if(gameOver.gameObject.activeSelf)              AnimHidePopupToLeft(gameOver);
                    if(pauseGame.gameObject.activeSelf)             AnimHidePopupToLeft(pauseGame);
                    if(settings.gameObject.activeSelf)              AnimHidePopupToLeft(settings);
                    if(finishGame.gameObject.activeSelf)            AnimHidePopupToLeft(finishGame);
                    if(socialLogin.gameObject.activeSelf)           AnimHidePopupToTop(socialLogin);
                    if(shopMoney.gameObject.activeSelf)             AnimHidePopupToTop(shopMoney);
                    if(langPopup.gameObject.activeSelf)             AnimHidePopupToTop(langPopup);
                    map.gameObject.SetActive(false);
                    uiMap.gameObject.SetActive(false);
                    vkPanel.gameObject.SetActive(false);
                    fbPanel.gameObject.SetActive(false);
                    loadingPanel.gameObject.SetActive(false);
                    break;
                case GameProcess.Active:
                    // The game HUD is enabled first. Every popup that could cover play is then
                    // slid away, and the map is switched off without a fade.
                    activeGame.gameObject.SetActive(true);
                    if(finishGame.gameObject.activeSelf)            AnimHidePopupToLeft(finishGame);
                    if(gameOver.gameObject.activeSelf)              AnimHidePopupToLeft(gameOver);
                    if(pauseGame.gameObject.activeSelf)             AnimHidePopupToLeft(pauseGame);
                    if(energyPanel.gameObject.activeSelf)           AnimHidePopupToTop(energyPanel);
                    if(cardWord.gameObject.activeSelf)              AnimHidePopupToLeft(cardWord);
                    if(shopMoney.gameObject.activeSelf)             AnimHidePopupToTop(shopMoney);
                    if(shopBoosters.gameObject.activeSelf)          AnimHidePopupToLeft(shopBoosters);
                    map.gameObject.SetActive(false);
                    uiMap.gameObject.SetActive(false);
                    gameField.gameObject.SetActive(true);
                    break;
                case GameProcess.FinishLevel:
                    // The finish popup appears 1.5 seconds after the level ends. The coroutine
                    // runs on this MonoBehaviour, and the popup is shown without checking whether
                    // it is already active.
                    StartCoroutine(
                        Helpers.ActionAfterDelay(1.5f, () => {
                            AnimShowPopupFromLeft(finishGame);
                        })
                    );
                    break;
                case GameProcess.GameOver:
                    // Any open shop, energy or finish popup is cleared first. Then the game-over
                    // popup slides in unless it is already up, and the game field is disabled.
                    if(finishGame.gameObject.activeSelf)            AnimHidePopupToLeft(finishGame);
                    if(shopMoney.gameObject.activeSelf)             AnimHidePopupToTop(shopMoney);
                    if(shopBoosters.gameObject.activeSelf)          AnimHidePopupToLeft(shopBoosters);
                    if(energyPanel.gameObject.activeSelf)           AnimHidePopupToTop(energyPanel);
                    if(!gameOver.gameObject.activeSelf)             AnimShowPopupFromLeft(gameOver);
                    gameField.gameObject.SetActive(false);
                    break;
                case GameProcess.Map:
                    loadingPanel.gameObject.SetActive(false);
                    // There are two paths. If the map is already active and a popup such as the
                    // energy panel, login or word card is open, the popups are only slid away and
                    // the map stays without a fade. Otherwise this is a real transition: leftover
                    // popups are hidden and AnimActivePanel fades to the map.
                    if(
                        (energyPanel.gameObject.activeSelf || 
                        socialLogin.gameObject.activeSelf ||
                        cardWord.gameObject.activeSelf ||
                        shopMoney) &&
                        map.gameObject.activeSelf
                    ) {
                        if(energyPanel.gameObject.activeSelf) AnimHidePopupToTop(energyPanel);
                        if(cardWord.gameObject.activeSelf) AnimHidePopupToLeft(cardWord);
                        if(shopMoney.gameObject.activeSelf) AnimHidePopupToTop(shopMoney);
                        if(socialLogin.gameObject.activeSelf) AnimHidePopupToTop(socialLogin);
                        if(langPopup.gameObject.activeSelf) AnimHidePopupToTop(langPopup);
                        if(settings.gameObject.activeSelf) AnimHidePopupToLeft(settings);
                    } else {
                        if(pauseGame.gameObject.activeSelf) AnimHidePopupToLeft(pauseGame);
                        if(gameOver.gameObject.activeSelf) AnimHidePopupToLeft(gameOver);
                        if(finishGame.gameObject.activeSelf) AnimHidePopupToLeft(finishGame);
                        if(energyPanel.gameObject.activeSelf) AnimHidePopupToTop(energyPanel);
                        if(shopMoney.gameObject.activeSelf) AnimHidePopupToTop(shopMoney);
                        if(settings.gameObject.activeSelf) AnimHidePopupToLeft(settings);
                        if(langPopup.gameObject.activeSelf) AnimHidePopupToTop(langPopup);
                        // Map and uiMap are activated, and the gameplay, menu and social panels
                        // are deactivated, only while fadeArea is fully opaque, so the swap itself
                        // is not seen.
                        AnimActivePanel(
                            new[] { map.gameObject, uiMap.gameObject },
                            new[] { gameField.gameObject, activeGame.gameObject, mainMenu.gameObject, fbPanel.gameObject, vkPanel.gameObject }
                        );
                    }
                    break;
                case GameProcess.CardWord:
                    // The booster shop and energy panel are cleared, then the word card slides in
                    // from the left if it isn't showing.
                    if(shopBoosters.gameObject.activeSelf)          AnimHidePopupToLeft(shopBoosters);
                    if(energyPanel.gameObject.activeSelf)           AnimHidePopupToTop(energyPanel);
                    if(!cardWord.gameObject.activeSelf)             AnimShowPopupFromLeft(cardWord);
                    break;
                case GameProcess.ShopMoney:
                    // There is no activeSelf check here, so a shop that is already visible is put
                    // back at its top offset and slides in again.
                    AnimShowPopupFromTop(shopMoney);
                    break;
                case GameProcess.EnergyPanel:
                    // The finish and money-shop popups are cleared before the energy panel drops
                    // in from the top.
                    if(finishGame.gameObject.activeSelf)            AnimHidePopupToLeft(finishGame);
                    if(shopMoney.gameObject.activeSelf)             AnimHidePopupToTop(shopMoney);
                    if(!energyPanel.gameObject.activeSelf)          AnimShowPopupFromTop(energyPanel);
                    break;
                case GameProcess.Pause:
                    // Settings and the energy panel are cleared so that only the pause popup
                    // remains.
                    if(settings.gameObject.activeSelf)              AnimHidePopupToLeft(settings);
                    if(energyPanel.gameObject.activeSelf)           AnimHidePopupToTop(energyPanel);
                    if(!pauseGame.gameObject.activeSelf)            AnimShowPopupFromLeft(pauseGame);
                    break;
                case GameProcess.Settings:
                    AnimShowPopupFromLeft(settings);
                    break;
                case GameProcess.ShopBoosters:
                    if(shopMoney.gameObject.activeSelf)             AnimHidePopupToTop(shopMoney);
                    if(!shopBoosters.gameObject.activeSelf)         AnimShowPopupFromLeft(shopBoosters);
                    break;

                // Social
                case GameProcess.VkPanel:
                    // Settings is slid away, and the social panel replaces the menu, the friends
                    // list, the loading panel and the map under the full-screen fade.
                    if(settings.gameObject.activeSelf)              AnimHidePopupToLeft(settings);
                    AnimActivePanel(
                        new[] { vkPanel.gameObject },
                        new[] { mainMenu.gameObject, vkFriends.gameObject, loadingPanel.gameObject, map.gameObject, uiMap.gameObject }
                    );
                    break;
                case GameProcess.FbPanel:
                    if(settings.gameObject.activeSelf)              AnimHidePopupToLeft(settings);
                    AnimActivePanel(
                        new[] { fbPanel.gameObject },
                        new[] { mainMenu.gameObject, loadingPanel.gameObject, map.gameObject, uiMap.gameObject }
                    );
                    break;
                case GameProcess.VkFriends:
                    // This swaps only between the two social panels and touches nothing else.
                    AnimActivePanel(
                        new[] { vkFriends.gameObject },
                        new[] { vkPanel.gameObject }
                    );
                    break;
                case GameProcess.SocialLogin:
                    AnimShowPopupFromTop(socialLogin);
                    break;
                case GameProcess.Loading:
                    // The loading panel is switched on instantly. The MainMenu, Map, VkPanel and
                    // FbPanel branches switch it off again.
                    loadingPanel.gameObject.SetActive(true);
                    break;
                case GameProcess.LangPopup:
                    AnimShowPopupFromTop(langPopup);
                    break;
            }
        }

        /// <summary>
        /// The swap takes 0.8 s in total: fadeArea goes to alpha 1 over 0.4 s, the panels are
        /// switched when that step completes, and then it fades back to 0 over 0.4 s. The activate
        /// entries are switched on before the deactivate ones are switched off. The activate array
        /// must not be null, while deactiveAfterFade may be null.
        /// </summary>
        private void AnimActivePanel(GameObject[] activate, GameObject[] deactiveAfterFade = null) {
            Sequence seq = DOTween.Sequence();
            seq.Append(
                fadeArea.DOFade(1f, 0.4f).OnComplete(
                    delegate {
                        for(int i = 0; i < activate.Length; i++) {
                            activate[i].SetActive(true);
                        }
                        if(deactiveAfterFade != null) {
                            for(int i = 0; i < deactiveAfterFade.Length; i++) {
                                deactiveAfterFade[i].SetActive(false);
                            }
                        }
                    }
                )
            ).Append(
                fadeArea.DOFade(0f, 0.4f)
            ).SetEase(Ease.OutQuad);
            // ResetFade then forces the alpha to exactly 0 once the sequence finishes.
            seq.OnComplete(ResetFade);
        }

        /// <summary>
        /// A single 0.5 s fade with no ResetFade, so fadeArea keeps the target alpha, for example 1
        /// stays opaque until another fade. It is separate from activePopupSeq and is not cancelled
        /// by popup animations.
        /// </summary>
        public void AnimFade(bool isFade, System.Action actionAfterFade = null) {
            float fadeValue = isFade ? 1f : 0f;
            Tweener tr = fadeArea.DOFade(fadeValue, 0.5f);
            if(actionAfterFade != null) {
                tr.OnComplete(
                    delegate {
                        actionAfterFade();
                    }
                );
            }
        }

        public void AnimShowPopupFromTop(UIPopup panel) {
            // Offsets are anchored positions relative to the popup's resting position at zero:
            // 1100 units up for top popups and 700 units left for side popups. Show and hide use
            // the same offset, so a popup leaves the way it came.
            AnimShowPopup(panel, new Vector2(0f, 1100f));
        }

        public void AnimHidePopupToTop(UIPopup panel) {
            AnimHidePopup(panel, new Vector2(0f, 1100f));
        }

        public void AnimShowPopupFromLeft(UIPopup panel) {
            AnimShowPopup(panel, new Vector2(-700f, 0f));
        }

        public void AnimHidePopupToLeft(UIPopup panel) {
            AnimHidePopup(panel, new Vector2(-700f, 0f));
        }

        private void AnimShowPopup(UIPopup panel, Vector2 anchorPosFrom) {        
            // Only a sequence that is still playing is completed. One that has finished is simply
            // replaced below.
            if(activePopupSeq != null) {
                if(activePopupSeq.IsPlaying()) {
                    activePopupSeq.Kill(true);
                }
            }

            // The panel is moved to its start offset before it is activated, so it never appears
            // for a frame at its resting position.
            panel.InnerRectTr.anchoredPosition = anchorPosFrom;
            panel.GO.SetActive(true);
            panel.OnStartShowPopup();

            activePopupSeq = DOTween.Sequence();
            // The slide to zero and the dimming to 0.47 both last 0.5 s. Because the dim is
            // inserted at time 0, they run in parallel, and the OutQuad ease is applied to the
            // whole sequence.
            activePopupSeq.Append(
                panel.InnerRectTr.DOAnchorPos(Vector2.zero, 0.5f)
            ).Insert(0, 
                fadeAreaPopup.DOFade(0.47f, 0.5f)
            ).SetEase(Ease.OutQuad);
                
            activePopupSeq.OnComplete(
                delegate {
                    panel.OnEndShowPopup();
                }
            );
        }

        /// <summary>
        /// The panel stays active while it slides to the offset over 0.5 s. OnEndHidePopup runs and
        /// the panel is deactivated only when the sequence completes, or when the next popup
        /// animation forces it to complete.
        /// </summary>
        private void AnimHidePopup(UIPopup panel, Vector2 anchorPosTo) {
            if(activePopupSeq != null) {
                if(activePopupSeq.IsPlaying()) {
                    activePopupSeq.Kill(true);
                }
            }
            panel.OnStartHidePopup();

            activePopupSeq = DOTween.Sequence();
            activePopupSeq.Append(
                panel.InnerRectTr.DOAnchorPos(anchorPosTo, 0.5f)
            ).SetEase(Ease.OutQuad);

            // The process is read when this call is made. In menu, map, None and VkPanel the
            // background dimmer is faded to 0. In other processes, such as Active or Pause, the
            // dim stays, so hiding one popup while another is about to be shown does not flicker.
            if(
                ResourceManager.Instance.Process == GameProcess.MainMenu ||
                ResourceManager.Instance.Process == GameProcess.SelectLevel ||
                ResourceManager.Instance.Process == GameProcess.Map ||
                ResourceManager.Instance.Process == GameProcess.None ||
                ResourceManager.Instance.Process == GameProcess.VkPanel
            ) {
                activePopupSeq.Insert(0,
                    fadeAreaPopup.DOFade(0f, 0.5f)
                );
            }

            activePopupSeq.OnComplete(
                delegate {
                    panel.OnEndHidePopup();
                    panel.GO.SetActive(false);
                }
            );
        }

        private void ResetFade() {
            // Color32 holds alpha as a byte, so 0 is fully transparent, as 0f would be for Color.
            Color32 fadeAreaColor = fadeArea.color;
            fadeAreaColor.a = 0;
            fadeArea.color = fadeAreaColor;
        }

        // Public UI events
        public void ClickMainMenu() {
            // The selected word is cleared before the switch to the main menu, so no word stays
            // selected from the last session.
            ResourceManager.Instance.LevelManager.CurrentWordId = 0;
            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.UIButtonClick);
            ResourceManager.Instance.ChangeGameProcess(GameProcess.MainMenu);
        }

        public void ClickSelectLevel() {
            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.UIButtonClick);
            ResourceManager.Instance.ChangeGameProcess(GameProcess.SelectLevel);
        }

        public void ClickToMap() {
            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.UIButtonClick);
            ResourceManager.Instance.ChangeGameProcess(GameProcess.Map);
        }

        public void ClickPlayGame(int type) {
            // At most one tutorial step is advanced per click, and only while the tutorial is
            // needed. For example, with PrepareFreezeTimeBooster and the freeze booster open, the
            // step becomes FreezeTimeBooster_1. With NoTutorialInGame, it returns to ActiveGame
            // only when no words are open yet.
            if(ResourceManager.Instance.IsNeedShowTutorial) {
                if(ResourceManager.Instance.StepTutorial == TutorialStep.CardLevel) {
                    ResourceManager.Instance.StepTutorial = TutorialStep.ActiveGame;
                } else if(ResourceManager.Instance.StepTutorial == TutorialStep.PrepareFreezeTimeBooster && ResourceManager.Instance.BFreezeTime.IsOpen()) {
                    ResourceManager.Instance.StepTutorial = TutorialStep.FreezeTimeBooster_1;
                } else if(ResourceManager.Instance.StepTutorial == TutorialStep.PrepareCastTopLetterBooster && ResourceManager.Instance.BCastTopLetter.IsOpen()) {
                    ResourceManager.Instance.StepTutorial = TutorialStep.CastTopLetterBooster_1;
                } else if(ResourceManager.Instance.StepTutorial == TutorialStep.NoTutorialInGame && ResourceManager.Instance.LevelManager.GetCountAllOpenWords() == 0) {
                    ResourceManager.Instance.StepTutorial = TutorialStep.ActiveGame;
                }
            }
            
            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.UIButtonClick);
            if(ResourceManager.Instance.Energy.IsEnoughEnergyForNewGame) {
                // Only the first open popup in this order is told about the play click: word card,
                // then pause, then game over.
                if(cardWord.gameObject.activeSelf) {
                    cardWord.OnClickPlayGame();
                } else if(pauseGame.gameObject.activeSelf) {
                    pauseGame.OnClickPlayGame();
                } else if(gameOver.gameObject.activeSelf) {
                    gameOver.OnClickPlayGame();
                }

                // When the game costs energy, the energy is spent at once and the start is delayed
                // 0.8 s. The true argument makes that delay ignore the time scale. A free game
                // starts immediately.
                if(ResourceManager.Instance.Energy.CostNewGame > 0f) {
                    ResourceManager.Instance.Energy.UseEnergyForNewGame();
                    DOVirtual.DelayedCall(0.8f, () => {
                        ResourceManager.Instance.ChangeGameProcess(GameProcess.Active);
                        gameField.ResetGame();
                    }, true);

                } else {
                    ResourceManager.Instance.Energy.UseEnergyForNewGame();
                    ResourceManager.Instance.ChangeGameProcess(GameProcess.Active);
                    gameField.ResetGame();
                }
            } else {
                // Without enough energy, no energy is spent and the energy panel opens instead.
                ResourceManager.Instance.ChangeGameProcess(GameProcess.EnergyPanel);
            }
        }

        public void ClickContinueGame() {
            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.UIButtonClick);
            ResourceManager.Instance.ChangeGameProcess(GameProcess.Map);
        }

        public void ClickContinueAfterGameOver() {
            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.UIButtonClick);
            // Continuing costs 50 money. The check equals TotalMoney >= 50, so 50 leaves 0 and is
            // allowed, while 49 sends the player to the money shop unchanged.
            if(ResourceManager.Instance.TotalMoney - 50 >= 0) {
                ResourceManager.Instance.TotalMoney -= 50;
                // The process is switched to Active before ContinueGame, so the game-over popup is
                // already sliding away when play resumes. Analytics is told about the spend
                // afterwards.
                ResourceManager.Instance.ChangeGameProcess(GameProcess.Active);
                gameField.ContinueGame();

                Analytics.RemoveTotalMoney(50, "game", "money");
            } else {
                ResourceManager.Instance.ChangeGameProcess(GameProcess.ShopMoney);
            }
        }

        public void ClickContinueGameRewarded() {
            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.UIButtonClick);
            // The game continues only when the ad callback reports true. On false nothing changes,
            // and the game-over popup stays.
            AdsManager.Instance.ShowRewardedVideoAd(delegate(bool result) {
                if(result) {
                    ResourceManager.Instance.ChangeGameProcess(GameProcess.Active);
                    gameField.ContinueGame();
                }
            });
        }

        /// <summary>
        /// Restarts the level directly, without the energy check and spending that ClickPlayGame
        /// performs.
        /// </summary>
        public void ClickRepeatGame() {
            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.UIButtonClick);
            ResourceManager.Instance.ChangeGameProcess(GameProcess.Active);
            gameField.ResetGame();
        }

        public void ClickPauseGame() {
            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.UIButtonClick);
            ResourceManager.Instance.ChangeGameProcess(GameProcess.Pause);
        }

        public void ClickClosePauseGame() {
            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.UIButtonClick);
            ResourceManager.Instance.ChangeGameProcess(GameProcess.Active);
        }

        public void ClickMoneyShop() {
            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.UIButtonClick);
            ResourceManager.Instance.ChangeGameProcess(GameProcess.ShopMoney);
        }

        public void ShowBonusMoneyOffer() {
            // Killing a pending call makes repeated calls restart the 0.9 s wait instead of
            // stacking several popups.
            if(buyBonusMoneyOfferTween != null) {
                if(buyBonusMoneyOfferTween.IsPlaying()) {
                    buyBonusMoneyOfferTween.Kill();
                }
            }
            
            // The conditions are checked when the delay ends, not when it starts. If the player
            // has left the map, bought the offer or has no-ads by then, nothing is shown. The true
            // argument makes the delay ignore the time scale.
            buyBonusMoneyOfferTween = DOVirtual.DelayedCall(0.9f, () => {
                if(
                    !ResourceManager.Instance.BonusMoneyOffer.IsAlreadyBuyBonusMoneyOffer
                    && !ResourceManager.Instance.IsNoAds
                    && ResourceManager.Instance.Process == GameProcess.Map
                ) {
                    AnimShowPopupFromTop(bonusMoneyOfferPopup);
                }
            }, true);
        }

        public void StopTweenBonusMoneyOffer() {
            if(buyBonusMoneyOfferTween != null) {
                if(buyBonusMoneyOfferTween.IsPlaying()) {
                    buyBonusMoneyOfferTween.Kill();
                }
            }
        }

        public void ClickCloseMoneyShop() {
            // Like the other close handlers, this returns to the previous process instead of a
            // fixed one. The Escape handler reuses it for the social panels.
            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.UIButtonClick);
            ResourceManager.Instance.ChangePrevGameProcess();
        }

        public void ClickEnergyPanel() {
            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.UIButtonClick);
            ResourceManager.Instance.ChangeGameProcess(GameProcess.EnergyPanel);
        }

        public void ClickCloseEnergyPanel() {
            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.UIButtonClick);
            ResourceManager.Instance.ChangePrevGameProcess();
        }

        public void ClickSettingsPanel() {
            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.UIButtonClick);
            ResourceManager.Instance.ChangeGameProcess(GameProcess.Settings);
        }

        public void ClickCloseSettingsPanel() {
            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.UIButtonClick);
            ResourceManager.Instance.ChangePrevGameProcess();
        }

        public void ClickCloseGameOverPanel() {
            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.UIButtonClick);
            ResourceManager.Instance.ChangeGameProcess(GameProcess.Map);
        }

        public void ClickCloseFinishGamePanel() {
            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.UIButtonClick);
            ResourceManager.Instance.ChangeGameProcess(GameProcess.Map);
        }

        public void ClickOpenCardWord(Word rWord) {
            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.UIButtonClick);
            // The word id is set before the process change is requested, so it is already in place
            // when the CardWord branch shows the card.
            ResourceManager.Instance.LevelManager.CurrentWordId = rWord.WordId;
            ResourceManager.Instance.ChangeGameProcess(GameProcess.CardWord);
        }

        public void ClickToRateTable() {
            GameServicesIntegration.Instance.ShowRating();
        }

        public void ClickToAchievements() {
            GameServicesIntegration.Instance.ShowAchievements();
        }

        /// <summary>
        /// This must be run with StartCoroutine. Waiting for the end of the frame lets ReadPixels
        /// copy the fully rendered screen instead of a partly drawn one.
        /// </summary>
        public System.Collections.IEnumerator ClickShareButton(RectTransform screenshotBottomLeft, RectTransform screenshotTopRight) {
            yield return new WaitForEndOfFrame();

            Rect screenRect = Helpers.RectTransformToScreenSpace(screenshotBottomLeft, screenshotTopRight);
            // Convert.ToInt32 rounds halves to even, so a width of 719.5 becomes 720 and 720.5
            // also becomes 720. The texture uses RGB24, so it has no alpha, and mipmaps are
            // enabled.
            Texture2D screenTexture = new Texture2D(System.Convert.ToInt32(screenRect.width), System.Convert.ToInt32(screenRect.height), TextureFormat.RGB24, true);
            screenTexture.ReadPixels(screenRect, 0, 0);
            // Apply uploads the pixels that were read into the texture before it is handed to the
            // share dialog.
            screenTexture.Apply();

            // The localized message has a fixed store link appended, and the dialog receives an
            // empty second string together with the screenshot.
            string shareText = LanguageManager.Instance.GetText("Share", "ShareMessage");
            shareText += " https://play.google.com/store/apps/details?id=net.priririx.abcat";
            FMNativeUtils.Instance.OpenShareDialog(shareText, string.Empty, screenTexture);
        }

        public void ClickRestorePurchases() {
            
        }

        #region Social
        public void ClickFbLogin() {
            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.UIButtonClick);
            // Login and logout go straight to the social controllers and don't change the game
            // process here.
            SocialNetworkManager.Instance.FbController.Login();
        }

        public void ClickToFbPanel() {
            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.UIButtonClick);
            ResourceManager.Instance.ChangeGameProcess(GameProcess.FbPanel);
        }

        public void ClickFbLogout() {
            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.UIButtonClick);
            SocialNetworkManager.Instance.FbController.Logout();
        }

        public void ClickToVkPanel() {
            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.UIButtonClick);
            ResourceManager.Instance.ChangeGameProcess(GameProcess.VkPanel);
        }

        public void ClickToVkFriendsButton() {
            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.UIButtonClick);
            ResourceManager.Instance.ChangeGameProcess(GameProcess.VkFriends);
        }

        public void ClickVkLogin() {
            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.UIButtonClick);
            SocialNetworkManager.Instance.VkController.Login();
        }

        public void ClickVkLogout() {
            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.UIButtonClick);
            SocialNetworkManager.Instance.VkController.Logout();
        }
        #endregion
    }
}
