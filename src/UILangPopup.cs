/*
 * Switches the game language from a popup while a screen fade hides the change, and blocks
 * repeated clicks until the switch is reported back. A click clears the availability flag and
 * starts a fade-in. When the fade-in finishes, the user's level is saved and the language manager
 * is asked to switch, while the controller moves to the map. When the manager raises OnChangeLang,
 * the popup fades back out and sets the flag again.
 */
using UnityEngine.UI;
using net.priririx.Lang;
using UnityEngine;

namespace net.priririx.words
{
    public class UILangPopup : UIPopup
    {
        [SerializeField]
        private UIController uiController;
        [SerializeField]
        private Text enProgressText;
        [SerializeField]
        private Text ruProgressText;
        [SerializeField]
        private Text geProgressText;
        [SerializeField]
        private Text frProgressText;
        [SerializeField]
        private Text esProgressText;
        [SerializeField]
        private Text itProgressText;
        [SerializeField]
        private Text trProgressText;
        [SerializeField]
        private Text ptrbProgressText;

        /// <summary>
        /// Set to false by a click and back to true only when the fade-out that follows a language
        /// change event completes.
        /// </summary>
        private bool isAvailableChangeLang = true;

        private void OnEnable()
        {
            // Paired with the unsubscribe in OnDisable, so each enable adds exactly one handler.
            LanguageManager.Instance.OnChangeLang += Instance_OnChangeLang;
        }

        private void OnDisable()
        {
            // Skipped when the manager singleton is already gone, so Instance is not touched then.
            if (!LanguageManager.IsNull)
                LanguageManager.Instance.OnChangeLang -= Instance_OnChangeLang;
        }

        public void ClickChangeLang(string langCode)
        {
            if (isAvailableChangeLang)
            {
                isAvailableChangeLang = false;
                // The save and the switch run in the fade-in callback, so they happen only after
                // the screen is covered.
                uiController.AnimFade(true, () =>
                {
                    ResourceManager.Instance.LevelManager.SaveUserLevelToPlayerPrefs();
                    // Any code not listed here leaves the language unchanged.
                    switch (langCode)
                    {
                        case "EN":
                            LanguageManager.Instance.ChangeLanguage(LanguageManager.LanguageList.English);
                            break;
                        case "RU":
                            LanguageManager.Instance.ChangeLanguage(LanguageManager.LanguageList.Russian);
                            break;
                        case "ES":
                            LanguageManager.Instance.ChangeLanguage(LanguageManager.LanguageList.Spanish);
                            break;
                        case "FR":
                            LanguageManager.Instance.ChangeLanguage(LanguageManager.LanguageList.French);
                            break;
                        case "TR":
                            LanguageManager.Instance.ChangeLanguage(LanguageManager.LanguageList.Turkish);
                            break;
                        case "IT":
                            LanguageManager.Instance.ChangeLanguage(LanguageManager.LanguageList.Italian);
                            break;
                        case "PTRB":
                            LanguageManager.Instance.ChangeLanguage(LanguageManager.LanguageList.Portuguese);
                            break;
                        case "GE":
                            LanguageManager.Instance.ChangeLanguage(LanguageManager.LanguageList.German);
                            break;
                    }
                });
                // Called right after the fade starts, not inside its callback, so moving to the
                // map does not wait for the fade to finish.
                uiController.ClickToMap();
            }
        }
        
        private void Instance_OnChangeLang(LanguageManager.LanguageList lang)
        {
            // Only a change started by this popup's click, which cleared the flag, leads to a
            // fade-out. Changes raised while the flag is true are ignored here.
            if (!isAvailableChangeLang)
            {
                uiController.AnimFade(false, () => isAvailableChangeLang = true);
            }
        }
    }
}
