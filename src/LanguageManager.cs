/*
 * Chooses the game language and serves its texts. Awake reads the saved choice, or maps the device
 * language on a first run, then loads the JSON file for that language code. ChangeLanguage saves
 * the new choice, reloads the texts, and then raises OnChangeLang, so listeners read the new
 * texts. GetText looks texts up by section and key.
 */
using System;
using LitJson;
using net.priririx.words;
using UnityEngine;

namespace net.priririx.Lang
{
    /// <summary>
    /// The chosen language, saved in PlayerPrefs, and its texts from Resources/Lang/&lt;code&gt;.
    /// </summary>
    public class LanguageManager : SceneSingleton<LanguageManager>
    {
        /// <summary>
        /// The order of these values must match codeIds, and it is saved as an int. Reordering them
        /// would change both the file each language loads and the meaning of stored choices.
        /// </summary>
        public enum LanguageList
        {
            English,
            Russian,
            Spanish,
            French,
            Turkish,
            Italian,
            Portuguese,
            German
        }

        private const string CURRENT_LANG = "CURRENT_LANG";

        /// <summary>
        /// Codes in the order of LanguageList.
        /// </summary>
        private static readonly string[] codeIds = { "EN", "RU", "ES", "FR", "TR", "IT", "PTRB", "GE" };

        public event Action<LanguageList> OnChangeLang;

        public LanguageList currentLang;

        private JsonData texts;

        public string CurrentCodeId
        {
            get { return codeIds[(int)currentLang]; }
        }

        private void Awake()
        {
            // A saved choice wins. The device language is used only while nothing has been stored.
            currentLang = (LanguageList)PlayerPrefs.GetInt(CURRENT_LANG, (int)GetSystemLanguage());
            LoadTexts();
        }

        private static LanguageList GetSystemLanguage()
        {
            switch (Application.systemLanguage)
            {
                case SystemLanguage.Russian: return LanguageList.Russian;
                case SystemLanguage.Spanish: return LanguageList.Spanish;
                case SystemLanguage.French: return LanguageList.French;
                case SystemLanguage.Turkish: return LanguageList.Turkish;
                case SystemLanguage.Italian: return LanguageList.Italian;
                case SystemLanguage.Portuguese: return LanguageList.Portuguese;
                case SystemLanguage.German: return LanguageList.German;
                default: return LanguageList.English;
            }
        }

        private void LoadTexts()
        {
            // Resources.Load returns null for a missing file, and then reading asset.text throws.
            TextAsset asset = Resources.Load<TextAsset>("Lang/" + CurrentCodeId);
            texts = JsonMapper.ToObject(asset.text);
        }

        public void ChangeLanguage(LanguageList lang)
        {
            currentLang = lang;
            PlayerPrefs.SetInt(CURRENT_LANG, (int)lang);
            // The texts are reloaded before the event is raised, so handlers that call GetText
            // already get the new language.
            LoadTexts();
            OnChangeLang?.Invoke(lang);
        }

        /// <summary>
        /// An unknown section or key answers the key itself.
        /// </summary>
        public string GetText(string section, string key)
        {
            // Both levels of the lookup are checked, so a missing key falls back to the key
            // itself. For example, GetText("menu", "play") returns "play" if the file has no
            // menu.play entry.
            if (texts.Keys.Contains(section) && texts[section].Keys.Contains(key))
            {
                return texts[section][key].ToString();
            }
            return key;
        }
    }
}
