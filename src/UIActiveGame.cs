/*
 * Keeps the in-game HUD in step with the GameField: while enabled it listens to the field's
 * level-created, letter-matched, letter-opened, score and freeze events, and it stops listening
 * when disabled. Creating a level rebuilds one UILetter per letter of the word under wordRect,
 * sets that rect's height from the word length, fills the top alphabet strip and clears the stars.
 * A match with a new highest weight slides the strip and recolors it, and an opened letter sends a
 * particle to its slot before lighting it. Each physics step refreshes the rise slider and pulses
 * booster buttons while the field is tall enough.
 */
namespace net.priririx.words
{
    using UnityEngine;
    using UnityEngine.UI;
    using DG;
    using DG.Tweening;

    public class UIActiveGame : MonoBehaviour
    {
        /// <summary>
        /// Must be assigned before enabling, since OnEnable uses it without a null check.
        /// </summary>
        [SerializeField] private GameField gameField;
        private ResourceManager _resourceManager { get { return ResourceManager.Instance; } }
        private LevelManager _levelManager { get { return ResourceManager.Instance.LevelManager; } }

        [Header("UI")]
        [SerializeField] private Slider lineUp;
        [SerializeField] private Image bgLineUpFillImage;
        [SerializeField] private RectTransform bgLineUpRectTransform;
        [SerializeField] private Image mainLineUpFillImage;

        [SerializeField] private RectTransform wordRect;
        [SerializeField] private UILetter letterTemplate;

        [SerializeField] private Text gameScoreText;
        [SerializeField] private RectTransform topAlphabetGrid;

        [SerializeField] private Color32 colorFreezeBoosterParticles;
        [SerializeField] private Color32 colorBgFillLineUpImage;

        /// <summary>
        /// Holds one UILetter per letter of the current word, in the same order as word.Letters, so
        /// the index sent with OnOpenLetter selects the slot; null until the first level is
        /// created.
        /// </summary>
        private UILetter[] currWordLetters;

        [SerializeField] private UILetterAlphabet[] topAlphabetList;
        [SerializeField] private Image[] starsImage;
        [SerializeField] private Sprite activeSprite, noActiveSprite;

        [Header("Boosters")]
        [SerializeField] private RectTransform boosterFreeze;
        [SerializeField] private RectTransform boosterCastTop;
        /// <summary>
        /// Holds the last pulse started for each booster button; FixedUpdate starts a new one only
        /// after the previous one has finished, so pulses never overlap.
        /// </summary>
        private Sequence tBoosterFreeze, tCastTop;

        private void Start()
        {
            
        }

        private void OnEnable()
        {
            // Shows the current score and stars at once, without waiting for the next score
            // change.
            GameField_OnChangeGameScore(gameField.GameScore);

            gameField.OnCreateLevel += GameField_OnCreateLevel;
            gameField.OnMatchingLetter += GameField_OnMatchingLetter;
            gameField.OnOpenLetter += GameField_OnOpenLetter;
            
            gameField.OnChangeGameScore += GameField_OnChangeGameScore;
            gameField.OnFreezeGame += GameField_OnFreezeGame;  
        }

        /// <summary>
        /// Holds the weight the strip currently treats as active; it is seeded from the field on
        /// level creation and then only raised by matches.
        /// </summary>
        private int maxWeightInAlphabetList;

