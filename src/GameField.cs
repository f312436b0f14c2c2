/*
 * Runs a Unity letter-merge board. It keeps pools of render letters and the motion containers that
 * move them, fills the starting lines, and adds a new line on a timer or when no equal pair is
 * left. It also handles matches passed to MatchWeightLetter. Every search, spawn and reset goes
 * through two shared lists, renderLettersOnField and motionLettersOnField, which hold what is
 * currently in play. A container holding several render letters is a bunch; whenever a member
 * leaves, the bunch is re-checked and members that lost contact are split off into their own
 * containers. ResetGame must run before play, because it calls Init on first use and creates those
 * lists; drag input then picks a letter, moves equal weights onto shared physics layers and passes
 * the pointer to the letter's container.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;


namespace net.priririx.words
{
    /// <summary>
    /// Implements the EventSystem drag interfaces, so pointer drags on the board arrive here and
    /// are forwarded to the motion container of the letter found under the touch.
    /// </summary>
    public class GameField : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        #region Events

        public event _CreateLevel OnCreateLevel;
        public event _MatchingLetter OnMatchingLetter;
        public event _OpenLetter OnOpenLetter;
        /// <summary>
        /// Raised with the running score after each change, including the reset to 0 in ResetGame
        /// and the re-send of the kept score in ContinueGame.
        /// </summary>
        public event _SimpleDelegate<int> OnChangeGameScore;
        /// <summary>
        /// Raised with the currentWord clone once every word letter is open, after the process has
        /// moved to FinishLevel and the finish money has been added.
        /// </summary>
        public event _SimpleDelegate<Word> OnFinishGame;
        public event _FreezeGameDelegate OnFreezeGame;
        public event _SimpleDelegate<MotionLetterElement> OnSetStaticPos;
        /// <summary>
        /// Raised after each new line, whether it came from the timer, the M key or the no-pair
        /// check.
        /// </summary>
        public event _SimpleDelegate OnGenerateNewLine;
        /// <summary>
        /// Raised from OnBeginDrag with the container of the picked letter, after the physics
        /// layers have been set.
        /// </summary>
        public event _SimpleDelegate<MotionLetterElement> OnDragStart;
        #endregion Events

        #region Constants
        /// <summary>
        /// Motion containers are compared against these tags to decide what they are doing: static
        /// ones become moving-up when a line is added, and splits and matches set moving-down. The
        /// strings must exist as project tags, because Unity rejects an undefined tag.
        /// </summary>
        public const string TAG_MOVES_DOWN_LETTER = "MovesDownLetter";
        public const string TAG_MOVES_UP_LETTER = "MovesUpLetter";
        public const string TAG_STATIC_LETTER = "StaticLetter";
        public const string TAG_DRAG_LETTER = "DragLetter";
        public const string TAG_GAME_BORDER = "GameBorder";
        public const string TAG_GAME_BORDER_TOP = "GameBorderTop";

        /// <summary>
        /// Seconds between automatic lines. UpLinePercentage divides the rise timer by this value,
        /// so 5 s elapsed reads as 50.
        /// </summary>
        public const float timeoutUpLine = 10f;
        /// <summary>
        /// Length of a freeze in seconds. While frozen, the rise timer is paused rather than reset,
        /// so a full freeze pushes the next line back by about 20 s.
        /// </summary>
        public const float maxFreezeTime = 20f;
        #endregion Constants

        #region Fields
        /// <summary>
        /// Grid settings read everywhere: sizeX columns, sizeY lines, the startPosX/startPosY of
        /// cell 0, the cell pitch offset and the templates cloned in Init.
        /// </summary>
        [SerializeField] private FieldValue fieldValue;
        /// <summary>
        /// Supplies matchKeyChestBonus, which is indexed by the MatchBonusId of a matched item
        /// letter.
        /// </summary>
        [SerializeField] private CustomLetterData customLetterData;
        /// <summary>
        /// Limits the OverlapCircleAll search in OnBeginDrag to the draggable collider layers.
        /// </summary>
        [SerializeField] private LayerMask dragLayerMask;
        [SerializeField] private GameParticles particles;
        #endregion Fields

        #region Variables
        /// <summary>
        /// Number of bunch attempts GenerateCustomElements makes per line. ResetGame sets it from
        /// the word length, and 0 also skips the extra custom passes in FirstGenerateLevel and
        /// ContinueGame.
        /// </summary>
        private int countComplexElementsInLine = 2;

        /// <summary>
        /// Public switch: when it is false, Update advances neither the rise timer nor the freeze
        /// timer, and the M key does nothing.
        /// </summary>
        public bool IsNewLineUp = true;
        /// <summary>
        /// Seconds since the last line. It is reset by a timed line, by ResetGame and ContinueGame,
        /// and by the no-pair check, but not by the M key.
        /// </summary>
        private float currUpLineTime;

        private Vector3 _startPosition;
        /// <summary>
        /// Distance along z from the camera to the field, stored at drag start so that OnDrag
        /// projects screen points onto the same plane.
        /// </summary>
        private float _zDistanceToCamera;

        /// <summary>
        /// Fixed pools created once in Init. An object is free when its GameObject is inactive, and
        /// the GetNotActive methods hand out the first such slot.
        /// </summary>
        MotionLetterElement[] allMotionLetters;
        RenderLetterElement[] allRenderLetters;
        /// <summary>
        /// Letters and containers currently in play. Pooled objects join these on spawn and leave
        /// them in ResetRenderLetter and ResetMotionLetter.
        /// </summary>
        List<RenderLetterElement> renderLettersOnField;
        List<MotionLetterElement> motionLettersOnField;
        /// <summary>
        /// Letter the current drag started from. It is cleared on drag end and whenever that letter
        /// is disabled or split off as a special, so OnDrag and SetPhysLayers see null instead of a
        /// pooled object.
        /// </summary>
        RenderLetterElement dragRenderLetter;

        /// <summary>
        /// Centre of each column and line, cached in Init. The snapping and id lookups compare
        /// against these instead of recomputing positions.
        /// </summary>
        float[] defaultXPosList;
        float[] defaultYPosList;

        Transform _transform;
        /// <summary>
        /// Clone of the level manager's current word. Matches mark its letters open, and its Score
        /// holds the stored best score for the finish comparison.
        /// </summary>
        Word currentWord;

        /// <summary>
        /// While true, Update counts freeze time instead of rise time. It is set by FreezeGame and
        /// ContinueGame and cleared after maxFreezeTime.
        /// </summary>
        bool isFreezeGame;
        float currFreezeTime;

        int gameScore;
        int moneyAfterFinishGame = 0;

        /// <summary>
        /// Maps each weight in the dragged bunch to the physics layer given to it. It is rebuilt by
        /// every SetPhysLayers call.
        /// </summary>
        Dictionary<int, int> physLayerDict;
        bool isInit = false;
        /// <summary>
        /// True from the start of CastTopLetter until its delayed weight commit runs.
        /// </summary>
        bool isUsedCastTopLetter = false;
        int countGenLines = 0;

        int countMatchLetter = 0;

        /// <summary>
        /// Highest letter weight reached this game. It is set after the first fill and raised by
        /// matches that produce a bigger weight, and it is the upper bound for weights generated
        /// after ContinueGame.
        /// </summary>
        int maxWeightOnField = 0;
        #endregion Variables

        #region Properties
        public FieldValue Value => fieldValue;
        public CustomLetterData CustomLetterData => customLetterData;
        public Word CurrentWord => currentWord;
        /// <summary>
        /// Looks up the Transform on first use and reuses it afterwards.
        /// </summary>
        public Transform tr { get { if (_transform == null)  _transform = GetComponent<Transform>(); return _transform; } }
        public int GameScore => gameScore;
        public int MoneyAfterFinishGame => moneyAfterFinishGame;
        public RenderLetterElement DragLetter => dragRenderLetter;
        public List<RenderLetterElement> RenderLettersOnField => renderLettersOnField;
        public GameParticles Particles => particles;
        public int MaxWeightOnGameField => maxWeightOnField;

        public bool IsUsedFreezeTime => isFreezeGame;
        public bool IsUsedCastTopLetter => isUsedCastTopLetter;

        /// <summary>
        /// Progress towards the next timed line as a percentage, for example 2.5 s gives 25. It can
        /// briefly exceed 100 in the frame the timer passes the timeout.
        /// </summary>
        public float UpLinePercentage => currUpLineTime * 100f / timeoutUpLine;

        /// <summary>
        /// Each of these reads through ResourceManager.Instance on every access, so nothing is
        /// cached here.
        /// </summary>
        private AudioManager _audioManager => ResourceManager.Instance.Audio;
        private ResourceManager _resourceManager => ResourceManager.Instance;
        private LevelManager _levelManager => ResourceManager.Instance.LevelManager;
        #endregion Properties

        #region UnityMethods
        private void Start()
        {
        }

        private void Update()
        {
            // Timers advance only while lines are enabled and the game is Active. Freeze time
            // pauses the rise timer instead of adding to it.
            if (IsNewLineUp
                && _resourceManager.Process == GameProcess.Active)
            {
                if (isFreezeGame)
                {
                    currFreezeTime += Time.deltaTime;
                    if (currFreezeTime > maxFreezeTime)
                    {
                        isFreezeGame = false;
                    }
                }
                else
                {
                    currUpLineTime += Time.deltaTime;
                    // The timer returns to 0 instead of keeping the overshoot, so a frame that
                    // crosses 10 s by 0.02 s loses that 0.02 s.
                    if (currUpLineTime > timeoutUpLine)
                    {
                        currUpLineTime = 0f;
                        GenerateNewLineLetters();
                    }
                }

                // The M key adds a line without touching currUpLineTime, so the timed line still
                // comes on schedule. This works during a freeze as well.
                if (Input.GetKeyDown(KeyCode.M))
                {
                    GenerateNewLineLetters();
                }
            }
        }
        #endregion UnityMethods

        #region InterfaceMethods
        /// <summary>
        /// Builds both pools exactly once; ResetGame guards the call with isInit. Each pool holds
        /// (sizeX + 1) * sizeY objects, so a 7 by 10 board gets 80 render letters and 80
        /// containers. All objects start inactive, which is what marks them free.
        /// </summary>
        public void Init()
        {
            int countAllLetterOnField = (fieldValue.sizeX + 1) * fieldValue.sizeY;
            allRenderLetters = new RenderLetterElement[countAllLetterOnField];
            for (int i = 0; i < countAllLetterOnField; i++)
            {
                GameObject letterObject = GameObject.Instantiate(Value.renderLetterTemplate.gameObject);
                RenderLetterElement letterElement = letterObject.GetComponent<RenderLetterElement>();
                letterElement.tr.SetParent(this.transform);
                letterElement.name = "RenderLetter_" + i;
                letterObject.SetActive(false);
                allRenderLetters[i] = letterElement;
            }

            allMotionLetters = new MotionLetterElement[countAllLetterOnField];
            for (int i = 0; i < countAllLetterOnField; i++)
            {
                GameObject letterObject = GameObject.Instantiate(Value.motionLetterTemplate.gameObject);
                MotionLetterElement letterElement = letterObject.GetComponent<MotionLetterElement>();
                letterElement.tr.SetParent(this.transform);
                letterElement.name = "MotionLetter_" + i;
                letterObject.SetActive(false);
                allMotionLetters[i] = letterElement;
            }

            // Column and line centres are cached after the pools exist, using the same formulas as
            // GetPosXByRowId and GetPosYByLineId.
            defaultXPosList = new float[fieldValue.sizeX];
            for (int x = 0; x < fieldValue.sizeX; x++)
            {
                defaultXPosList[x] = GetPosXByRowId(x);
            }
            defaultYPosList = new float[fieldValue.sizeY];
            for (int y = 0; y < fieldValue.sizeY; y++)
            {
                defaultYPosList[y] = GetPosYByLineId(y);
            }
            isInit = true;
        }

        /// <summary>
        /// Puts every on-field letter's collider back on the base layer, undoing SetPhysLayers.
        /// MatchWeightLetter calls this and then reapplies SetPhysLayers if a drag is still
        /// running.
        /// </summary>
        public void ResetPhysLayers()
        {
            for (int i = 0; i < renderLettersOnField.Count; i++)
            {
                renderLettersOnField[i].colliderGameObject.layer = 9;
            }
        }

        /// <summary>
        /// Adds the failed attempt to the level manager's word, not to the currentWord clone that
        /// GetRandomWeight reads. Switching the process away from Active stops the Update timers.
        /// </summary>
        public void GameOver()
        {
            _levelManager.CurrentWord.FailedAttemptsCount++;
            _resourceManager.ChangeGameProcess(GameProcess.GameOver);
            Analytics.GameOver(currentWord.WordId);
        }

        /// <summary>
        /// Starts a round: clears the counters, clones the current word, picks the bunch count from
        /// the word length, returns every pooled object and builds the starting board. On the first
        /// call Init runs instead of the reset loops, because ResetRenderLetter removes from
        /// renderLettersOnField, which does not exist yet.
        /// </summary>
        public void ResetGame()
        {
            particles.ResetBoomParticles();
            countGenLines = 0;
            currUpLineTime = 0f;
            countMatchLetter = 0;
            isFreezeGame = false;
            currentWord = (Word) _levelManager.CurrentWord.Clone();
            // Bunch attempts per line by word length: 9 letters gives 0, 10 to 12 gives 1, and 13
            // or more gives 2.
            if (currentWord.Length < 10)
            {
                countComplexElementsInLine = 0;
            }
            else if (currentWord.Length >= 10 && currentWord.Length < 13)
            {
                countComplexElementsInLine = 1;
            }
            else
            {
                countComplexElementsInLine = 2;
            }

            if (!isInit)
            {
                Init();
            }
            else
            {
                for (int i = 0; i < allRenderLetters.Length; i++)
                {
                    ResetRenderLetter(allRenderLetters[i]);
                }

                for (int i = 0; i < allMotionLetters.Length; i++)
                {
                    ResetMotionLetter(allMotionLetters[i]);
                }
            }

            // The score event fires before generation. The crowns are set last, because they need
            // the new letters in place.
            gameScore = 0;
            OnChangeGameScore?.Invoke(gameScore);
            moneyAfterFinishGame = 0;
            FirstGenerateLevel();
            ShowCrownLetter();
        }

        public void ContinueGame()
        {
            isFreezeGame = true;
            currFreezeTime = 0f;
            particles.ResetBoomParticles();

            for (int i = 0; i < allRenderLetters.Length; i++)
            {
                ResetRenderLetter(allRenderLetters[i]);
            }

            for (int i = 0; i < allMotionLetters.Length; i++)
            {
                ResetMotionLetter(allMotionLetters[i]);
            }

            if (renderLettersOnField == null)
            {
                renderLettersOnField = new List<RenderLetterElement>();
            }
            else
            {
                renderLettersOnField.Clear();
            }
            if (motionLettersOnField == null)
            {
                motionLettersOnField = new List<MotionLetterElement>();
            }
            else
            {
                motionLettersOnField.Clear();
            }

            // Four full lines, 0 to 3, with every column filled.
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < Value.sizeX; j++)
                {
                    GenerateMotionContainer(new Vector2(GetPosXByRowId(j), GetPosYByLineId(i)), -1, TypeGenerateWeight.AfterContinue);
                }
            }

            //дополнительные буквы
            if (countComplexElementsInLine > 0)
            {
                GenerateCustomElements(1);
                GenerateCustomElements(0);
            }
            
            OnChangeGameScore?.Invoke(gameScore);
            currUpLineTime = 0f;
            ShowCrownLetter();
        }

        /// <summary>
        /// Applies the same inset on all four sides of both rectangles. A positive offset shrinks
        /// them, so letters that only just meet stop counting as overlapping.
        /// </summary>
        public RenderLetterElement GetOverlapOtherLetter(RenderLetterElement el, float resizeOffset = 0f, bool isDebug = false)
        {
            return CheckOverlapsOtherLetter(el, resizeOffset, resizeOffset, resizeOffset, resizeOffset, isDebug);
        }

        public RenderLetterElement GetOverlapOtherLetter(RenderLetterElement el, float xMinOff, float yMinOff, float xMaxOff, float yMaxOff, bool isDebug = false)
        {
            return CheckOverlapsOtherLetter(el, xMinOff, yMinOff, xMaxOff, yMaxOff, isDebug);
        }

        /// <summary>
        /// Only the checked letter's rectangle is adjusted, and the offsets act as directional
        /// probes. For a 1 by 1 rect at 0..1, the offsets (0.4, 0.2, -0.1, 0.2) give x 0.4..1.1 and
        /// y 0.2..0.8, a strip that reaches 0.1 past the larger-x edge and so finds only a
        /// neighbour on that side.
        /// </summary>
        public RenderLetterElement GetIntersectOtherLetter(RenderLetterElement el, float xMinOff, float yMinOff, float xMaxOff, float yMaxOff, bool isDebug = false)
        {
            return CheckIntersectOtherLetter(el, xMinOff, yMinOff, xMaxOff, yMaxOff, isDebug);
        }

        /// <summary>
        /// Returns the first on-field letter, in list order, whose inset rectangle overlaps the
        /// inset target, or null if there is none. Both rectangles get the same insets, so with 0.1
        /// on each side the real rectangles must overlap by more than 0.2 on an axis to count.
        /// </summary>
        private RenderLetterElement CheckOverlapsOtherLetter(RenderLetterElement el, float xMinOff, float yMinOff, float xMaxOff, float yMaxOff, bool isDebug)
        {
            RenderLetterElement resultEl = null;
            Rect targetRect = el.rect;
            Rect newRect = new Rect(targetRect);
            newRect.xMin = targetRect.xMin + xMinOff;
            newRect.yMin = targetRect.yMin + yMinOff;
            newRect.xMax = targetRect.xMax - xMaxOff;
            newRect.yMax = targetRect.yMax - yMaxOff;

            for (int i = 0; i < renderLettersOnField.Count; i++)
            {
                if (el != renderLettersOnField[i])
                {
                    Rect overlapRect = renderLettersOnField[i].rect;
                    Rect overlapNewRect = new Rect(overlapRect);
                    overlapNewRect.xMin = overlapRect.xMin + xMinOff;
                    overlapNewRect.yMin = overlapRect.yMin + yMinOff;
                    overlapNewRect.xMax = overlapRect.xMax - xMaxOff;
                    overlapNewRect.yMax = overlapRect.yMax - yMaxOff;

                    if (isDebug)
                    {
                        Helpers.DrawRectangle(newRect, Color.blue);
                    }

                    if (overlapNewRect.Overlaps(newRect))
                    {
                        resultEl = renderLettersOnField[i];
                        break;
                    }
                }
            }

            return resultEl;
        }

        public RenderLetterElement GetOverlapOtherLetterWithPosition(RenderLetterElement el, Vector2 pos, float resizeOffset = 0f, bool isDebug = false)
        {
            return CheckOverlapsOtherLetterWithPosition(el, pos, resizeOffset, resizeOffset, resizeOffset, resizeOffset, isDebug);
        }

        /// <summary>
        /// Same test as CheckOverlapsOtherLetter, but the target is a square of side Value.offset
        /// centred on pos instead of el's own rect. el is only excluded from the candidates, which
        /// keeps a letter being tested at a new spot from matching itself.
        /// </summary>
        private RenderLetterElement CheckOverlapsOtherLetterWithPosition(RenderLetterElement el, Vector2 pos, float xMinOff, float yMinOff, float xMaxOff, float yMaxOff, bool isDebug = false)
        {
            RenderLetterElement resultEl = null;
            // For example, pos (2, 3) with offset 1 gives a square from 1.5..2.5 in x and 2.5..3.5
            // in y.
            Rect targetRect = new Rect(pos.x - Value.offset/2f, pos.y - Value.offset/2f, Value.offset, Value.offset);
            Rect newRect = new Rect(targetRect);
            newRect.xMin = targetRect.xMin + xMinOff;
            newRect.yMin = targetRect.yMin + yMinOff;
            newRect.xMax = targetRect.xMax - xMaxOff;
            newRect.yMax = targetRect.yMax - yMaxOff;

            for (int i = 0; i < renderLettersOnField.Count; i++)
            {
                if (el != renderLettersOnField[i])
                {
                    Rect overlapRect = renderLettersOnField[i].rect;
                    Rect overlapNewRect = new Rect(overlapRect);
                    overlapNewRect.xMin = overlapRect.xMin + xMinOff;
                    overlapNewRect.yMin = overlapRect.yMin + yMinOff;
                    overlapNewRect.xMax = overlapRect.xMax - xMaxOff;
                    overlapNewRect.yMax = overlapRect.yMax - yMaxOff;

                    if (isDebug)
                    {
                        Helpers.DrawRectangle(newRect, Color.blue);
                    }

                    if (overlapNewRect.Overlaps(newRect))
                    {
                        resultEl = renderLettersOnField[i];
                        break;
                    }
                }
            }

            return resultEl;
        }

        /// <summary>
        /// Returns the first other letter whose full rectangle satisfies RectExtension.Intersect
        /// against the probe built from el. Only the probe is shifted, so the four offsets choose
        /// the side being searched.
        /// </summary>
        private RenderLetterElement CheckIntersectOtherLetter(RenderLetterElement el, float xMinOff, float yMinOff, float xMaxOff, float yMaxOff, bool isDebug)
        {
            RenderLetterElement resultEl = null;
            Rect targetRect = el.rect;
            Rect newRect = new Rect(targetRect);
            newRect.xMin = targetRect.xMin + xMinOff;
            newRect.yMin = targetRect.yMin + yMinOff;
            newRect.xMax = targetRect.xMax - xMaxOff;
            newRect.yMax = targetRect.yMax - yMaxOff;

            if (isDebug)
            {
                Helpers.DrawRectangle(newRect, Color.blue);
            }

            for (int i = 0; i < renderLettersOnField.Count; i++)
            {
                if (el != renderLettersOnField[i])
                {
                    Rect overlapRect = renderLettersOnField[i].rect;
                    Rect overlapNewRect = new Rect(overlapRect);
                    overlapNewRect.xMin = overlapRect.xMin;
                    overlapNewRect.yMin = overlapRect.yMin;
                    overlapNewRect.xMax = overlapRect.xMax;
                    overlapNewRect.yMax = overlapRect.yMax;

                    if (RectExtension.Intersect(overlapNewRect, newRect))
                    {
                        if (isDebug)
                        {
                            Helpers.DrawRectangle(overlapNewRect, Color.blue);
                        }
                        resultEl = renderLettersOnField[i];
                        break;
                    }
                }
            }

            return resultEl;
        }

        #region GenerateLevel

        /// <summary>
        /// Builds the starting board. Three tutorial layouts are chosen by tutorial step and word
        /// index 0, 6 or 7; otherwise CountStartLines full lines of random weights are placed. Then
        /// come optional custom elements, the max weight snapshot, analytics and OnCreateLevel.
        /// </summary>
        private void FirstGenerateLevel()
        {
            if (renderLettersOnField == null)
            {
                renderLettersOnField = new List<RenderLetterElement>();
            }
            else
            {
                renderLettersOnField.Clear();
            }

            if (motionLettersOnField == null)
            {
                motionLettersOnField = new List<MotionLetterElement>();
            }
            else
            {
                motionLettersOnField.Clear();
            }

            if (_resourceManager.IsNeedShowTutorial
                && _resourceManager.StepTutorial == TutorialStep.ActiveGame
                && _resourceManager.LevelManager.GetIndexWordById(_resourceManager.LevelManager.CurrentWordId) == 0)
            {
                GenerateMotionContainer(new Vector2(GetPosXByRowId(0), GetPosYByLineId(0)), 0, TypeGenerateWeight.First);
                GenerateMotionContainer(new Vector2(GetPosXByRowId(1), GetPosYByLineId(0)), 1, TypeGenerateWeight.First);
                GenerateMotionContainer(new Vector2(GetPosXByRowId(2), GetPosYByLineId(0)), 0, TypeGenerateWeight.First);
                GenerateMotionContainer(new Vector2(GetPosXByRowId(5), GetPosYByLineId(0)), 3, TypeGenerateWeight.First);
                GenerateMotionContainer(new Vector2(GetPosXByRowId(6), GetPosYByLineId(0)), 2, TypeGenerateWeight.First);
                GenerateMotionContainer(new Vector2(GetPosXByRowId(6), GetPosYByLineId(1)), 4, TypeGenerateWeight.First);
            }
            else if (_resourceManager.IsNeedShowTutorial
                     && _resourceManager.StepTutorial == TutorialStep.RockBunch
                     && _resourceManager.LevelManager.GetIndexWordById(_resourceManager.LevelManager.CurrentWordId) == 6)
            {
                for (int i = 0; i < Value.sizeX; i++)
                {
                    GenerateMotionContainer(new Vector2(GetPosXByRowId(i), GetPosYByLineId(0)), -1, TypeGenerateWeight.First);
                }

                RenderLetterElement column2El = GetLetterByPos(new Vector2(GetPosXByRowId(2), GetPosYByLineId(0)), null);
                // Always differs from column 2's weight: weight 5 gives 4, and weight 0 gives 1.
                int extraWeight = column2El.Weight == 0 ? 1 : column2El.Weight - 1;
                GenerateMotionContainer(new Vector2(GetPosXByRowId(2), GetPosYByLineId(1)), extraWeight, TypeGenerateWeight.First);
                GenerateMotionContainer(new Vector2(GetPosXByRowId(4), GetPosYByLineId(1)), RenderLetterElement.RockWeight, TypeGenerateWeight.First);
                GenerateMotionContainer(new Vector2(GetPosXByRowId(5), GetPosYByLineId(1)), extraWeight, TypeGenerateWeight.First);

                // The rock is moved into column 5's container with AddBunch. Its old container is
                // then pooled with isNeedResetLetters false, so the rock itself stays on the field
                // inside the new bunch.
                RenderLetterElement rockEl = GetLetterByPos(new Vector2(GetPosXByRowId(4), GetPosYByLineId(1)), null);
                RenderLetterElement addEl = GetLetterByPos(new Vector2(GetPosXByRowId(5), GetPosYByLineId(1)), null);
                MotionLetterElement rockMotion = rockEl.Motion;
                addEl.Motion.AddBunch(rockEl);
                ResetMotionLetter(rockMotion, false);
            }
            else if (_resourceManager.IsNeedShowTutorial
                     && _resourceManager.StepTutorial == TutorialStep.ChestBunch
                     && _resourceManager.LevelManager.GetIndexWordById(_resourceManager.LevelManager.CurrentWordId) == 7)
            {
                for (int i = 0; i < Value.sizeX; i++)
                {
                    GenerateMotionContainer(new Vector2(GetPosXByRowId(i), GetPosYByLineId(0)), -1, TypeGenerateWeight.First);
                }

                GenerateMotionContainer(new Vector2(GetPosXByRowId(2), GetPosYByLineId(1)), RenderLetterElement.KeyWeight, TypeGenerateWeight.First);
                GenerateMotionContainer(new Vector2(GetPosXByRowId(5), GetPosYByLineId(1)), RenderLetterElement.ChestWeight, TypeGenerateWeight.First);
            }
            else
            {
                // Each start line is filled across every column with weights from the First band.
                for (int i = 0; i < currentWord.CountStartLines; i++)
                {
                    for (int j = 0; j < Value.sizeX; j++)
                    {
                        GenerateMotionContainer(new Vector2(GetPosXByRowId(j), GetPosYByLineId(i)), -1, TypeGenerateWeight.First);
                    }
                }
            }

            if (countComplexElementsInLine > 0
                &&_levelManager.GetCountAllOpenWords() > 6)
            {
                if (currentWord.CountStartLines == 3)
                {
                    GenerateCustomElements(0);
                }
                else if (currentWord.CountStartLines == 4)
                {
                    GenerateCustomElements(1);
                    GenerateCustomElements(0);
                }
            }

            // Snapshot of the highest ordinary weight after the whole fill, including tutorial
            // layouts and custom elements.
            maxWeightOnField = GetMaxWeightInField();

            Analytics.StartGame(currentWord.WordId);
            OnCreateLevel?.Invoke(currentWord);
        }

        /// <summary>
        /// Takes one free render letter and one free container, registers both on the field and
        /// binds them with InitMotionContainer before any weight is set. A weight of -1 asks
        /// GetRandomWeight, which probes neighbours through renderLettersOnField, so the letter
        /// must already be listed and placed.
        /// </summary>
        private void GenerateMotionContainer(Vector2 position, int weight = -1, TypeGenerateWeight type = TypeGenerateWeight.First)
        {
            RenderLetterElement render = GetNotActiveRenderLetter();
            render.tr.position = Vector3.zero;
            render.gameObject.SetActive(true);
            renderLettersOnField.Add(render);

            MotionLetterElement motion = GetNotActiveMotionLetter();
            motion.tr.position = position;
            motion.gameObject.SetActive(true);
            motion.InitMotionContainer(render);
            motionLettersOnField.Add(motion);
            if (weight == -1)
            {
                render.SetNewWeight(GetRandomWeight(render, currentWord, type));
            }
            else
            {
                render.SetNewWeight(weight);
            }
        }
        #endregion Generate Level

        /// <summary>
        /// Resolves a match in which target is removed and letter stays. Letter is split out of its
        /// bunch if needed, then either scored and checked against the word or, for weights of 1000
        /// and above, paid out as a chest. The method then tests for a win, plays sounds, raises
        /// OnMatchingLetter and checks whether any equal pair is left.
        /// </summary>
        public void MatchWeightLetter(RenderLetterElement letter, RenderLetterElement target)
        {
            // Once the level is finished, matches reported later change nothing.
            if (_resourceManager.Process == GameProcess.FinishLevel)
                return;

            if (letter == null || target == null) { return; }

            bool isBonusMatch = false;

            countMatchLetter++;

            // Target leaves first; DisableLetter may split target's own bunch and resolve a
            // special left alone there.
            DisableLetter(target);
            MotionLetterElement oldMotion = letter.Motion;

            // A letter in a bunch is moved into a fresh one-letter container at its current world
            // position, set moving down. The old bunch is then re-checked so members left without
            // a neighbour are split off too.
            if (letter.Motion.renderLetters.Count > 1)
            {
                oldMotion.renderLetters.Remove(letter);
                MotionLetterElement newMotion = GetNotActiveMotionLetter();
                newMotion.tr.position = letter.tr.position;
                letter.tr.SetParent(newMotion.tr, false);
                letter.tr.localPosition = Vector3.zero;
                newMotion.InitMotionContainer(letter);
                motionLettersOnField.Add(newMotion);
                newMotion.gameObject.SetActive(true);
                newMotion.tr.tag = TAG_MOVES_DOWN_LETTER;
                CheckBindLetterInBunch(oldMotion);
                oldMotion.RedrawBunchSprite();
                oldMotion.CorrectLocalPos();
                // A bunch reduced to one special member resolves it: a rock is destroyed at once,
                // and a freeze-time or cast-top letter plays its effect and fires 0.7 s later.
                if (oldMotion.renderLetters.Count == 1)
                {
                    if (oldMotion.renderLetters[0].IsRock())
                    {
                        ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.StoneDestroy);
                        particles.GetNotActiveMatchEffect().AnimStoneDestroy(this, oldMotion.renderLetters[0]);
                        ResetMotionLetter(oldMotion);
                    }
                    else if (oldMotion.renderLetters[0].IsFreezeTime())
                    {
                        RenderLetterElement lone = oldMotion.renderLetters[0];
                        particles.GetNotActiveMatchEffect().AnimFreezeTime(this, oldMotion.renderLetters[0]);
                        StartCoroutine(Helpers.ActionAfterDelay(0.7f, () =>
                        {
                            // The container may be reset or reused during the wait.
                            if (oldMotion.gameObject.activeSelf && oldMotion.renderLetters.Count == 1 && oldMotion.renderLetters[0] == lone)
                            {
                                FreezeGame(TypeActionBooster.FromMatch, oldMotion.renderLetters[0].tr.position);
                                ResetMotionLetter(oldMotion);
                            }
                        }));
                    }
                    else if (oldMotion.renderLetters[0].IsCastTop())
                    {
                        RenderLetterElement lone = oldMotion.renderLetters[0];
                        particles.GetNotActiveMatchEffect().AnimCastTop(this, oldMotion.renderLetters[0]);
                        StartCoroutine(Helpers.ActionAfterDelay(0.7f, () =>
                        {
                            if (oldMotion.gameObject.activeSelf && oldMotion.renderLetters.Count == 1 && oldMotion.renderLetters[0] == lone)
                            {
                                ResetMotionLetter(oldMotion);
                                CastTopLetter();
                            }
                        }));
                    }
                }
            }
            // This runs on both paths, so a letter that was already alone also starts moving down.
            letter.Motion.tr.tag = TAG_MOVES_DOWN_LETTER;

            // Weights have changed, so the layers are rebuilt from the base layer. The drag layers
            // are reapplied only while a drag is in progress.
            ResetPhysLayers();
            if (dragRenderLetter != null)
            {
                SetPhysLayers();
            }

            ShowCrownLetter();

            if (letter.Weight < 1000)
            {
                int currLineId = GetLineIdByPosY(letter.tr.position.y);
                if (currLineId != -1)
                {
                    currLineId = Mathf.Abs(currLineId - fieldValue.sizeY);
                    gameScore += currLineId;
                    MatchEffectController match = particles.GetNotActiveMatchEffect();
                    if (match != null)
                    {
                        match.AnimScoreEffect(this, letter, currLineId);
                    }
                    OnChangeGameScore?.Invoke(gameScore);
                }


                // Opens the first still-closed word letter whose alphabet weight equals
                // letter.WeightLocal. Only one opens per match, so a word with the same letter
                // twice needs two matches of that weight.
                bool isOpenLetter = false;
                for (int i = 0; i < currentWord.Letters.Length; i++)
                {
                    int wordLetterWeight = _resourceManager.LevelManager.CurrLevelData.GetWeightByLetterValue(currentWord.Letters[i].letterValue);
                    if (letter.WeightLocal == wordLetterWeight && !currentWord.Letters[i].isOpen)
                    {
                        currentWord.Letters[i].isOpen = true;
                        isOpenLetter = true;
                        OnOpenLetter?.Invoke(letter, currentWord.Letters[i], i);
                        break;
                    }
                }

                if (letter.Weight > maxWeightOnField)
                {
                    maxWeightOnField = letter.Weight;
                }
            }
            else
            {
                // The item path: the bonus is looked up by MatchBonusId, and only the two money
                // types pay out and animate. Any other non-None type does nothing here.
                _audioManager.PlaySoundEffect(SoundEffects.ChestOpen);
                isBonusMatch = true;
                SpecialMatchBonus bonusMatch = CustomLetterData.matchKeyChestBonus[letter.MatchBonusId];
                if (bonusMatch.type != SpecialMatchType.None)
                {
                    MatchEffectController match = particles.GetNotActiveMatchEffect();
                    switch (bonusMatch.type)
                    {
                        case SpecialMatchType.TotalMoney_1:
                            _resourceManager.TotalMoney += 1;
                            match.AnimChestOpen(this, letter, 1);
                            Analytics.AddTotalMoney(1, "game", "chest");
                            break;

                        case SpecialMatchType.TotalMoney_2:
                            _resourceManager.TotalMoney += 2;
                            match.AnimChestOpen(this, letter, 2);
                            Analytics.AddTotalMoney(2, "game", "chest");
                            break;
                    }
                }
            }

            // A win needs every word letter open; the loop stops at the first closed one. An empty
            // letter array leaves isWin true.
            bool isWin = true;
            for (int i = 0; i < currentWord.Letters.Length; i++)
            {
                isWin = currentWord.Letters[i].isOpen;
                if (!isWin)
                {
                    break;
                }
            }

            if (isWin)
            {
                // Finish money comes from stars gained over the stored best: 1, 2 or 3 extra stars
                // pay 2, 5 or 10. For example, 1 star before and 3 now pays 5, and differences
                // outside 1 to 3 leave it at 0.
                int baseScore = currentWord.Score;
                int baseStars = _levelManager.CalculationStars(_levelManager.CurrentWord, baseScore);
                int newStars = _levelManager.CalculationStars(_levelManager.CurrentWord, gameScore);
                int diffStars = newStars - baseStars;
                if (diffStars > 0)
                {
                    switch (diffStars)
                    {
                        case 1:
                            moneyAfterFinishGame = 2;
                            break;
                        case 2:
                            moneyAfterFinishGame = 5;
                            break;
                        case 3:
                            moneyAfterFinishGame = 10;
                            break;
                    }
                }

                // A stored score of 0 together with a positive score now counts as a first clear:
                // BestScore goes up by one, and word index 4 or 19 sets the rate-us flag.
                if (currentWord.Score == 0 && gameScore > 0)
                {
                    _resourceManager.BestScore++;
                    Analytics.OpenNewWord(_resourceManager.BestScore);
                    if (_levelManager.GetIndexWordById(_levelManager.CurrentWordId) == 4)
                    {
                        _resourceManager.IsNeedShowingRateUs = true;
                    }
                    if (_levelManager.GetIndexWordById(_levelManager.CurrentWordId) == 19)
                    {
                        _resourceManager.IsNeedShowingRateUs = true;
                    }
                }

                // The clone's Score still holds the previous best. Both the star comparison above
                // and the first-clear check read it; only a higher score replaces the best.
                _levelManager.CurrentWord.Score = Math.Max(currentWord.Score, gameScore);
                _levelManager.SetAvailableNextWord(currentWord.WordId);
                // Set before the process change, so the tutorial shows the double-money hint on this
                // finish.
                if (_resourceManager.IsNeedShowTutorial
                    && _resourceManager.StepTutorial == TutorialStep.PrepareDoubleMoney
                    && _levelManager.GetIndexWordById(_levelManager.CurrentWordId) == 4)
                {
                    _resourceManager.StepTutorial = TutorialStep.DoubleMoney;
                }
                // The process changes before the money is added and the level saved, and
                // OnFinishGame is raised last.
                _resourceManager.ChangeGameProcess(GameProcess.FinishLevel);
                _resourceManager.TotalMoney += moneyAfterFinishGame;
                _levelManager.SaveUserLevelToPlayerPrefs();
                Analytics.FinishGame(currentWord.WordId, gameScore, newStars);
                Analytics.AddTotalMoney(moneyAfterFinishGame, "game", "money");
                OnFinishGame?.Invoke(currentWord);


                // These tutorial steps advance after the finish event has been raised.
                if (_resourceManager.IsNeedShowTutorial
                    && _resourceManager.StepTutorial == TutorialStep.NoScoreUp
                    && _levelManager.GetIndexWordById(_levelManager.CurrentWordId) == 2)
                {
                    _resourceManager.StepTutorial = TutorialStep.Gift;
                }

                if (ResourceManager.Instance.IsNeedShowTutorial)
                {
                    if (ResourceManager.Instance.StepTutorial == TutorialStep.FreezeTimeBooster_3
                        || ResourceManager.Instance.StepTutorial == TutorialStep.PrepareFreezeTimeBooster_3)
                    {
                        ResourceManager.Instance.StepTutorial = TutorialStep.PrepareCastTopLetterBooster;
                    }
                }
            }
            else if (!isBonusMatch)
            {
                _audioManager.PlaySoundEffect(SoundEffects.LetterMatch);
            }

            OnMatchingLetter?.Invoke(letter);

            // Item letters are removed 0.8 s later rather than at once, after their chest
            // animation has started.
            if (letter.Weight >= 1000)
            {
                StartCoroutine(Helpers.ActionAfterDelay(0.8f, () =>
                {
                    DisableLetter(letter);
                }));
            }

            // Runs after every resolved match and may queue a new line for the next frame.
            CheckIssetPairLetterForMatching();
        }

        /// <summary>
        /// Splits off bunch members that no longer touch another member. Each member is probed in
        /// four directions, and a hit counts only if it is in the same container. Unattached rocks
        /// are destroyed, freeze-time and cast-top letters get their own container and fire after
        /// 0.7 s, and any other letter gets its own container moving down. A container left empty
        /// is pooled.
        /// </summary>
        private void CheckBindLetterInBunch(MotionLetterElement motion)
        {
            if (motion.renderLetters.Count > 1)
            {
                // Members are collected first and removed afterwards, because removing while the
                // loop indexes renderLetters would skip the next member.
                List<RenderLetterElement> unBindRenderLetters = new List<RenderLetterElement>();
                for (int i = 0; i < motion.renderLetters.Count; i++)
                {
                    RenderLetterElement checkEl = motion.renderLetters[i];
                    RenderLetterElement upEl = GetIntersectOtherLetter(checkEl, 0.2f, -0.1f, 0.2f, 0.4f, false);
                    if (upEl != null && !motion.renderLetters.Contains(upEl))
                    {
                        upEl = null;
                    }

                    RenderLetterElement leftEl = GetIntersectOtherLetter(checkEl, 0.4f, 0.2f, -0.1f, 0.2f, false);
                    if (leftEl != null && !motion.renderLetters.Contains(leftEl))
                    {
                        leftEl = null;
                    }
                    RenderLetterElement rightEl = GetIntersectOtherLetter(checkEl, -0.1f, 0.2f, 0.4f, 0.2f, false);
                    if (rightEl != null && !motion.renderLetters.Contains(rightEl))
                    {
                        rightEl = null;
                    }
                    RenderLetterElement downEl = GetIntersectOtherLetter(checkEl, 0.2f, 0.4f, 0.2f, -0.1f, false);
                    if (downEl != null && !motion.renderLetters.Contains(downEl))
                    {
                        downEl = null;
                    }

                    if (leftEl == null && upEl == null && downEl == null && rightEl == null)
                    {
                        unBindRenderLetters.Add(checkEl);
                    }
                }

                for (int i = 0; i < unBindRenderLetters.Count; i++)
                {
                    if (motion.renderLetters.Contains(unBindRenderLetters[i]))
                    {
                        motion.renderLetters.Remove(unBindRenderLetters[i]);
                        if (unBindRenderLetters[i].IsRock())
                        {
                            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.StoneDestroy);
                            if (dragRenderLetter == unBindRenderLetters[i])
                            {
                                dragRenderLetter = null;
                            }
                            particles.GetNotActiveMatchEffect().AnimStoneDestroy(this, unBindRenderLetters[i]);
                            // The rock goes straight back to the pool; unlike the other cases it
                            // gets no container of its own.
                            ResetRenderLetter(unBindRenderLetters[i]);
                        }
                        else if (unBindRenderLetters[i].IsFreezeTime())
                        {
                            if (dragRenderLetter == unBindRenderLetters[i])
                            {
                                dragRenderLetter = null;
                            }

                            MotionLetterElement newMotion = GetNotActiveMotionLetter();
                            newMotion.tr.position = unBindRenderLetters[i].tr.position;
                            unBindRenderLetters[i].tr.SetParent(newMotion.tr, false);
                            unBindRenderLetters[i].tr.localPosition = Vector3.zero;
                            newMotion.InitMotionContainer(unBindRenderLetters[i]);
                            motionLettersOnField.Add(newMotion);
                            newMotion.gameObject.SetActive(true);
                            newMotion.SetTag(TAG_MOVES_DOWN_LETTER);

                            particles.GetNotActiveMatchEffect().AnimFreezeTime(this, unBindRenderLetters[i]);
                            StartCoroutine(Helpers.ActionAfterDelay(0.7f, () =>
                            {
                                // newMotion is pooled, so the only check is that it is still
                                // active when the delay ends. Otherwise a warning is logged and no
                                // freeze or cast happens.
                                if (newMotion != null && newMotion.gameObject.activeSelf)
                                {
                                    FreezeGame(TypeActionBooster.FromMatch, newMotion.renderLetters[0].tr.position);
                                    ResetMotionLetter(newMotion);
                                }
                                else
                                {
                                    Debug.LogWarning("Reset motion null or not active");
                                }
                            }));
                        }
                        else if (unBindRenderLetters[i].IsCastTop())
                        {
                            if (dragRenderLetter == unBindRenderLetters[i])
                            {
                                dragRenderLetter = null;
                            }
                            particles.GetNotActiveMatchEffect().AnimCastTop(this, unBindRenderLetters[i]);
                            MotionLetterElement newMotion = GetNotActiveMotionLetter();
                            newMotion.tr.position = unBindRenderLetters[i].tr.position;
                            unBindRenderLetters[i].tr.SetParent(newMotion.tr, false);
                            unBindRenderLetters[i].tr.localPosition = Vector3.zero;
                            newMotion.InitMotionContainer(unBindRenderLetters[i]);
                            motionLettersOnField.Add(newMotion);
                            newMotion.gameObject.SetActive(true);
                            newMotion.SetTag(TAG_MOVES_DOWN_LETTER);
                            
                            StartCoroutine(Helpers.ActionAfterDelay(0.7f, () =>
                            {
                                if (newMotion != null && newMotion.gameObject.activeSelf)
                                {
                                    ResetMotionLetter(newMotion);
                                    CastTopLetter();
                                }
                                else
                                {
                                    Debug.LogWarning("Reset motion null or not active");
                                }
                            }));
                        }
                        else
                        {
                            MotionLetterElement newMotion = GetNotActiveMotionLetter();
                            newMotion.tr.position = unBindRenderLetters[i].tr.position;
                            unBindRenderLetters[i].tr.SetParent(newMotion.tr, false);
                            unBindRenderLetters[i].tr.localPosition = Vector3.zero;
                            newMotion.InitMotionContainer(unBindRenderLetters[i]);
                            motionLettersOnField.Add(newMotion);
                            newMotion.gameObject.SetActive(true);
                            newMotion.SetTag(TAG_MOVES_DOWN_LETTER);
                        }
                    }
                }

                // Every member can be split off, for example a two-letter bunch whose letters no
                // longer touch, leaving the container empty.
                if (motion.renderLetters.Count == 0)
                {
                    ResetMotionLetter(motion);
                }
            }
        }

        /// <summary>
        /// Starts or restarts a freeze. The counter returns to 0, so a second freeze during one
        /// lasts a full 20 s from the new call.
        /// </summary>
        public void FreezeGame(TypeActionBooster type, Vector2 startPosition)
        {
            _audioManager.PlaySoundEffect(SoundEffects.Freeze);

            isFreezeGame = true;
            currFreezeTime = 0f;

            OnFreezeGame?.Invoke(type, startPosition);
        }

        /// <summary>
        /// For each column, collects the ordinary letters at that x, sorts them by ascending y and
        /// picks one adjacent pair. The member with the lower or equal weight is animated to the
        /// other's weight, so the pair ends up equal. Column animations are staggered by 0.2 to 0.4
        /// s each, and one tween after the last stagger commits all weights and re-runs the pair
        /// check.
        /// </summary>
        public void CastTopLetter()
        {
            isUsedCastTopLetter = true;
            float delayedTime = 0.2f;
            List<CastTopDelayed> listDelayed = new List<CastTopDelayed>();
            for(int i = 0; i < Value.sizeX; i++)
            {
                float xPos = GetPosXByRowId(i);
                List<RenderLetterElement> columnLetters = new List<RenderLetterElement>();
                for (int j = 0; j < renderLettersOnField.Count; j++)
                {
                    // A letter belongs to a column when Helpers.Compare2Float matches its x with
                    // the column's cell centre.
                    if (Helpers.Compare2Float(renderLettersOnField[j].tr.position.x, xPos)
                        && renderLettersOnField[j].Weight < 1000)
                    {
                        columnLetters.Add(renderLettersOnField[j]);
                    }
                }

                if (columnLetters.Count > 1)
                {
                    columnLetters.Sort((x, y) =>
                    {
                        if (x.tr.position.y > y.tr.position.y)
                        {
                            return 1;
                        }
                        else if (x.tr.position.y < y.tr.position.y)
                        {
                            return -1;
                        }
                        else
                        {
                            return 0;
                        }
                    });

                    // The int overload of Random.Range excludes its upper bound and returns min
                    // when both bounds are equal. So 2 or 3 letters always give index 1, and 5
                    // letters give 1, 2 or 3.
                    int rndNext = UnityEngine.Random.Range(1, columnLetters.Count - 1);
                    var letter = columnLetters[rndNext];
                    var letterUp = columnLetters[rndNext - 1];

                    if (letter.Weight < 1000 && letterUp.Weight < 1000)
                    {
                        if (letter.Weight < letterUp.Weight)
                        {
                            listDelayed.Add(new CastTopDelayed(letter, letterUp.Weight));
                            letter.AnimCastTopBooster(delayedTime, letterUp.Weight);
                        }
                        else
                        {
                            listDelayed.Add(new CastTopDelayed(letterUp, letter.Weight));
                            letterUp.AnimCastTopBooster(delayedTime, letter.Weight);
                        }
                        // Only columns that produced a pair push the delay on, so the commit time
                        // tracks the last animation.
                        delayedTime += UnityEngine.Random.Range(0.2f, 0.4f);
                    }
                }
            }

            // Weights are committed only after every staggered animation has had time to start.
            // Letters that were deactivated in the meantime are skipped. isUsedCastTopLetter stays
            // true until this call runs, and the pair check waits for it, so the new pairs count.
            DOVirtual.DelayedCall(delayedTime, () =>
            {
                if (listDelayed.Count > 0)
                {
                    for (int i = 0; i < listDelayed.Count; i++)
                    {
                        if (listDelayed[i].letter != null && listDelayed[i].letter.gameObject.activeSelf)
                        {
                            listDelayed[i].letter.SetNewWeight(listDelayed[i].newWeight);
                        }
                    }
                }
                isUsedCastTopLetter = false;
                CheckIssetPairLetterForMatching();
            });
        }

        void GenerateNewLineLetters(bool isEmptyMatch = false)
        {
            countGenLines++;
            for (int i = 0; i < Value.sizeX; i++)
            {
                GenerateMotionContainer(new Vector2(GetPosXByRowId(i), GetPosYByLineId(-1)), -1, TypeGenerateWeight.InGame);
            }

            // Line -1's y selects only the letters just created as candidates for custom elements.
            GenerateCustomElements(-1);

            for (int i = 0; i < motionLettersOnField.Count; i++)
            {
                if (motionLettersOnField[i].tag.Equals(TAG_STATIC_LETTER))
                {
                    motionLettersOnField[i].tag = TAG_MOVES_UP_LETTER;
                }
            }

            StartCoroutine(MoveUpLetters());
            _resourceManager.Audio.PlaySoundEffect(SoundEffects.NewLineLetters);
            ShowCrownLetter();
            OnGenerateNewLine?.Invoke();
        }

        /// <summary>
        /// Moves the moving-up containers in fixed steps: each FixedUpdate adds fixedDeltaTime *
        /// 1.1 to y until 0.78 s of step has built up. With fixedDeltaTime 0.02 that is 36 steps of
        /// 0.022, about 0.79 in total. Containers still tagged moving-up at the end get
        /// MoveUpCompleted.
        /// </summary>
        IEnumerator MoveUpLetters()
        {
            float time = 0f;

            float duration = 0.78f;
            while (time < duration)
            {
                yield return new WaitForFixedUpdate();
                float delt = Time.fixedDeltaTime * 1.1f;
                UpdateMoveUpPos(delt);
                time += delt;
            }

            for (int i = 0; i < motionLettersOnField.Count; i++)
            {
                if (motionLettersOnField[i].tag.Equals(TAG_MOVES_UP_LETTER))
                {
                    motionLettersOnField[i].MoveUpCompleted();
                }
            }
        }

        void UpdateMoveUpPos(float deltaPosY)
        {
            for (int j = 0; j < motionLettersOnField.Count; j++)
            {
                if (motionLettersOnField[j].tag.Equals(TAG_STATIC_LETTER))
                {
                    int lineId = GetLineIdByPosY(motionLettersOnField[j].tr.position.y);
                    if (lineId == 0)
                    {
                        int countFreeLetters = 0;
                        for (int k = 0; k < motionLettersOnField[j].renderLetters.Count; k++)
                        {
                            RenderLetterElement checkEl = motionLettersOnField[j].renderLetters[k];
                            RenderLetterElement upEl = GetIntersectOtherLetter(checkEl, 0.2f, -0.1f, 0.2f, 0.4f, false);
                            if (upEl != null && motionLettersOnField[j].renderLetters.Contains(upEl))
                            {
                                countFreeLetters++;
                            }
                            else if (upEl == null)
                            {
                                countFreeLetters++;
                            }
                        }
                        if (countFreeLetters != motionLettersOnField[j].renderLetters.Count)
                        {
                            motionLettersOnField[j].tag = TAG_MOVES_UP_LETTER;
                        }
                    }
                    else
                    {
                        motionLettersOnField[j].tag = TAG_MOVES_UP_LETTER;
                    }
                }

                if (motionLettersOnField[j].tag.Equals(TAG_MOVES_UP_LETTER))
                {
                    Vector2 tmpPos = motionLettersOnField[j].tr.position;
                    tmpPos.y += deltaPosY;
                    motionLettersOnField[j].tr.position = tmpPos;
                }
            }
        }

        /// <summary>
        /// Adds specials to one line using a single random draw, randNum. Below 0.1, once more than
        /// six words are open, one random slot becomes a chest or a key. From 0.1 up it makes
        /// countComplexElementsInLine bunch attempts, and the same randNum decides whether the
        /// bunch gets a rock (0.1 to 0.35), freeze time (0.38 to 0.385) or cast-top (0.385 to
        /// 0.39). The last two also need their booster to be open.
        /// </summary>
        private void GenerateCustomElements(int lineId)
        {
            float randNum = UnityEngine.Random.Range(0f, 1f);
            float yPos = GetPosYByLineId(lineId);
            RenderLetterElement[] lineLetters = new RenderLetterElement[Value.sizeX];
            int countEl = 0;
            // Collects at most sizeX letters whose y matches the line per Mathf.Approximately. If
            // none match, the method returns without drawing anything further.
            for (int i = 0; i < renderLettersOnField.Count; i++)
            {
                if (countEl < lineLetters.Length)
                {

                    if (Mathf.Approximately(renderLettersOnField[i].tr.position.y, yPos))
                    {
                        lineLetters[countEl] = renderLettersOnField[i];
                        countEl++;
                    }
                }
            }
            if (countEl == 0)
            {
                return;
            }

            if (randNum >= 0f && randNum < 0.1f)
            {
                //проверка чтобы не созадавть скрытые сундуки в начале игры
                if(_levelManager.GetCountAllOpenWords() > 6)
                {
                    // The index covers all of lineLetters, including slots that were never filled when
                    // fewer than sizeX letters share this y.
                    int rndEl = UnityEngine.Random.Range(0, lineLetters.Length);
                    RenderLetterElement elementCustom = lineLetters[rndEl];
                    //Если сундуков больше ключей, то выпадит ключ, если наоборот, то сундук

                    int countChest = 0;
                    int countKeyChest = 0;
                    for (int i = 0; i < renderLettersOnField.Count; i++)
                    {
                        if (renderLettersOnField[i].IsChest())
                        {
                            countChest++;
                        }
                        if (renderLettersOnField[i].IsKeyChest())
                        {
                            countKeyChest++;
                        }
                    }

                    // Keeps chests and keys balanced: 1 chest and 1 key gives another chest, while
                    // 2 chests and 1 key gives a key.
                    if(countChest <= countKeyChest)
                    {
                        elementCustom.SetNewWeight(RenderLetterElement.ChestWeight);
                    }
                    else
                    {
                        elementCustom.SetNewWeight(RenderLetterElement.KeyWeight);
                    }
                }
            }
            else if (randNum >= 0.1f && randNum < 1f)
            {
                for (int i = 0; i < countComplexElementsInLine; i++)
                {
                    int rndEl = UnityEngine.Random.Range(0, lineLetters.Length);
                    RenderLetterElement elementCustom = lineLetters[rndEl];
                    // Only a lone letter can start a bunch. Picking one already in a bunch uses up
                    // the attempt.
                    if (elementCustom.Motion.renderLetters.Count < 2)
                    {
                        // Tries up to three probe sides, starting from a random one and cycling,
                        // so a start of 2 tries 2, 0, 1. Side 0 reaches towards larger x, side 1
                        // towards smaller x and side 2 towards larger y. A neighbour qualifies
                        // only if its weight differs, its container is neither dragged nor moving
                        // down, and it is not already in the bunch.
                        int side = UnityEngine.Random.Range(0, 3);
                        RenderLetterElement renderEl = null;
                        for (int j = 0; j < 3; j++)
                        {
                            switch (side)
                            {
                                case 0:
                                    renderEl = GetIntersectOtherLetter(elementCustom, 0.4f, 0.2f, -0.1f, 0.2f);
                                    break;
                                case 1:
                                    renderEl = GetIntersectOtherLetter(elementCustom, -0.1f, 0.2f, 0.4f, 0.2f);
                                    break;
                                case 2:
                                    renderEl = GetIntersectOtherLetter(elementCustom, 0.2f, 0.4f, 0.2f, -0.1f);
                                    break;
                            }
                            if (renderEl != null
                                && !renderEl.IsEqualWeight(elementCustom.Weight)
                                && !renderEl.Motion.tr.tag.Equals(TAG_DRAG_LETTER)
                                && !renderEl.Motion.tr.tag.Equals(TAG_MOVES_DOWN_LETTER) 
                                && !elementCustom.Motion.renderLetters.Contains(renderEl))
                            {
                                break;
                            }
                            else
                            {
                                renderEl = null;
                                side++;
                                if (side > 2)
                                {
                                    side = 0;
                                }
                            }
                        }

                        if (renderEl != null)
                        {
                            // A lone neighbour joins elementCustom's container, and its emptied
                            // container is pooled without resetting the neighbour. The special
                            // weight goes on elementCustom, and only when the neighbour is an
                            // ordinary weight that is not already that special.
                            if (renderEl.Motion.renderLetters.Count == 1)
                            {
                                MotionLetterElement oldMotion = renderEl.Motion;
                                elementCustom.Motion.AddBunch(renderEl);
                                ResetMotionLetter(oldMotion, false);
                                if (renderEl.Weight < 1000)
                                {
                                    if (randNum >= 0.1f && randNum < 0.35f
                                        && !renderEl.IsEqualWeight(RenderLetterElement.RockWeight))
                                    {
                                        elementCustom.SetNewWeight(RenderLetterElement.RockWeight);
                                    }
                                    // These bands are each 0.005 wide, so about one draw in two
                                    // hundred reaches each of them.
                                    if (randNum >= 0.38f && randNum < 0.385f 
                                        && _resourceManager.BFreezeTime.IsOpen() 
                                        && !renderEl.IsEqualWeight(RenderLetterElement.FreezeTimeWeight))
                                    {
                                        elementCustom.SetNewWeight(RenderLetterElement.FreezeTimeWeight);
                                    }
                                    if (randNum >= 0.385f && randNum < 0.390f 
                                        && _resourceManager.BCastTopLetter.IsOpen()
                                        && !renderEl.IsEqualWeight(RenderLetterElement.CastTopWeight))
                                    {
                                        elementCustom.SetNewWeight(RenderLetterElement.CastTopWeight);
                                    }
                                }
                            }
                            else if (renderEl.Motion.renderLetters.Count == 2)
                            {
                                MotionLetterElement oldMotion = elementCustom.Motion;
                                renderEl.Motion.AddBunch(elementCustom);
                                ResetMotionLetter(oldMotion, false);
                                bool isSpecialLetter = false;
                                for (int k = 0; k < renderEl.Motion.renderLetters.Count; k++)
                                {
                                    var memberEl = renderEl.Motion.renderLetters[k];
                                    if (memberEl.IsRock() || memberEl.IsFreezeTime() || memberEl.IsCastTop() || memberEl.IsKeyChest() || memberEl.IsChest())
                                    {
                                        isSpecialLetter = true;
                                    }
                                }

                                if (randNum >= 0.1f && randNum < 0.35f
                                        && !isSpecialLetter)
                                {
                                    elementCustom.SetNewWeight(RenderLetterElement.RockWeight);
                                }
                                if (randNum >= 0.38f && randNum < 0.385f
                                    && _resourceManager.BFreezeTime.IsOpen()
                                    && !isSpecialLetter)
                                {
                                    elementCustom.SetNewWeight(RenderLetterElement.FreezeTimeWeight);
                                }
                                if (randNum >= 0.385f && randNum < 0.390f 
                                    && _resourceManager.BCastTopLetter.IsOpen()
                                    && !isSpecialLetter)
                                {
                                    elementCustom.SetNewWeight(RenderLetterElement.CastTopWeight);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Searches for two on-field letters of the same weight under 1000, stopping after the
        /// first letter that has a partner. An empty field or a single letter finds no pair, so the
        /// rise timer restarts and a line is generated on the next frame.
        /// </summary>
        private void CheckIssetPairLetterForMatching()
        {
            bool hasPair = false;

            int j = 0;
            do
            {
                for (int i = 0; i < renderLettersOnField.Count; i++)
                {
                    if (i != j && renderLettersOnField[i].Weight < 1000 && renderLettersOnField[i].Weight == renderLettersOnField[j].Weight)
                    {
                        hasPair = true;
                    }
                }

                j++;
            } while (j < renderLettersOnField.Count && !hasPair);
            

            if (!hasPair)
            {
                currUpLineTime = 0f;
                StartCoroutine(GenNewLineLettersInNextFrame());
            }
        }

        /// <summary>
        /// Waits one frame, then adds the line outside the current match handling.
        /// </summary>
        private IEnumerator GenNewLineLettersInNextFrame()
        {
            yield return null;
            GenerateNewLineLetters(true);
        }

        /// <summary>
        /// Crowns every ordinary letter that ties for the highest weight; item weights of 1000 and
        /// above never get one. Since the maximum starts at 0, a field whose ordinary letters all
        /// weigh 0 crowns all of them.
        /// </summary>
        void ShowCrownLetter()
        {
            int maxNum = GetMaxWeightInField();
            for (int i = 0; i < renderLettersOnField.Count; i++)
            {
                if (renderLettersOnField[i].Weight >= 1000)
                {
                    renderLettersOnField[i].SetActiveCrown(false);
                }
                else if (renderLettersOnField[i].Weight == maxNum)
                {
                    renderLettersOnField[i].SetActiveCrown(true);
                }
                else
                {
                    renderLettersOnField[i].SetActiveCrown(false);
                }
            }
        }

        /// <summary>
        /// Picks a new letter weight from StartGenNum up to a bound set by type, striking out
        /// neighbours' weights and favouring a middle band. First uses the word's minimum letter
        /// weight from the level manager, InGame uses the field maximum, and AfterContinue uses
        /// maxWeightOnField.
        /// </summary>
        private int GetRandomWeight(RenderLetterElement letter, Word word, TypeGenerateWeight type = TypeGenerateWeight.InGame)
        {
            int maxNum = word.StartGenNum;
            if (type == TypeGenerateWeight.First)
            {
                maxNum = _levelManager.GetMinWeightLetter(word, null);
                if (maxNum == int.MaxValue)
                {
                    maxNum = word.StartGenNum;
                }
            }
            else if (type == TypeGenerateWeight.InGame)
            {
                maxNum = GetMaxWeightInField() + 1;
                // Example with StartGenNum 2: a field maximum of 6 gives 7 and then 6, because 6
                // exceeds 2. A maximum of 2 keeps 3.
                if (maxNum - 1 > word.StartGenNum)
                {
                    maxNum--;
                }
            }
            else if (type == TypeGenerateWeight.AfterContinue)
            {
                maxNum = maxWeightOnField;
            }

            // This default is returned only when every candidate has been struck out.
            int result = word.StartGenNum;
            // Candidates run from StartGenNum upward and exclude the bound: StartGenNum 2 with
            // bound 6 gives 2, 3, 4 and 5, and an equal bound gives just StartGenNum. A negative
            // count gets the alphabet length added, so -2 with 26 letters becomes 24.
            int totalNum = maxNum == word.StartGenNum ? 1 : maxNum - word.StartGenNum;
            if (totalNum < 0)
            {
                totalNum = _levelManager.CurrLevelData.Alphabet.Length + totalNum;
            }

            int[] randList = new int[totalNum];
            int weight = word.StartGenNum;
            for (int i = 0; i < randList.Length; i++)
            {
                randList[i] = weight;
                weight++;
            }

            //отбрасываем соседние буквы, что одновременно с этим не слипнуться
            int resLengthVal = randList.Length;
            // Neighbours are struck only with three or more candidates. The probes reach towards
            // larger x, larger y and smaller x, and each strikes at most one slot. A weight shared
            // by two neighbours is struck once, because its slot already holds -1. With exactly
            // three candidates all of them can go, which leaves the default.
            if (resLengthVal > 2)
            {
                RenderLetterElement leftEl = GetIntersectOtherLetter(letter, 0.4f, 0.2f, -0.1f, 0.2f);
                RenderLetterElement upEl = GetIntersectOtherLetter(letter, 0.2f, 0.4f, 0.2f, -0.1f);
                RenderLetterElement rightEl = GetIntersectOtherLetter(letter, -0.1f, 0.2f, 0.4f, 0.2f);
                if (leftEl != null)
                {
                    int leftIndex = Array.IndexOf(randList, leftEl.Weight);
                    if (leftIndex != -1)
                    {
                        randList[leftIndex] = -1;
                        resLengthVal--;
                    }
                }

                if (upEl != null)
                {
                    int upIndex = Array.IndexOf(randList, upEl.Weight);
                    if (upIndex != -1)
                    {
                        randList[upIndex] = -1;
                        resLengthVal--;
                    }
                }

                if (rightEl != null)
                {
                    int rightIndex = Array.IndexOf(randList, rightEl.Weight);
                    if (rightIndex != -1)
                    {
                        randList[rightIndex] = -1;
                        resLengthVal--;
                    }
                }
            }

            if (resLengthVal > 0)
            {
                int[] newList = new int[resLengthVal];
                int newIndex = 0;
                for (int i = 0; i < randList.Length; i++)
                {
                    if (randList[i] != -1)
                    {
                        newList[newIndex] = randList[i];
                        newIndex++;
                    }
                }

                //Диапазон из 100 чисел
                List<int> randResult = new List<int>();
                for (int i = 0; i < newList.Length; i++)
                {
                    // scaledIndex places index i on a 0 to 100 scale through
                    // Helpers.ToAnotherSystemValue, and the failure count picks which band of that
                    // scale is favoured.
                    float scaledIndex = Helpers.ToAnotherSystemValue(i, 0f, newList.Length - 1, 0f, 100f);
                    int countRepeatsRand = 1;
                    // After a continue no band is favoured and every candidate is equally likely.
                    // The band reads currentWord's failures rather than the word argument.
                    if (type != TypeGenerateWeight.AfterContinue)
                    {
                        if (currentWord.FailedAttemptsCount == 0)
                        {
                            // With no failed attempts the favoured band is [20, 50).
                            if (scaledIndex >= 20f && scaledIndex < 50f)
                            {
                                countRepeatsRand = 5;
                            }
                        }
                        else if (currentWord.FailedAttemptsCount == 1)
                        {
                            if (scaledIndex >= 21f && scaledIndex < 51f)
                            {
                                countRepeatsRand = 5;
                            }
                        }
                        else if (currentWord.FailedAttemptsCount == 2)
                        {
                            if (scaledIndex >= 22f && scaledIndex < 52f)
                            {
                                countRepeatsRand = 5;
                            }
                        }
                        else if (currentWord.FailedAttemptsCount == 3)
                        {
                            if (scaledIndex >= 23f && scaledIndex < 53f)
                            {
                                countRepeatsRand = 5;
                            }
                        }
                        else if (currentWord.FailedAttemptsCount == 4)
                        {
                            if (scaledIndex >= 30f && scaledIndex < 60f)
                            {
                                countRepeatsRand = 5;
                            }
                        }
                        else
                        {
                            if (scaledIndex >= 20f && scaledIndex < 50f)
                            {
                                countRepeatsRand = 3;
                            }
                        }
                    }

                    // A favoured candidate is added 5 times, or 3 times after five or more
                    // failures, and any other once. With one favoured entry among four candidates,
                    // it is drawn 5 times in 8.
                    for (int j = 0; j < countRepeatsRand; j++)
                    {
                        randResult.Add(newList[i]);
                    }
                }

                result = randResult[UnityEngine.Random.Range(0, randResult.Count)];
            }

            return result;
        }


        /// <summary>
        /// Returns the first inactive pooled letter in pool order, or null when every slot is
        /// active. Callers here use the result directly, so the number of letters in play must stay
        /// within the pool size set in Init.
        /// </summary>
        public RenderLetterElement GetNotActiveRenderLetter()
        {
            RenderLetterElement el = null;
            for (int i = 0; i < allRenderLetters.Length; i++)
            {
                if (!allRenderLetters[i].gameObject.activeSelf)
                {
                    el = allRenderLetters[i];
                    break;
                }
            }
            return el;
        }

        /// <summary>
        /// Same rule for containers: first inactive slot in pool order, or null when the pool is
        /// exhausted.
        /// </summary>
        public MotionLetterElement GetNotActiveMotionLetter()
        {
            MotionLetterElement el = null;
            for (int i = 0; i < allMotionLetters.Length; i++)
            {
                if (!allMotionLetters[i].gameObject.activeSelf)
                {
                    el = allMotionLetters[i];
                    break;
                }
            }
            return el;
        }

        /// <summary>
        /// Removes one letter from play. A lone letter takes its container back to the pool with
        /// it. A bunch member is pulled out alone, and the rest of the bunch is re-checked for
        /// members that lost contact, redrawn and laid out again, with a single special member left
        /// over resolved as in MatchWeightLetter.
        /// </summary>
        public void DisableLetter(RenderLetterElement letter)
        {
            // Cleared first, so OnDrag stops driving a letter that is going back to the pool.
            if (dragRenderLetter == letter)
            {
                dragRenderLetter = null;
            }

            MotionLetterElement motion = letter.Motion;

            if (motion.renderLetters.Count > 1)
            {
                motion.renderLetters.Remove(letter);
                ResetRenderLetter(letter);
                CheckBindLetterInBunch(motion);
                motion.RedrawBunchSprite();
                motion.CorrectLocalPos();
                if (motion.renderLetters.Count == 1)
                {
                    if (motion.renderLetters[0].IsRock())
                    {
                        ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.StoneDestroy);
                        if (dragRenderLetter == motion.renderLetters[0])
                        {
                            dragRenderLetter = null;
                        }
                        particles.GetNotActiveMatchEffect().AnimStoneDestroy(this, motion.renderLetters[0]);
                        ResetMotionLetter(motion);
                    }
                    else if (motion.renderLetters[0].IsFreezeTime())
                    {
                        if (dragRenderLetter == motion.renderLetters[0])
                        {
                            dragRenderLetter = null;
                        }

                        RenderLetterElement lone = motion.renderLetters[0];
                        particles.GetNotActiveMatchEffect().AnimFreezeTime(this, motion.renderLetters[0]);
                        StartCoroutine(Helpers.ActionAfterDelay(0.7f, () =>
                        {
                            // The container may be reset or reused during the wait.
                            if (motion.gameObject.activeSelf && motion.renderLetters.Count == 1 && motion.renderLetters[0] == lone)
                            {
                                FreezeGame(TypeActionBooster.FromMatch, motion.renderLetters[0].tr.position);
                                ResetMotionLetter(motion);
                            }
                        }));
                    }
                    else if (motion.renderLetters[0].IsCastTop())
                    {
                        if (dragRenderLetter == motion.renderLetters[0])
                        {
                            dragRenderLetter = null;
                        }

                        RenderLetterElement lone = motion.renderLetters[0];
                        particles.GetNotActiveMatchEffect().AnimCastTop(this, motion.renderLetters[0]);
                        StartCoroutine(Helpers.ActionAfterDelay(0.7f, () =>
                        {
                            if (motion.gameObject.activeSelf && motion.renderLetters.Count == 1 && motion.renderLetters[0] == lone)
                            {
                                ResetMotionLetter(motion);
                                CastTopLetter();
                            }
                        }));
                    }
                }
            }
            else
            {
                ResetMotionLetter(motion);
            }
        }

        /// <summary>
        /// Returns a letter to the pool. Deactivation is what GetNotActiveRenderLetter treats as
        /// free, and a letter already off the field list is simply not found by Remove.
        /// </summary>
        void ResetRenderLetter(RenderLetterElement render)
        {
            render.Reset();
            renderLettersOnField.Remove(render);
            render.gameObject.SetActive(false);
        }

        /// <summary>
        /// With isNeedResetLetters false the members stay on the field. This is used after AddBunch
        /// has moved a letter out of the container being pooled.
        /// </summary>
        void ResetMotionLetter(MotionLetterElement motion, bool isNeedResetLetters = true)
        {
            if (isNeedResetLetters
                && motion.renderLetters != null
                && motion.renderLetters.Count > 0)
            {
                for (int i = 0; i < motion.renderLetters.Count; i++)
                {
                    ResetRenderLetter(motion.renderLetters[i]);
                }
            }

            motion.Reset();
            motionLettersOnField.Remove(motion);
            motion.gameObject.SetActive(false);
        }

        /// <summary>
        /// Highest weight below 1000, starting from 0, so an empty field or one holding only items
        /// returns 0.
        /// </summary>
        public int GetMaxWeightInField()
        {
            int maxNum = 0;
            for (int i = 0; i < renderLettersOnField.Count; i++)
            {
                if (renderLettersOnField[i].Weight >= 1000)
                {
                    continue;
                }

                if (renderLettersOnField[i].Weight > maxNum)
                {
                    maxNum = renderLettersOnField[i].Weight;
                }
            }

            return maxNum;
        }

        /// <summary>
        /// A global weight of 0 or below gives white. Otherwise the colour comes from the alphabet
        /// entry at weightLocal, which must be a valid alphabet index.
        /// </summary>
        public Color32 GetColorByWeight(int weightGlobal, int weightLocal)
        {
            if (weightGlobal - 1 < 0)
            {
                return Color.white;
            }
            return _levelManager.CurrLevelData.Alphabet[weightLocal].color;
        }

        /// <summary>
        /// Ends the drag on every container still tagged as dragged, not only the current one.
        /// </summary>
        public void ResetDragTag()
        {
            for (int i = 0; i < motionLettersOnField.Count; i++)
            {
                if (motionLettersOnField[i].tr.tag.Equals(TAG_DRAG_LETTER))
                {
                    motionLettersOnField[i].EndDrag();
                }
            }
        }

        /// <summary>
        /// Moves the dragged bunch and every equal-weight field letter onto shared layers. For
        /// example, a bunch with weights 3, 5 and 3 maps 3 to layer 10 and 5 to 11, so both 3s and
        /// every field letter equal to 3 go to layer 10. It returns early when no drag is active or
        /// the field list does not exist.
        /// </summary>
        void SetPhysLayers()
        {
            if (dragRenderLetter == null
                || dragRenderLetter.Motion == null
                || dragRenderLetter.Motion.renderLetters == null)
            {
                return;
            }

            if (renderLettersOnField == null)
            {
                return;
            }
            if (physLayerDict == null)
            {
                physLayerDict = new Dictionary<int, int>();
            }
            else
            {
                physLayerDict.Clear();
            }


            // Each distinct weight in the dragged bunch gets its own physics layer, numbered from
            // 10 upward. Field letters of the same weight share that layer. ResetPhysLayers puts
            // every letter back on layer 9.
            int nextPhysLayer = 10;
            for (int i = 0; i < dragRenderLetter.Motion.renderLetters.Count; i++)
            {
                if (!physLayerDict.ContainsKey(dragRenderLetter.Motion.renderLetters[i].Weight))
                {
                    physLayerDict.Add(dragRenderLetter.Motion.renderLetters[i].Weight, nextPhysLayer);
                    nextPhysLayer++;
                }
            }

            for (int i = 0; i < dragRenderLetter.Motion.renderLetters.Count; i++)
            {
                dragRenderLetter.Motion.renderLetters[i].colliderGameObject.layer = physLayerDict[dragRenderLetter.Motion.renderLetters[i].Weight];
            }

            foreach (KeyValuePair<int, int> pair in physLayerDict)
            {
                for (int i = 0; i < renderLettersOnField.Count; i++)
                {
                    if (renderLettersOnField[i].IsEqualWeight(pair.Key))
                    {
                        renderLettersOnField[i].colliderGameObject.layer = pair.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Only forwards the container to OnSetStaticPos listeners.
        /// </summary>
        public void SetStatic(MotionLetterElement motion)
        {
            OnSetStaticPos?.Invoke(motion);
        }

        /// <summary>
        /// Highest y among letters in static containers, starting from 0. It never returns less
        /// than 0, and a board with nothing static gives 0.
        /// </summary>
        public float GetMaxHeight()
        {
            float maxHeight = 0f;
            for (int i = 0; i < renderLettersOnField.Count; i++)
            {
                if (renderLettersOnField[i].tr.position.y > maxHeight
                    && renderLettersOnField[i].Motion.tag.Equals(TAG_STATIC_LETTER))
                {
                    maxHeight = renderLettersOnField[i].tr.position.y;
                }
            }
            return maxHeight;
        }

        #region TouchInputMethods
        /// <summary>
        /// Runs only while the game is Active. The touch is projected to the field's depth, and
        /// colliders within 0.32 on dragLayerMask are gathered, with the nearest in x and y
        /// winning. The first hit is taken without a height check; a nearer hit replaces it only if
        /// its letter's y is at least startPosY - 0.1, otherwise the choice becomes null. A nearer
        /// collider without ColliderLetter leaves the earlier choice.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData)
        {
            if (_resourceManager.Process != GameProcess.Active)
            {
                return;
            }

            _startPosition = tr.position;
            _zDistanceToCamera = Mathf.Abs(_startPosition.z - Camera.main.transform.position.z);
            Vector3 touchPos = Camera.main.ScreenToWorldPoint(
                   new Vector3(Input.mousePosition.x, Input.mousePosition.y, _zDistanceToCamera));
            Collider2D[] cols2D = Physics2D.OverlapCircleAll(touchPos, 0.32f, dragLayerMask);

            if (cols2D.Length > 0)
            {
                float dist = Helpers.DistanceXY(cols2D[0].transform.position, touchPos);
                ColliderLetter colliderLetter = cols2D[0].transform.GetComponent<ColliderLetter>();
                dragRenderLetter = colliderLetter != null ? colliderLetter.Letter : null;
                for (int i = 1; i < cols2D.Length; i++)
                {
                    float tmpDist = Helpers.DistanceXY(cols2D[i].transform.position, touchPos);
                    if (dist > tmpDist)
                    {
                        dist = tmpDist;
                        colliderLetter = cols2D[i].transform.GetComponent<ColliderLetter>();
                        if (colliderLetter != null)
                        {
                            dragRenderLetter = colliderLetter.Letter.tr.position.y >= fieldValue.startPosY - 0.1f ? colliderLetter.Letter : null;
                        }
                    }
                }
            }

            if (dragRenderLetter != null)
            {
                // SetPhysLayers runs before the container's BeginDrag, so the layers are in place
                // from the first drag frame.
                SetPhysLayers();
                dragRenderLetter.Motion.BeginDrag(touchPos, dragRenderLetter);
                OnDragStart?.Invoke(dragRenderLetter.Motion);
            }
        }

        /// <summary>
        /// Ignored when more than one touch is down or no letter was picked. The position comes
        /// from Input.mousePosition at the depth stored in OnBeginDrag.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            if (Input.touchCount > 1 || dragRenderLetter == null)
            {
                return;
            }

            Vector3 touchPos = Camera.main.ScreenToWorldPoint(
                   new Vector3(Input.mousePosition.x, Input.mousePosition.y, _zDistanceToCamera));

            dragRenderLetter.Motion.Drag(touchPos, dragRenderLetter);
        }

        /// <summary>
        /// Passes the end of the drag to the container and clears the selection, so later OnDrag
        /// calls return early.
        /// </summary>
        public void OnEndDrag(PointerEventData eventData)
        {
            if (dragRenderLetter != null)
            {
                if (dragRenderLetter.Motion != null)
                {
                    dragRenderLetter.Motion.EndDrag();
                }
                dragRenderLetter = null;
            }
        }
        #endregion TouchInputMethods

        #region Coords
        /// <summary>
        /// Column centre for rowId: with startPosX -3 and offset 1, column 2 sits at -1.
        /// </summary>
        public float GetPosXByRowId(int rowId)
        {
            return fieldValue.startPosX + (rowId) * fieldValue.offset;
        }

        public float GetPosYByLineId(int lineId)
        {
            return fieldValue.startPosY + (lineId) * fieldValue.offset;
        }

        /// <summary>
        /// Snaps x to a column centre first, then finds that centre in the cache. It returns -1
        /// only if no cached value matches.
        /// </summary>
        public int GetRowIdByPosX(float xPos)
        {
            int rowId = -1;
            float fixRowPosX = GetFixedRowPosX(xPos);
            for (int i = 0; i < defaultXPosList.Length; i++)
            {
                if (Mathf.Approximately(defaultXPosList[i], fixRowPosX))
                {
                    rowId = i;
                    break;
                }
            }
            return rowId;
        }

        public int GetLineIdByPosY(float yPos)
        {
            int lineId = -1;
            float fixLinePosY = GetFixedLinePosY(yPos);
            for (int i = 0; i < defaultYPosList.Length; i++)
            {
                if (Mathf.Approximately(defaultYPosList[i], fixLinePosY))
                {
                    lineId = i;
                    break;
                }
            }
            return lineId;
        }

        /// <summary>
        /// Snaps x to a column centre: anything within half a pitch of the first column or beyond
        /// it clamps to column 0, and the same holds at the last column. For centres 0, 1, 2, 3 and
        /// offset 1, 1.4 gives 1, 1.5 gives 1 because the lower band is tested first, -2 gives 0
        /// and 9 gives 3.
        /// </summary>
        public float GetFixedRowPosX(float xPos)
        {
            float newPosX = 0f;

            if (xPos <= defaultXPosList[0] + fieldValue.offset / 2f)
            {
                newPosX = defaultXPosList[0];
            }
            else if (xPos >= defaultXPosList[defaultXPosList.Length - 1] - fieldValue.offset / 2f)
            {
                newPosX = defaultXPosList[defaultXPosList.Length - 1];
            }
            else
            {
                for (int i = 1; i < defaultXPosList.Length - 1; i++)
                {
                    if (xPos >= (defaultXPosList[i] - fieldValue.offset / 2f) && xPos <= (defaultXPosList[i] + fieldValue.offset / 2f))
                    {
                        newPosX = defaultXPosList[i];
                        break;
                    }
                }
            }

            return newPosX;
        }

        public float GetFixedLinePosY(float yPos)
        {
            float newPosY = 0f;

            if (yPos <= defaultYPosList[0] + fieldValue.offset / 2f)
            {
                newPosY = defaultYPosList[0];
            }
            else if (yPos >= defaultYPosList[defaultYPosList.Length - 1] - fieldValue.offset / 2f)
            {
                newPosY = defaultYPosList[defaultYPosList.Length - 1];
            }
            else
            {
                for (int i = 1; i < defaultYPosList.Length - 1; i++)
                {
                    if (yPos >= (defaultYPosList[i] - fieldValue.offset / 2f) && yPos <= (defaultYPosList[i] + fieldValue.offset / 2f))
                    {
                        newPosY = defaultYPosList[i];
                        break;
                    }
                }
            }

            return newPosY;
        }

        /// <summary>
        /// Returns the first letter in list order whose y matches the line centre, or null.
        /// </summary>
        public RenderLetterElement GetLetterByLineId(int lineId)
        {
            RenderLetterElement result = null;
            float posY = GetPosYByLineId(lineId);
            for (int i = 0; i < renderLettersOnField.Count; i++)
            {
                if (Mathf.Approximately(renderLettersOnField[i].tr.position.y, posY))
                {
                    result = renderLettersOnField[i];
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Builds a cell-sized square around each letter, skips currLetter and returns the first
        /// square that contains pos. Rect.Contains includes the min edges and excludes the max
        /// edges, so a point on a shared edge belongs to the letter with the larger coordinate.
        /// </summary>
        public RenderLetterElement GetLetterByPos(Vector2 pos, RenderLetterElement currLetter)
        {
            RenderLetterElement result = null;
            for (int i = 0; i < renderLettersOnField.Count; i++)
            {
                Rect newRect = new Rect(renderLettersOnField[i].tr.position.x - Value.offset / 2f, renderLettersOnField[i].tr.position.y - Value.offset / 2f, Value.offset, Value.offset);
                if (newRect.Contains(pos) && renderLettersOnField[i] != currLetter)
                {
                    Helpers.DrawRectangle(newRect, Color.black);
                    result = renderLettersOnField[i];
                    break;
                }
            }

            return result;
        }
        #endregion Coords

        #endregion InterfaceMethods
    }
}
