/*
 * Shows the current language as a flag sprite plus a localized label, and slides the widget into
 * view when it is enabled. OnEnable subscribes to the LanguageManager change event and then calls
 * the same handler once with the current language. After that, later language switches repaint the
 * widget through the event until OnDisable unsubscribes. Clicking only moves ResourceManager into
 * the language popup process.
 */
using DG.Tweening;
using net.priririx;
using net.priririx.Lang;
using UnityEngine;
using UnityEngine.UI;

namespace net.priririx.words
{
    public class UISmallLangChange : MonoBehaviour
    {
        [SerializeField] UIController uiController = default;
        [SerializeField] Image flagImage = default;
        [SerializeField] Text langText = default;
        [SerializeField] Sprite ruFlag = default;
        [SerializeField] Sprite enFlag = default;
        [SerializeField] Sprite geFlag = default;
        [SerializeField] Sprite frFlag = default;
        [SerializeField] Sprite esFlag = default;
        [SerializeField] Sprite itFlag = default;
        [SerializeField] Sprite ptrbFlag = default;
        [SerializeField] Sprite trFlag = default;
        [SerializeField] RectTransform rect = default;

        void OnEnable()
        {
            LanguageManager.Instance.OnChangeLang += Instance_OnChangeLang;
            // Called directly because the event fires only on later changes, so without this the
            // widget would show its serialized defaults until the first switch.
            Instance_OnChangeLang(LanguageManager.Instance.currentLang);
            // Slides in only while the tutorial step is neither FinishTutorial nor Gift.
            if (ResourceManager.Instance.StepTutorial != TutorialStep.FinishTutorial && ResourceManager.Instance.StepTutorial != TutorialStep.Gift)
            {
                AnimShow();
            }
        }

        void OnDisable()
        {
            // Skips unsubscribing when the manager no longer exists, so teardown order between
            // this widget and the manager does not matter.
            if (!LanguageManager.IsNull) LanguageManager.Instance.OnChangeLang -= Instance_OnChangeLang;
        }

        void AnimShow()
        {
            // The tween runs from the rect's current X to -58 over 1.4 s; the elastic ease
            // overshoots past -58 before settling.
            rect.DOAnchorPosX(-58, 1.4f).SetEase(Ease.InOutElastic);
        }

        void AnimHide()
        {
            rect.DOAnchorPosX(84, 0.4f);
        }

        public void ClickChangeLang()
        {
            // This method does not change the language itself; it only switches the game process.
            ResourceManager.Instance.ChangeGameProcess(GameProcess.LangPopup);
        }

        void Instance_OnChangeLang(LanguageManager.LanguageList lang)
        {
            // Each case pairs a sprite with a key in the "Global" text table. Some keys differ
            // from the field names, for example German uses "De" with geFlag and Portuguese uses
            // "Ptbr" with ptrbFlag. A language with no case leaves the previous flag and text in
            // place.
            switch (lang)
            {
                case LanguageManager.LanguageList.Russian:
                    flagImage.sprite = ruFlag;
                    langText.text = LanguageManager.Instance.GetText("Global", "Ru");
                    break;
                case LanguageManager.LanguageList.English:
                    flagImage.sprite = enFlag;
                    langText.text = LanguageManager.Instance.GetText("Global", "En");
                    break;
                case LanguageManager.LanguageList.French:
                    flagImage.sprite = frFlag;
                    langText.text = LanguageManager.Instance.GetText("Global", "Fr");
                    break;
                case LanguageManager.LanguageList.German:
                    flagImage.sprite = geFlag;
                    langText.text = LanguageManager.Instance.GetText("Global", "De");
                    break;
                case LanguageManager.LanguageList.Italian:
                    flagImage.sprite = itFlag;
                    langText.text = LanguageManager.Instance.GetText("Global", "It");
                    break;
                case LanguageManager.LanguageList.Portuguese:
                    flagImage.sprite = ptrbFlag;
                    langText.text = LanguageManager.Instance.GetText("Global", "Ptbr");
                    break;
                case LanguageManager.LanguageList.Spanish:
                    flagImage.sprite = esFlag;
                    langText.text = LanguageManager.Instance.GetText("Global", "Es");
                    break;
                case LanguageManager.LanguageList.Turkish:
                    flagImage.sprite = trFlag;
                    langText.text = LanguageManager.Instance.GetText("Global", "Tr");
                    break;
            }
        }
    }
}