        private void InitTopAlphabet(Word word)
        {
            // The strip starts six places before the word's StartGenNum, and that unwrapped value
            // is the first entry's weight; with StartGenNum 3 the weights run -3, -2, -1, 0, and
            // so on.
            int unwrappedIndex = word.StartGenNum - 6;
            int index = unwrappedIndex;
            for (int i = 0; i < topAlphabetList.Length; i++)
            {
                // Negative indices wrap from the end of the alphabet, so -1 maps to Length - 1.
                if (index < 0)
                {
                    index = _levelManager.CurrLevelData.Alphabet.Length + index;
                }

                // Each entry keeps unwrappedIndex as its weight, so weights keep counting
                // past the alphabet end while the letter shown wraps.
                topAlphabetList[i].SetValues(_levelManager.CurrLevelData.Alphabet[index].letters[0].ToString(), unwrappedIndex);

                unwrappedIndex++;
                index = unwrappedIndex;
                // Subtracts the alphabet length at most twice: with length 10, unwrapped 12 shows
                // letter 2 and unwrapped 23 shows 23-10-10 = 3.
                if (index > _levelManager.CurrLevelData.Alphabet.Length - 1)
                {
                    index -= _levelManager.CurrLevelData.Alphabet.Length;
                    if (index > _levelManager.CurrLevelData.Alphabet.Length - 1)
                    {
                        index -= _levelManager.CurrLevelData.Alphabet.Length;
                    }
                }
            }

            // Finds the entry whose weight matches the field's highest weight and snaps the strip
            // to it with no tween; if no entry matches, position and colors are left unchanged.
            maxWeightInAlphabetList = gameField.GetMaxWeightInField();
            for (int i = 0; i < topAlphabetList.Length; i++)
            {
                if (topAlphabetList[i].Weight == maxWeightInAlphabetList)
                {
                    // Entries are spaced 44 units apart, so entry 3 moves the strip to x = -132
                    // and brings that entry to where entry 0 started.
                    topAlphabetGrid.anchoredPosition = new Vector2(i * -44f, topAlphabetGrid.anchoredPosition.y);                    
                    ChangeColorsInAlphabetLine(i);
                    break;
                }
            }
        }

        private void OnDisable()
        {
            // Unity's == null is also true for a destroyed object, so this skips unsubscribing
            // when the field is torn down first.
            if(gameField != null)
            {
                gameField.OnCreateLevel -= GameField_OnCreateLevel;
                gameField.OnMatchingLetter -= GameField_OnMatchingLetter;
                gameField.OnOpenLetter -= GameField_OnOpenLetter;

                gameField.OnChangeGameScore -= GameField_OnChangeGameScore;
                gameField.OnFreezeGame -= GameField_OnFreezeGame;
            }
            
        }

        private void FixedUpdate()
        {
            // The slider runs opposite to the percentage: 25 gives 0.75 and 100 gives 0.
            lineUp.value = 1.0f - (gameField.UpLinePercentage / 100.0f);

            if (tBoosterFreeze == null || !tBoosterFreeze.IsPlaying())
            {
                if (gameField.GetMaxHeight() >= 5 && _resourceManager.BFreezeTime.IsOpen())
                {
                    tBoosterFreeze = DOTween.Sequence();
                    // One pulse grows to 1.064 in 0.4 s and shrinks back in 0.4 s, so while the
                    // condition holds the button pulses every 0.8 s.
                    tBoosterFreeze.Append(boosterFreeze.DOScale(new Vector3(1.064f, 1.064f, 1.064f), 0.4f));
                    tBoosterFreeze.Append(boosterFreeze.DOScale(Vector3.one, 0.4f));
                }                
            }

            if (tCastTop == null || !tCastTop.IsPlaying())
            {
                if (gameField.GetMaxHeight() >= 5 && _resourceManager.BCastTopLetter.IsOpen())
                {
                    tCastTop = DOTween.Sequence();
                    tCastTop.Append(boosterCastTop.DOScale(new Vector3(1.064f, 1.064f, 1.064f), 0.4f));
                    tCastTop.Append(boosterCastTop.DOScale(Vector3.one, 0.4f));
                }                
            }
        }

        private void GameField_OnCreateLevel(Word word)
        {
            if (currWordLetters != null)
            {
                for (int i = 0; i < currWordLetters.Length; i++)
                {
                    // Letters from the previous word are destroyed before the new word's letters
                    // are created in their place.
                    Destroy(currWordLetters[i].gameObject);
                }
            }

            currWordLetters = new UILetter[word.Letters.Length];
            for (int i = 0; i < word.Letters.Length; i++)
            {
                GameObject gm = GameObject.Instantiate(letterTemplate.gameObject);
                // SetParent without a second argument keeps the world transform, which changes the
                // local scale, so the next line sets it back to one.
                gm.transform.SetParent(wordRect);
                gm.transform.localScale = Vector3.one;
                UILetter uiLetter = gm.GetComponent<UILetter>();
                uiLetter.SetValues(word.Letters[i].letterValue, word.StartGenNum, word.Letters[i].isOpen);
                currWordLetters[i] = uiLetter;
            }
            SetHeightLettersRect(word, wordRect);           

            InitTopAlphabet(word);
            
            // Stars start off for a new level; the next score change turns them on again from the
            // score.
            for(int i = 0; i < starsImage.Length; i++)
            {
                starsImage[i].sprite = noActiveSprite;
            }
        }


