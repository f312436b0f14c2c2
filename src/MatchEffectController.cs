/*
 * Drives one effect object that shows one of five child effects over a letter: a score popup, a
 * chest opening, a stone breaking, a freeze and a cast. Each Anim method activates the root, hides
 * the other four children, shows its own, moves the root and plays the animator state of the same
 * name. The matching OnCompleted method hides that child and the root again; it is public and not
 * called within this class, so it must be triggered from outside. Freeze and cast also set
 * targetTransform, so Update keeps the effect on its letter.
 */
using net.priririx.words;
using UnityEngine;
using UnityEngine.UI;

namespace net.priririx.words
{
    public class MatchEffectController : MonoBehaviour
    {
        /// <summary>
        /// Child effects: each Anim method hides the other four before showing its own, so at most
        /// one of them stays active.
        /// </summary>
        [SerializeField] private GameObject chestOpen;
        [SerializeField] private GameObject scoreEffect;
        [SerializeField] private Text scoreText;
        [SerializeField] private GameObject stoneDestroy;
        [SerializeField] private GameObject freezeTime;
        [SerializeField] private GameObject castTop;
        
        private bool isTarget;
        private Transform targetTransform;
        /// <summary>
        /// The Anim methods move _transform and toggle _gameObject, so these Inspector references
        /// must point at the effect root that holds the children.
        /// </summary>
        [SerializeField] private Animator _animator;
        [SerializeField] private Transform _transform;
        [SerializeField] private GameObject _gameObject;
        
        /// <summary>
        /// Keeps freeze and cast effects attached to their letter while it moves. The target is
        /// cleared by the freeze and cast completion handlers and by every other effect's start.
        /// </summary>
        private void Update()
        {
            if (targetTransform != null)
            {
                _transform.position = targetTransform.position;
            }
        }

        #region ScoreEffect

        public void AnimScoreEffect(GameField gameField, RenderLetterElement letter, int score)
        {
            _gameObject.SetActive(true);
            
            if (chestOpen.activeSelf)
                chestOpen.SetActive(false);
            if (stoneDestroy.activeSelf)
                stoneDestroy.SetActive(false);
            if (freezeTime.activeSelf)
                freezeTime.SetActive(false);
            if (castTop.activeSelf)
                castTop.SetActive(false);

            
            scoreEffect.SetActive(true);
            // Clearing the target stops a freeze or cast that is still following its letter from
            // dragging this effect away.
            targetTransform = null;
            _transform.position = letter.tr.position;
            // Shows the score with a plus sign, so 25 becomes +25, tinted with the colour the game
            // field gives for the letter's two weights.
            scoreText.text = "+" + score.ToString();
            scoreText.color = gameField.GetColorByWeight(letter.Weight, letter.WeightLocal);
            _animator.Play("ScoreEffect");
        }

        /// <summary>
        /// Hides the score child and the root; the next Anim call activates the root again.
        /// </summary>
        public void OnCompletedScoreEffect()
        {
            scoreEffect.SetActive(false);
            _gameObject.SetActive(false);
        }
        #endregion

        #region ChetsOpen

        public void AnimChestOpen(GameField gameField, RenderLetterElement letter, int moneyValue)
        {
            _gameObject.SetActive(true);
            
            if (scoreEffect.activeSelf)
                scoreEffect.SetActive(false);
            if (stoneDestroy.activeSelf)
                stoneDestroy.SetActive(false);
            if (freezeTime.activeSelf)
                freezeTime.SetActive(false);
            if (castTop.activeSelf)
                castTop.SetActive(false);
                
            chestOpen.SetActive(true);
            targetTransform = null;
            // The chest is snapped to the game field's fixed row and line positions instead of
            // being placed at the letter's raw position.
            _transform.position = new Vector2(gameField.GetFixedRowPosX(letter.tr.position.x),
                gameField.GetFixedLinePosY(letter.tr.position.y));
            _animator.Play("ChestOpen");
        }

        public void OnCompletedChestOpen()
        {
            // The coin sound plays when the chest animation completes, not when it starts.
            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.Coins);
            _gameObject.SetActive(false);
            chestOpen.SetActive(false);
        }
        #endregion

        #region StoneDestroy
        public void AnimStoneDestroy(GameField gameField, RenderLetterElement letter)
        {
            _gameObject.SetActive(true);
            if (chestOpen.activeSelf)
                chestOpen.SetActive(false);
            if (scoreEffect.activeSelf)
                scoreEffect.SetActive(false);
            if (freezeTime.activeSelf)
                freezeTime.SetActive(false);
            if (castTop.activeSelf)
                castTop.SetActive(false);
            
            stoneDestroy.SetActive(true);
            targetTransform = null;
            _transform.position = letter.tr.position;
            _animator.Play("StoneDestroy");
        }

        public void OnCompletedStoneDestroy()
        {
            _gameObject.SetActive(false);
            stoneDestroy.SetActive(false);
        }
        #endregion

        #region FreezeTime
        public void AnimFreezeTime(GameField gameField, RenderLetterElement letter)
        {
            _gameObject.SetActive(true);
            if (chestOpen.activeSelf)
                chestOpen.SetActive(false);
            if (scoreEffect.activeSelf)
                scoreEffect.SetActive(false);
            if (stoneDestroy.activeSelf)
                stoneDestroy.SetActive(false);
            if (castTop.activeSelf)
                castTop.SetActive(false);
            
            freezeTime.SetActive(true);
            // The position is also set at once, so the effect starts at the letter before Update
            // begins following it.
            _transform.position = letter.tr.position;
            targetTransform = letter.tr;
            _animator.Play("FreezeTime");
        }
        public void OnCompletedFreezeTime()
        {
            _gameObject.SetActive(false);
            freezeTime.SetActive(false);
            targetTransform = null;
        }
        #endregion

        #region CastTop
        public void AnimCastTop(GameField gameField, RenderLetterElement letter)
        {
            _gameObject.SetActive(true);
            if (chestOpen.activeSelf)
                chestOpen.SetActive(false);
            if (scoreEffect.activeSelf)
                scoreEffect.SetActive(false);
            if (stoneDestroy.activeSelf)
                stoneDestroy.SetActive(false);
            if (freezeTime.activeSelf)
                freezeTime.SetActive(false);
            
            castTop.SetActive(true);
            _transform.position = letter.tr.position;
            targetTransform = letter.tr;
            _animator.Play("CastTop");
        }

        public void OnCompletedCastTop()
        {
            _gameObject.SetActive(false);
            castTop.SetActive(false);
            targetTransform = null;
        }
        #endregion
    }
}
