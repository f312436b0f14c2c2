/*
 * Holds the word list of the current language's level data and the player's progress on those
 * words. Init destroys any earlier level-data object and instantiates a prefab from Resources
 * named after the current language code. Every later lookup reads through Words, so Init must run
 * first. Progress is kept in PlayerPrefs under one key per language, chosen by a switch on the
 * current language, as a compact JSON array of availability, score and failed attempts per word.
 * Letter weights, counted cyclically from each word's StartGenNum, drive the random coin reward,
 * and a length-scaled threshold turns a score into 0 to 3 stars.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;
using LitJson;
using net.priririx.Lang;

namespace net.priririx.words
{
    public class LevelManager : MonoBehaviour 
    {
        /// <summary>
        /// PlayerPrefs keys for saved progress, one per language; LoadFromPlayerPrefs and
        /// SaveUserLevelToPlayerPrefs choose one from the current language, and any language not
        /// listed in their switches shares the English key.
        /// </summary>
        public const string RU_USER_LEVEL_INFO = "RU_USER_LEVEL_INFO";
        public const string EN_USER_LEVEL_INFO = "EN_USER_LEVEL_INFO";
        public const string ES_USER_LEVEL_INFO = "ES_USER_LEVEL_INFO";
        public const string FR_USER_LEVEL_INFO = "FR_USER_LEVEL_INFO";
        public const string GE_USER_LEVEL_INFO = "GE_USER_LEVEL_INFO";
        public const string IT_USER_LEVEL_INFO = "IT_USER_LEVEL_INFO";
        public const string PTRB_USER_LEVEL_INFO = "PTRB_USER_LEVEL_INFO";
        public const string TR_USER_LEVEL_INFO = "TR_USER_LEVEL_INFO";
        
        private int currentWordId;
        private Word currentWord;
        /// <summary>
        /// Component on the instantiated level-data clone; it is null until Init runs, and Words
        /// and every lookup read through it.
        /// </summary>
        private LevelData currLevelData;
        
        /// <summary>
        /// Set to -1 by Init, by ResetForNewGame and by most game-process changes; this class
        /// writes no other value to it.
        /// </summary>
        [HideInInspector]
        public int NextWordId1 = -1;
        
        #region Properties
        /// <summary>
        /// Setting the id also looks the word up with a linear scan of Words, so CurrentWord
        /// becomes null when no word has that id.
        /// </summary>
        public int CurrentWordId
        {
            set
            {
                currentWordId = value;
                currentWord = GetWordById(currentWordId);
            }
            get
            {
                return currentWordId;
            }
        }

        public Word CurrentWord {  get { return currentWord; } }

        public LevelData CurrLevelData
        {
            get
            {
                return currLevelData;
            }
            set
            {
                currLevelData = value;
            }
        }

        /// <summary>
        /// Array order defines progression: GetNextWord and SetAvailableNextWord treat the
        /// following index as the next word.
        /// </summary>
        public Word[] Words { get { return currLevelData.Words; } }
        #endregion

        /// <summary>
        /// The subscription lets game-process changes reset NextWordId1 through
        /// ResourceManager_OnChangeGameProcess; OnDisable removes it again.
        /// </summary>
        private void OnEnable()
        {
            ResourceManager.Instance.OnChangeGameProcess += ResourceManager_OnChangeGameProcess;
        }

        private void OnDisable()
        {
            // When ResourceManager.IsNull is true, unsubscribing is skipped, so Instance is not
            // accessed at that point.
            if (!ResourceManager.IsNull)
            {
                ResourceManager.Instance.OnChangeGameProcess -= ResourceManager_OnChangeGameProcess;
            }
        }

        public void Init()
        {
            // Destroying the earlier clone first means that running Init again leaves only one
            // level-data object alive.
            if (currLevelData != null)
            {
                GameObject.Destroy(currLevelData.gameObject);
            }

            // The resource name is the language code id followed by LevelData, and the clone is
            // named with a leading underscore, so a code id X loads XLevelData and names the clone
            // _XLevelData.
            var res = LanguageManager.Instance.CurrentCodeId + "LevelData";
            GameObject resObj = Resources.Load(res) as GameObject;
            GameObject loadObj = Instantiate(resObj);
            loadObj.name = "_" + res;
            
            currLevelData = loadObj.GetComponent<LevelData>();
            
            // Saved progress is not applied here; LoadFromPlayerPrefs has to be called afterwards
            // to copy it onto the freshly instantiated words.
            ResetForNewGame();
        }

        public void ResetForNewGame()
        {
            NextWordId1 = -1;
        }

        /// <summary>
        /// Returns the first word whose WordId matches, or null when none does; the scan is linear
        /// in Words.Length.
        /// </summary>
        public Word GetWordById(int id)
        {
            Word word = null;
            for (int i = 0; i < Words.Length; i++)
            {
                if (Words[i].WordId == id)
                {
                    word = Words[i];
                    break;
                }
            }
            return word;
        }

        /// <summary>
        /// Returns the word at the index after the match; null both when wordId is not found and
        /// when it belongs to the last word.
        /// </summary>
        public Word GetNextWord(int wordId)
        {
            for (int i = 0; i < Words.Length; i++)
            {
                if (Words[i].WordId == wordId)
                {
                    int nextWordIndex = i + 1;
                    if (nextWordIndex >= Words.Length)
                    {
                        return null;
                    }
                    else
                    {
                        return Words[nextWordIndex];
                    }
                }
            }

            return null;
        }

        public void Reset()
        {
            currentWordId = 0;
        }

        /// <summary>
        /// Returns the array index of the first match, or -1, which a caller must check before
        /// indexing Words.
        /// </summary>
        public int GetIndexWordById(int id)
        {
            for (int i = 0; i < Words.Length; i++)
            {
                if (Words[i].WordId == id)
                {
                    return i;
                }
            }

            return -1;
        }

        #region GetWeight
        /// <summary>
        /// Lowest letter weight in the word, skipping letters without a weight and any letter
        /// listed in without. A weight below StartGenNum wraps by Alphabet.Length - 1: with an
        /// alphabet of 33 and StartGenNum 10, a weight of 3 counts as 35 and so ranks above a
        /// weight of 20. Returns int.MaxValue when no letter qualifies, including for an empty
        /// word.
        /// </summary>
        public int GetMinWeightLetter(Word word, char[] without = null)
        {
            int minW = int.MaxValue;
            for (int i = 0; i < word.Letters.Length; i++)
            {
                int w = currLevelData.GetWeightByLetterValue(word.Letters[i].letterValue);
                // A letter without a weight (-1) is not wrapped, so the check below skips it.
                if (w != -1 && w < word.StartGenNum)
                {
                    w += currLevelData.Alphabet.Length - 1;
                }
                if (w != -1)
                {
                    if (without == null || Array.IndexOf(without,word.Letters[i].letterValue) == -1)
                    {
                        if (minW > w)
                        {
                            minW = w;
                        }
                    }
                }
            }
            return minW;
        }

        /// <summary>
        /// Mirror of GetMinWeightLetter with the same wrapping and filters; it returns the highest
        /// weight, or int.MinValue when no letter qualifies.
        /// </summary>
        public int GetMaxWeightLetter(Word word, char[] without = null)
        {
            int maxW = int.MinValue;
            for (int i = 0; i < word.Letters.Length; i++)
            {
                int w = currLevelData.GetWeightByLetterValue(word.Letters[i].letterValue);
                if (w != -1 && w < word.StartGenNum)
                {
                    w += currLevelData.Alphabet.Length - 1;
                }
                if (w != -1)
                {
                    if (without == null || Array.IndexOf(without, word.Letters[i].letterValue) == -1)
                    {
                        if (maxW < w)
                        {
                            maxW = w;
                        }
                    }
                }
            }

            return maxW;
        }
        #endregion

        #region UserData
        /// <summary>
        /// Each getter returns the saved JSON for one language, or an empty string when that key
        /// was never written.
        /// </summary>
        public string GetJsonRuUserLevelInfoFromPlayerPrefs()
        {
            return PlayerPrefs.GetString(RU_USER_LEVEL_INFO, string.Empty);
        }
        public string GetJsonEnUserLevelInfoFromPlayerPrefs()
        {
            return PlayerPrefs.GetString(EN_USER_LEVEL_INFO, string.Empty);
        }
        public string GetJsonEsUserLevelInfoFromPlayerPrefs()
        {
            return PlayerPrefs.GetString(ES_USER_LEVEL_INFO, string.Empty);
        }
        public string GetJsonItUserLevelInfoFromPlayerPrefs()
        {
            return PlayerPrefs.GetString(IT_USER_LEVEL_INFO, string.Empty);
        }
        public string GetJsonFrUserLevelInfoFromPlayerPrefs()
        {
            return PlayerPrefs.GetString(FR_USER_LEVEL_INFO, string.Empty);
        }
        public string GetJsonPtrbUserLevelInfoFromPlayerPrefs()
        {
            return PlayerPrefs.GetString(PTRB_USER_LEVEL_INFO, string.Empty);
        }
        public string GetJsonTrUserLevelInfoFromPlayerPrefs()
        {
            return PlayerPrefs.GetString(TR_USER_LEVEL_INFO, string.Empty);
        }
        public string GetJsonGeUserLevelInfoFromPlayerPrefs()
        {
            return PlayerPrefs.GetString(GE_USER_LEVEL_INFO, string.Empty);
        }
        /// <summary>
        /// Each setter overwrites that language's key with the whole serialized word list.
        /// </summary>
        public void SetJsonRuUserLevelInfoToPlayerPrefs(string userLevelInfo)
        {
            PlayerPrefs.SetString(RU_USER_LEVEL_INFO, userLevelInfo);
        }
        public void SetJsonEnUserLevelInfoToPlayerPrefs(string userLevelInfo)
        {
            PlayerPrefs.SetString(EN_USER_LEVEL_INFO, userLevelInfo);
        }
        public void SetJsonFrUserLevelInfoToPlayerPrefs(string userLevelInfo)
        {
            PlayerPrefs.SetString(FR_USER_LEVEL_INFO, userLevelInfo);
        }
        public void SetJsonEsUserLevelInfoToPlayerPrefs(string userLevelInfo)
        {
            PlayerPrefs.SetString(ES_USER_LEVEL_INFO, userLevelInfo);
        }
        public void SetJsonGeUserLevelInfoToPlayerPrefs(string userLevelInfo)
        {
            PlayerPrefs.SetString(GE_USER_LEVEL_INFO, userLevelInfo);
        }
        public void SetJsonPtrbUserLevelInfoToPlayerPrefs(string userLevelInfo)
        {
            PlayerPrefs.SetString(PTRB_USER_LEVEL_INFO, userLevelInfo);
        }
        public void SetJsonTrUserLevelInfoToPlayerPrefs(string userLevelInfo)
        {
            PlayerPrefs.SetString(TR_USER_LEVEL_INFO, userLevelInfo);
        }
        public void SetJsonItUserLevelInfoToPlayerPrefs(string userLevelInfo)
        {
            PlayerPrefs.SetString(IT_USER_LEVEL_INFO, userLevelInfo);
        }



        /// <summary>
        /// Reads the key for the current language, falling back to English for unlisted languages.
        /// An empty string means no save, and the words keep the values they were instantiated
        /// with.
        /// </summary>
        public void LoadFromPlayerPrefs()
        {
            string json = string.Empty;
            switch (LanguageManager.Instance.currentLang)
            {
                case LanguageManager.LanguageList.Russian:
                    json = GetJsonRuUserLevelInfoFromPlayerPrefs();
                    break;
                case LanguageManager.LanguageList.English:
                    json = GetJsonEnUserLevelInfoFromPlayerPrefs();
                    break;
                case LanguageManager.LanguageList.French:
                    json = GetJsonFrUserLevelInfoFromPlayerPrefs();
                    break;
                case LanguageManager.LanguageList.Spanish:
                    json = GetJsonEsUserLevelInfoFromPlayerPrefs();
                    break;
                case LanguageManager.LanguageList.Portuguese:
                    json = GetJsonPtrbUserLevelInfoFromPlayerPrefs();
                    break;
                case LanguageManager.LanguageList.Italian:
                    json = GetJsonItUserLevelInfoFromPlayerPrefs();
                    break;
                case LanguageManager.LanguageList.Turkish:
                    json = GetJsonTrUserLevelInfoFromPlayerPrefs();
                    break;
                case LanguageManager.LanguageList.German:
                    json = GetJsonGeUserLevelInfoFromPlayerPrefs();
                    break;
                default:
                    json = GetJsonEnUserLevelInfoFromPlayerPrefs();
                    break;
            }

            if (!json.Equals(string.Empty))
            {
                LoadUserDataFromJson(json);
            }            
        }
        /// <summary>
        /// Serializes every word first, then stores the JSON under the current language's key, with
        /// English for unlisted languages.
        /// </summary>
        public void SaveUserLevelToPlayerPrefs()
        {
            string json = GetJsonUserLevelData();
            switch (LanguageManager.Instance.currentLang)
            {
                case LanguageManager.LanguageList.Russian:
                    SetJsonRuUserLevelInfoToPlayerPrefs(json);
                    break;
                case LanguageManager.LanguageList.English:
                    SetJsonEnUserLevelInfoToPlayerPrefs(json);
                    break;
                case LanguageManager.LanguageList.French:
                    SetJsonFrUserLevelInfoToPlayerPrefs(json);
                    break;
                case LanguageManager.LanguageList.Spanish:
                    SetJsonEsUserLevelInfoToPlayerPrefs(json);
                    break;
                case LanguageManager.LanguageList.Portuguese:
                    SetJsonPtrbUserLevelInfoToPlayerPrefs(json);
                    break;
                case LanguageManager.LanguageList.Italian:
                    SetJsonItUserLevelInfoToPlayerPrefs(json);
                    break;
                case LanguageManager.LanguageList.Turkish:
                    SetJsonTrUserLevelInfoToPlayerPrefs(json);
                    break;
                case LanguageManager.LanguageList.German:
                    SetJsonGeUserLevelInfoToPlayerPrefs(json);
                    break;
                default:                  
                    SetJsonEnUserLevelInfoToPlayerPrefs(json);
                    break;
            }

            // The null check keeps the call from running on an event that has no subscribers,
            // which would throw.
            if (OnSaveUserLevelData!=null)
            {
                OnSaveUserLevelData(true); 
            }
            
        }       
        
        /// <summary>
        /// установить открытость слова со словом wordId = paramter wordId
        /// </summary>
        /// <param name="wordId">word id</param>
        /// <param name="isOpen">is open</param>
        public void SetWordIsOpen(int wordId, bool isOpen)
        {
            for (int i = 0; i < Words.Length; i++)
            {
                if (Words[i].WordId == wordId)
                {
                    // Only ever opens a word: isOpen false, or a word that is already open, leaves
                    // it unchanged. The loop has no break, so every word with this id is affected.
                    if (!Words[i].IsAvailable && isOpen)
                    {
                        Words[i].IsAvailable = isOpen;
                    }
                }                
            }
        }

        /// <summary>
        /// установить количество очков набранных за слово
        /// </summary>
        /// <param name="wordId">wordId</param>
        /// <param name="score">score</param>
        public void SetWordScore(int wordId, int score)
        {
            for (int i = 0; i < Words.Length; i++)
            {
                if (Words[i].WordId == wordId)
                {
                    // Keeps the best result: a lower or equal score never replaces the stored one,
                    // and every word with the id is checked.
                    if (Words[i].Score < score)
                    {
                        Words[i].Score = score;
                    }                    
                }
            }
        }

        /// <summary>
        /// Устанавливает доступность следующего слова после слова currentWordId
        /// </summary>
        /// <param name="currentWordId">Открывает слово после текущего достижения за слово currentWordId</param>
        public void SetAvailableNextWord(int currentWordId)
        {
            Word nextWord = GetNextWord(currentWordId);
            if (nextWord != null)
            {
                // Only a closed word is opened and has its score cleared to 0; a word that is
                // already open keeps its score.
                if (!nextWord.IsAvailable)
                {
                    nextWord.IsAvailable = true;
                    nextWord.Score = 0;
                }
            }
        }

        /// <summary>
        /// Количество открытых на данный момент слов 
        /// </summary>
        /// <returns></returns>
        public int GetCountAllOpenWords()
        {
            int countOpen = 0;
            for (int i = 0; i < Words.Length; i++)
            {
                // Counts words with a positive score rather than IsAvailable, so a word opened by
                // SetAvailableNextWord still has score 0 and is not counted until it is scored.
                if (Words[i].Score > 0)
                {
                    countOpen++;
                }
            }

            return countOpen;
        }

        /// <summary>
        /// Получить текст с данными словаря
        /// </summary>
        /// <returns>Формат словаря</returns>
        public string GetJsonUserLevelData()
        {
            // Writes one object per word in array order, for example
            // [{"id":3,"av":"t","sc":40,"fl":1}], with availability as the string t or f;
            // LoadUserDataFromJson reads the same keys.
            StringBuilder stringBuilder = new StringBuilder();
            JsonWriter writer = new JsonWriter(stringBuilder);
            writer.WriteArrayStart();
            for (int i = 0; i < Words.Length; i++)
            {
                Word word = Words[i];

                writer.WriteObjectStart(); 

                writer.WritePropertyName("id");
                writer.Write(word.WordId);

                writer.WritePropertyName("av");
                writer.Write(word.IsAvailable ? "t" : "f");

                writer.WritePropertyName("sc");
                writer.Write(word.Score);

                writer.WritePropertyName("fl");
                writer.Write(word.FailedAttemptsCount);

                writer.WriteObjectEnd();
            }
            writer.WriteArrayEnd();

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Загрузить данние словаря с Json формата
        /// </summary>
        /// <param name="jsonUserLevelInfo">Json text</param>
        public void LoadUserDataFromJson(string jsonUserLevelInfo)
        {
            // Entries are matched to words by id, so their order in the JSON does not matter, and
            // an entry whose id has no word changes nothing.
            JsonReader reader = new JsonReader(jsonUserLevelInfo);
            try
            {
                JsonData jsonObject = JsonMapper.ToObject(reader);
                for (int i = 0; i < jsonObject.Count; i++)
                {
                    int id = Convert.ToInt32(jsonObject[i]["id"].ToString());

                    string av = jsonObject[i]["av"].ToString();
                    // Any value other than t reads as closed.
                    bool isOpen = av.Equals("t") ? true : false;

                    int score = Convert.ToInt32(jsonObject[i]["sc"].ToString());
                    Word w = GetWordById(id);

                    if (w != null)
                    {
                        w.IsAvailable = isOpen;
                        w.Score = score;
                    }

                    // fl is optional, so entries without it leave FailedAttemptsCount as it was,
                    // while id, av and sc are read unconditionally.
                    if (jsonObject[i].Keys.Contains("fl"))
                    {
                        int failCount = Convert.ToInt32(jsonObject[i]["fl"].ToString());
                        if (w != null)
                        {
                            w.FailedAttemptsCount = failCount;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A failure on any entry is logged and ends the loop; entries before it have
                // already been applied to their words.
                Debug.LogErrorFormat("Exception caught: {0}. Stack Trace: \n {1}", e.Message, e.StackTrace.ToString());
            }
        }
        #endregion

        /// <summary>
        /// Расчитать форммулу в звезды 
        /// </summary>
        /// <param name="w">слово</param>
        /// <param name="tScore">site of score</param>
        /// <returns>Значение в диапазоне 0-3</returns>
        public int CalculationStars(Word w, int tScore = -1)
        {
            // kMul scales the three-star threshold by word length; lengths outside 5 to 23 keep
            // the factor 1.
            float kMul = 1f;
            switch (w.Length)
            {
                case 5:
                    kMul = 0.6f;
                    break;
                case 6:
                    kMul = 0.8f;
                    break;
                case 7:
                    kMul = 0.9f;
                    break;
                case 8:
                    kMul = 1f;
                    break;
                case 9:
                    kMul = 1.4f;
                    break;
                case 10:
                    kMul = 2.4f;
                    break;
                case 11:
                    kMul = 2.8f;
                    break;
                case 12:
                    kMul = 2.9f;
                    break;
                case 13:
                    kMul = 3.5f;
                    break;
                case 14:
                    kMul = 3.9f;
                    break;
                case 15:
                    kMul = 4.8f;
                    break;
                case 16:
                    kMul = 5.2f;
                    break;
                case 17:
                    kMul = 5.3f;
                    break;
                case 18:
                    kMul = 5.4f;
                    break;
                case 19:
                    kMul = 5.5f;
                    break;
                case 20:
                    kMul = 5.6f;
                    break;
                case 21:
                    kMul = 5.7f;
                    break;
                case 22:
                    kMul = 5.8f;
                    break;
                case 23:
                    kMul = 5.9f;
                    break;
            }

            // Worked example: a 6-letter word gives round(6 * 16 * 0.8) = round(76.8) = 77. Scores
            // of 77 or more then give 3 stars, 39 to 76 give 2 (strictly above 38.5), 1 to 38 give
            // 1, and 0 gives 0.
            int threeStarScore = Mathf.RoundToInt((float)w.Length * 16 * kMul);
            // tScore -1 means the word's stored Score is rated; any other tScore is rated instead,
            // and a negative one falls through to 1 star.
            int myScore = tScore == -1 ? w.Score : tScore;

            if (myScore == 0)
            {
                return 0;
            }

            if (myScore >= threeStarScore)
            {
                return 3;
            }

            if (myScore > threeStarScore * 0.5)
            {
                return 2;
            }

            return 1;
        }

        /// <summary>
        /// За успешное завершение слова начисляются монеты. Количество монет зависит от звезд полученных за слово
        /// Расчет формулы монет относительно количества звезд
        /// Чем больше звезд тем больше монет
        /// </summary>
        /// <param name="w">слово</param>
        /// <param name="tStars">количество звезд начиная с 1</param>
        /// <returns></returns>
        public int CalculationRndScoreByStars(Word w, int tStars = -1)
        {
            // tStars -1 means 3. Values of 3 or more take the top range, 2 the middle one, 0
            // returns 0, and every other value, negatives included, takes the lowest range.
            int stars = tStars == -1 ? 3 : tStars;
            if (stars == 0)
            {
                return 0;
            }

            // Letters returned by GetOpenChars are excluded. If every letter is excluded, the
            // whole word counts, so delta cannot overflow.
            int maxLetterWeight = GetMaxWeightLetter(w, w.GetOpenChars());
            if (maxLetterWeight == int.MinValue)
            {
                maxLetterWeight = GetMaxWeightLetter(w);
            }
            
            #region плюсовая колища весов
            // delta is the cyclic span from StartGenNum up to the highest-weighted letter not
            // returned by GetOpenChars, plus one, so every range below grows with it.
            int delta = (maxLetterWeight - w.StartGenNum) + 1;
            #endregion
            int maxItemWeight = delta + 43;
            int middleItemWeight = delta + 33;
            
            if (stars >= 3)
            {
                // Worked example: maxLetterWeight 14 and StartGenNum 10 give delta 5, so this
                // range starts at 48 * 5 = 240. The integer Random.Range excludes its maximum of
                // 360, so it returns 240 to 359; two stars give 38 * 5 = 190, that is 190 to 284,
                // and one star gives 16 to 189.
                int miniMaxItemWeight = maxItemWeight * delta;
                return UnityEngine.Random.Range(miniMaxItemWeight, miniMaxItemWeight + miniMaxItemWeight / 2);
            }

            int miniMiddleItemWeight = middleItemWeight * delta;
            if (stars >= 2)
            {                
                return UnityEngine.Random.Range(miniMiddleItemWeight, miniMiddleItemWeight + miniMiddleItemWeight / 2);
            }

            // One star draws from a fixed floor of 16 up to, but excluding, the two-star minimum.
            return UnityEngine.Random.Range(16, miniMiddleItemWeight);
        }

        public event _SimpleDelegate<int> OnChangeCurrentLevel;
        public event _SimpleDelegate<bool> OnSaveUserLevelData;

        private void ResourceManager_OnChangeGameProcess(GameProcess gameProcess)
        {
            // Resets NextWordId1 for every game process except SelectLevel, FinishLevel and Map.
            if ((gameProcess != GameProcess.SelectLevel && gameProcess != GameProcess.FinishLevel)
                && (gameProcess != GameProcess.Map && gameProcess != GameProcess.FinishLevel))
            {
                ResetForNewGame();
            }
        }
    }
}