        private void GameField_OnMatchingLetter(RenderLetterElement letter)
        {
            // Weights of 1000 or more never move the strip.
            if (letter.Weight >= 1000)
            {
                return;
            }

            // The active weight only rises; equal or lower matches leave the strip where it is.
            if (letter.Weight > maxWeightInAlphabetList)
            {
                maxWeightInAlphabetList = letter.Weight;
                for (int i = 0; i < topAlphabetList.Length; i++)
                {
                    if (topAlphabetList[i].Weight == maxWeightInAlphabetList)
                    {
                        // The strip slides over 0.5 s and recolors when the slide finishes; the
                        // lambda captures the loop variable, and the break right after stops it
                        // from changing.
                        topAlphabetGrid.DOAnchorPosX(i * -44f, 0.5f).OnComplete(() =>
                        {
                            ChangeColorsInAlphabetLine(i);
                        });
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Entries before index are marked Open, the one at index Active, and those after it
        /// NotActive; with index 6 of 12, entries 0–5 are Open, 6 is Active and 7–11 are NotActive.
        /// </summary>
        private void ChangeColorsInAlphabetLine(int index)
        {          
            for (int i = 0; i < topAlphabetList.Length; i++)
            {
                if (i < index)
                {
                    topAlphabetList[i].ChangeColor(UILetterAlphabet.ColorLetterInAlphabet.Open);
                    continue;
                }

                if (i > index)
                {
                    topAlphabetList[i].ChangeColor(UILetterAlphabet.ColorLetterInAlphabet.NotActive);
                    continue;
                    
                }

                {
                    topAlphabetList[i].ChangeColor(UILetterAlphabet.ColorLetterInAlphabet.Active);
                }
            }
        }

        private void GameField_OnOpenLetter(RenderLetterElement letter, WordLetter wordLetter, int index)
        {
            Vector3 destination = currWordLetters[index].transform.position;
            // Shifts the target 0.39 world units right and down from the slot's pivot.
            destination.x += 0.39f;
            destination.y -= 0.39f;
            // The particle takes the color of the alphabet entry at the letter's WeightLocal, and
            // the slot is only lit once the 0.5 s flight ends.
            gameField.Particles.ShowMovedParticle(0.5f, letter.tr.position, destination, _levelManager.CurrLevelData.Alphabet[letter.WeightLocal].color, () =>
            {
                currWordLetters[index].SetActive();
            });
        }

        private void GameField_OnChangeGameScore(int score)
        {
            gameScoreText.text = score.ToString();
            // LevelManager turns the score into a star count for the current word; star i is lit
            // when i+1 <= countStars, so 2 lights the first two images.
            int countStars = _levelManager.CalculationStars(_levelManager.CurrentWord, score);
            for (int i = 0; i < starsImage.Length; i++)
            {
                starsImage[i].sprite = (i + 1 <= countStars) ? activeSprite : noActiveSprite;
            }            
        }

        private void GameField_OnFreezeGame(TypeActionBooster type, Vector2 startPosition)
        {
            // The glow behind the slider starts transparent, at zero size and visible, so its
            // first fade and grow start from nothing.
            Color32 targetColor = colorBgFillLineUpImage;
            targetColor.a = 0;
            bgLineUpFillImage.color = targetColor;
            bgLineUpRectTransform.sizeDelta = Vector2.zero;
            bgLineUpFillImage.gameObject.SetActive(true);

            Vector2 destinationParticles = lineUp.fillRect.transform.position;
            gameField.Particles.ShowMovedParticle(0.5f, startPosition, destinationParticles, colorFreezeBoosterParticles, () =>
            {
                Sequence s = DOTween.Sequence();
                s.Insert(0, bgLineUpRectTransform.DOSizeDelta(new Vector2(6, 6), 0.5f).SetEase(Ease.OutCubic));
                s.Insert(0, bgLineUpFillImage.DOFade(0.4f, 0.4f));
                s.Insert(0.5f, bgLineUpRectTransform.DOSizeDelta(new Vector2(2, 2), 0.5f).SetEase(Ease.Linear));
                s.Insert(0.5f, bgLineUpFillImage.DOFade(0.2f, 0.4f));

                // Convert.ToInt32 rounds maxFreezeTime to a whole number of seconds; with 5 the
                // glow pulses at 0, 1, 2 and 3 s at sizes 6, 5, 6 and 7, grows to 16 at 4 s and
                // fades out by 4.7 s.
                int countIter = System.Convert.ToInt32(GameField.maxFreezeTime);
                float startScale = 5.0f;
                for (int i = 0; i < countIter - 2; i++)
                {
                    // Mathf.Clamp keeps the pulse size between 5 and 10, so long freezes stop
                    // growing after the sixth loop pulse.
                    float currScale = Mathf.Clamp(startScale + i, 5, 10);

                    s.Insert(1.0f + i, bgLineUpRectTransform.DOSizeDelta(new Vector2(currScale, currScale), 0.5f).SetEase(Ease.OutCubic));
                    s.Insert(1.0f + i, bgLineUpFillImage.DOFade(0.4f, 0.4f));

                    s.Insert(1.5f + i, bgLineUpRectTransform.DOSizeDelta(new Vector2(2, 2), 0.5f).SetEase(Ease.Linear));
                    s.Insert(1.5f + i, bgLineUpFillImage.DOFade(0.2f, 0.4f));
                }

                s.Insert(countIter - 1.0f, bgLineUpRectTransform.DOSizeDelta(new Vector2(16, 16), 0.7f).SetEase(Ease.OutCubic));
                s.Insert(countIter - 1.0f, bgLineUpFillImage.DOFade(0.4f, 0.4f));
                s.Insert(countIter - 0.5f, bgLineUpFillImage.DOFade(0, 0.2f));
            });
        }

        /// <summary>
        /// Words of up to 7 letters get height 78, and each length from 8 to 14 gets its own
        /// smaller height; longer words keep whatever height the rect already had.
        /// </summary>
        private void SetHeightLettersRect(Word word, RectTransform wordRect)
        {
            if (word.Letters.Length > 7)
            {
                Vector2 originSizeDelta = wordRect.sizeDelta;

                if (word.Letters.Length == 8)
                {
                    originSizeDelta.y = 68.125f;
                }
                else if (word.Letters.Length == 9)
                {
                    originSizeDelta.y = 60.55f;
                }
                else if (word.Letters.Length == 10)
                {
                    originSizeDelta.y = 54.5f;
                }
                else if (word.Letters.Length == 11)
                {
                    originSizeDelta.y = 49.54f;
                }
                else if (word.Letters.Length == 12)
                {
                    originSizeDelta.y = 45.41f;
                }
                else if (word.Letters.Length == 13)
                {
                    originSizeDelta.y = 38.46f;
                }
                else if (word.Letters.Length == 14)
                {
                    originSizeDelta.y = 35.71f;
                }
                wordRect.sizeDelta = originSizeDelta;
            }
            else
            {
                Vector2 originSizeDelta = wordRect.sizeDelta;
                originSizeDelta.y = 78;
                wordRect.sizeDelta = originSizeDelta;
            }
        }

        /// <summary>
        /// Editor menu action that refills topAlphabetList from the grid's children in hierarchy
        /// order; that order matters, because entry i sets the strip offset to i * -44.
        /// </summary>
        [ContextMenu("Init top alphabeat")]
        public void InitTopAlphabeat()
        {
            topAlphabetList = topAlphabetGrid.GetComponentsInChildren<UILetterAlphabet>();
        }
    }
}
