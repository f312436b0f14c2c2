/*
 * Draws the freeze and top-cast booster buttons and handles clicks on them. Each redraw picks one
 * of three states per booster: locked, open with a count above zero, or open with zero. In the
 * Card panel type, a redraw also starts an endless scale pulse and glow rotation. A click can
 * advance a tutorial step, spend one booster when the game is active, float a "not available"
 * label when the booster is locked, or open the booster shop. Redraws run on enable and when
 * ResourceManager reports the Active or CardWord process. Tween handles live in fields, so every
 * redraw and OnDisable kills the previous animations before any new ones start.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace net.priririx.words
{
	public class UIBoosterPanel : MonoBehaviour
	{
		/// <summary>
		/// Card runs the pulse and glow animations on both boosters; Game only swaps icons, colours
		/// and the count text.
		/// </summary>
		public enum PanelType
		{
			Card,
			Game
		}
	
		[SerializeField] private GameField gameField;
        /// <summary>
        /// Shared tint for both booster images while their booster is locked, replacing each
        /// booster's own active colour.
        /// </summary>
        [SerializeField] private Color32 closedColor;
		[SerializeField] private RectTransform notAvailableRect;
        [SerializeField] private CanvasGroup notAvailableCanvasGroup;
        [SerializeField] private PanelType panelType;

        [Header("Freeze booster")]
        [SerializeField] private Image frImage;
        [SerializeField] private RectTransform frRect;
        [SerializeField] private GameObject frActive;
		[SerializeField] private GameObject frNotActive;
		[SerializeField] private Text frCount;
		[SerializeField] private GameObject frClosed;
		[SerializeField] private Color32 frActiveColor;
        [SerializeField] private UIButtonAnim btnFrAnim;
        [SerializeField] private RectTransform frGlowRect;

        [Header("Top cast booster")]
        [SerializeField] private Image topCastImage;
        [SerializeField] private RectTransform topCastRect;
        [SerializeField] private GameObject topCastActive;
        [SerializeField] private GameObject topCastNotActive;
        [SerializeField] private Text topCastCount;
        [SerializeField] private GameObject topCastClosed;
        [SerializeField] private Color32 topCastActiveColor;
        [SerializeField] private UIButtonAnim btnTopCastAnim;
        [SerializeField] private RectTransform topCastGlowRect;

        /// <summary>
        /// Handles for running tweens, kept so a redraw, a repeated label animation or OnDisable
        /// can stop them.
        /// </summary>
        private Sequence notAvailableTextSequence;
        private Tweener frRectTweener;
        private Tweener topCastRectTweener;
        private Tweener frGlowRectTweener;
        private Tweener topCastGlowRectTweener;

        void Start()
		{

        }

        void OnEnable()
        {
            RedrawFreezeBooster();
            RedrawTopCastBooster();

			// Subscribing after the first redraw keeps the handler from redrawing a panel that is
			// not yet drawn; OnDisable removes it again.
			ResourceManager.Instance.OnChangeGameProcess += ResourceManager_ChangeGameProcess;
        }

        void OnDisable()
        {
            // Unsubscribing is skipped when ResourceManager.IsNull reports true, so Instance is
            // not reached in that case.
            if (ResourceManager.IsNull == false)
            {
                ResourceManager.Instance.OnChangeGameProcess -= ResourceManager_ChangeGameProcess;
            }
            // The endless pulses stop with the panel; the redraw in OnEnable starts them again.
            if (frRectTweener != null) frRectTweener.Kill();
            if (frGlowRectTweener != null) frGlowRectTweener.Kill();
            if (topCastRectTweener != null) topCastRectTweener.Kill();
            if (topCastGlowRectTweener != null) topCastGlowRectTweener.Kill();
        }

        #region Helpers
        private void RedrawFreezeBooster()
        {
            // Killing a tween leaves the scale wherever it was mid-pulse, for example 1.03, so the
            // scale is reset to 1 first; the glow's rotation is reset the same way below.
            if (frRectTweener != null)
            {
                frRect.localScale = Vector3.one;
                frRectTweener.Kill();
            }
            if (frGlowRectTweener != null)
            {
                frGlowRect.localEulerAngles = Vector3.zero;
                frGlowRectTweener.Kill();
            }

            // Default look before the state checks: glow hidden and press animation on. Only the
            // Card branches below switch these back.
            frGlowRect.gameObject.SetActive(false);
            btnFrAnim.enabled = true;

            // Locked boosters take the else branch; open ones split on Count below.
            if (ResourceManager.Instance.BFreezeTime.IsOpen())
            {
                frImage.color = frActiveColor;
                frClosed.gameObject.SetActive(false);
                
                if (ResourceManager.Instance.BFreezeTime.Count > 0 && ResourceManager.Instance.BFreezeTime.IsOpen())
                {
                    frActive.gameObject.SetActive(true);
                    frNotActive.gameObject.SetActive(false);
                    frCount.text = ResourceManager.Instance.BFreezeTime.Count.ToString();

                    // The glow is moved under whichever icon is visible and placed first so it
                    // draws behind it. The button pulses between scale 1 and 1.05 every 0.4 s in
                    // yoyo without end, and the glow turns to -180 degrees over 4 s and restarts.
                    // The press animation stays off while the pulse runs.
                    if (panelType == PanelType.Card)
                    {
                        frGlowRect.transform.SetParent(frActive.transform);
                        frGlowRect.transform.SetAsFirstSibling();

                        frRectTweener = frRect.DOScale(new Vector3(1.05f, 1.05f, 1.05f), 0.4f).SetLoops(-1, LoopType.Yoyo);
                        btnFrAnim.enabled = false;
                        frGlowRect.gameObject.SetActive(true);
                        frGlowRectTweener = frGlowRect.DORotate(new Vector3(0, 0, -180), 4.0f, RotateMode.Fast).SetLoops(-1, LoopType.Restart);
                    }
                }
                else
                {
                    // At zero the not-active icon shows instead, and the count text keeps its last
                    // value because it is hidden with frActive.
                    frActive.gameObject.SetActive(false);
                    frNotActive.gameObject.SetActive(true);

                    if (panelType == PanelType.Card)
                    {
                        frGlowRect.transform.SetParent(frNotActive.transform);
                        frGlowRect.transform.SetAsFirstSibling();
                        
                        frRectTweener = frRect.DOScale(new Vector3(1.05f, 1.05f, 1.05f), 0.4f).SetLoops(-1, LoopType.Yoyo);
                        btnFrAnim.enabled = false;
                        frGlowRect.gameObject.SetActive(true);
                        frGlowRectTweener = frGlowRect.DORotate(new Vector3(0, 0, -180), 4.0f, RotateMode.Fast).SetLoops(-1, LoopType.Restart);
                    }
                }
            }
            else
            {
                // Locked: both count icons are hidden and the closed overlay is shown, with no
                // pulse or glow whatever the panel type.
                frImage.color = closedColor;
                frActive.gameObject.SetActive(false);
                frNotActive.gameObject.SetActive(false);
                frClosed.gameObject.SetActive(true);
            }
        }
        /// <summary>
        /// Mirrors RedrawFreezeBooster for the top-cast booster, using its own fields, tweens and
        /// BCastTopLetter.
        /// </summary>
        private void RedrawTopCastBooster()
        {
            if (topCastRectTweener != null)
            {
                topCastRect.localScale = Vector3.one;
                topCastRectTweener.Kill();
            }
            if (topCastGlowRectTweener != null)
            {
                topCastGlowRect.localEulerAngles = Vector3.zero;
                topCastGlowRectTweener.Kill();
            }

            topCastGlowRect.gameObject.SetActive(false);
            btnTopCastAnim.enabled = true;

            if (ResourceManager.Instance.BCastTopLetter.IsOpen())
            {
                topCastImage.color = topCastActiveColor;
                topCastClosed.gameObject.SetActive(false);
                
                if (ResourceManager.Instance.BCastTopLetter.Count > 0 && ResourceManager.Instance.BCastTopLetter.IsOpen())
                {
                    topCastActive.gameObject.SetActive(true);
                    topCastNotActive.gameObject.SetActive(false);
                    topCastCount.text = ResourceManager.Instance.BCastTopLetter.Count.ToString();

                    if (panelType == PanelType.Card)
                    {
                        topCastGlowRect.transform.SetParent(topCastActive.transform);
                        topCastGlowRect.transform.SetAsFirstSibling();
                        
                        topCastRectTweener = topCastRect.DOScale(new Vector3(1.05f, 1.05f, 1.05f), 0.4f).SetLoops(-1, LoopType.Yoyo);
                        btnTopCastAnim.enabled = false;
                        topCastGlowRect.gameObject.SetActive(true);
                        topCastGlowRectTweener = topCastGlowRect.DORotate(new Vector3(0, 0, -180), 4.0f, RotateMode.Fast).SetLoops(-1, LoopType.Restart);
                    }
                }
                else
                {
                    topCastActive.gameObject.SetActive(false);
                    topCastNotActive.gameObject.SetActive(true);
                    
                    if (panelType == PanelType.Card)
                    {
                        topCastGlowRect.transform.SetParent(topCastNotActive.transform);
                        topCastGlowRect.transform.SetAsFirstSibling();
                        
                        topCastRectTweener = topCastRect.DOScale(new Vector3(1.05f, 1.05f, 1.05f), 0.4f).SetLoops(-1, LoopType.Yoyo);
                        btnTopCastAnim.enabled = false;
                        topCastGlowRect.gameObject.SetActive(true);
                        topCastGlowRectTweener = topCastGlowRect.DORotate(new Vector3(0, 0, -180), 4.0f, RotateMode.Fast).SetLoops(-1, LoopType.Restart);
                    }
                }
            }
            else
            {
                topCastImage.color = closedColor;
                topCastActive.gameObject.SetActive(false);
                topCastNotActive.gameObject.SetActive(false);
                topCastClosed.gameObject.SetActive(true);
            }
        }

		/// <summary>
		/// Floats the label from startPosition up to y = 15 over 1 s. It scales to 1.05 within 0.4
		/// s, settles back to 1 between 0.6 and 0.9 s, and fades out between 0.7 and 1.0 s, then is
		/// hidden. A sequence that is still playing is completed before it is killed, so a quick
		/// second click restarts the animation from the new position.
		/// </summary>
		private void AnimNotAvailableText(Vector2 startPosition)
		{
			if (notAvailableTextSequence != null && notAvailableTextSequence.IsPlaying())
			{
				notAvailableTextSequence.Kill(true);
			}

            // Position, alpha and scale are reset here because an earlier sequence may have left
            // them faded out and raised.
            notAvailableRect.anchoredPosition = startPosition;
            notAvailableCanvasGroup.alpha = 1;
			notAvailableRect.gameObject.SetActive(true);
			notAvailableRect.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

			notAvailableTextSequence = DOTween.Sequence();
			notAvailableTextSequence.Insert(0, notAvailableRect.DOAnchorPosY(15.0f, 1.0f));
			notAvailableTextSequence.Insert(0.7f, notAvailableCanvasGroup.DOFade(0.0f, 0.3f).SetEase(Ease.OutCubic));

			notAvailableTextSequence.Insert(0.0f, notAvailableRect.DOScale(new Vector3(1.05f, 1.05f, 1.05f), 0.4f).SetEase(Ease.OutCubic));
			notAvailableTextSequence.Insert(0.6f, notAvailableRect.DOScale(new Vector3(1.0f, 1.0f, 1.0f), 0.3f).SetEase(Ease.OutCubic));

			notAvailableTextSequence.OnComplete(()=>
            {
                notAvailableRect.gameObject.SetActive(false);
			});
		}
		#endregion

		#region Click buttons
		/// <summary>
		/// Tutorial step FreezeTimeBooster_1 only moves to step 2 and opens the shop; no booster is
		/// spent. Otherwise, a locked booster shows the label. When the count is above zero, the
		/// game is Active and the freeze is not already in use, one booster is spent. If the freeze
		/// is already in use, nothing happens. Any other case, such as a zero count or a non-active
		/// process, opens the shop unless the level is finishing.
		/// </summary>
		public void ClickFreeze()
        {
            if (ResourceManager.Instance.IsNeedShowTutorial)
			{
                if (ResourceManager.Instance.StepTutorial == TutorialStep.FreezeTimeBooster_1)
				{
                    ResourceManager.Instance.StepTutorial = TutorialStep.FreezeTimeBooster_2;
                    ResourceManager.Instance.ChangeGameProcess(GameProcess.ShopBoosters);

                    return;
                }
            }

            if (ResourceManager.Instance.IsNeedShowTutorial)
            {
                // Reaching the freeze booster at step 3, or at its Prepare variant, hands the
                // tutorial to the top-cast part; the click then continues as a normal click.
                if (ResourceManager.Instance.StepTutorial == TutorialStep.FreezeTimeBooster_3 ||
                    ResourceManager.Instance.StepTutorial == TutorialStep.PrepareFreezeTimeBooster_3)
                {
                    ResourceManager.Instance.StepTutorial = TutorialStep.PrepareCastTopLetterBooster;
                }
            }

            if (ResourceManager.Instance.BFreezeTime.IsOpen() == false)
			{
                // x = -64 places the label on the left, the mirror of the top-cast label at x =
                // 64.
                AnimNotAvailableText(new Vector2(-64.0f, -17.0f));
			}
			else if (ResourceManager.Instance.BFreezeTime.Count > 0 && ResourceManager.Instance.Process == GameProcess.Active)
			{
                if (gameField.IsUsedFreezeTime == false)
                {
                    // Decrementing before the redraw makes the icon show the new count, for
                    // example 3 becomes 2; at 0 the redraw switches to the not-active icon.
                    ResourceManager.Instance.BFreezeTime.Count--;

                    RedrawFreezeBooster();
                    Analytics.RemoveBooster(1, "freeze", "use_freeze");

                    if (ResourceManager.Instance.Process == GameProcess.Active)
                    {
                        // The button's world position is passed together with FromClick.
                        gameField.FreezeGame(TypeActionBooster.FromClick, frRect.transform.position);
                    }
                }
			}
			else if(ResourceManager.Instance.Process != GameProcess.FinishLevel &&
                    ResourceManager.Instance.BFreezeTime.IsOpen())
                ResourceManager.Instance.ChangeGameProcess(GameProcess.ShopBoosters);

		}

        /// <summary>
        /// Same flow as ClickFreeze for the top-cast booster: step CastTopLetterBooster_1 opens the
        /// shop. Step 3 or its Prepare variant moves the tutorial to FinishTutorial. The rest
        /// spends, labels or opens the shop the same way, guarded by IsUsedCastTopLetter.
        /// </summary>
        public void ClickTopCast()
        {
            if (ResourceManager.Instance.IsNeedShowTutorial)
            {
                if (ResourceManager.Instance.StepTutorial == TutorialStep.CastTopLetterBooster_1)
                {
                    ResourceManager.Instance.StepTutorial = TutorialStep.CastTopLetterBooster_2;
                    ResourceManager.Instance.ChangeGameProcess(GameProcess.ShopBoosters);

                    return;
                }
            }

            if (ResourceManager.Instance.IsNeedShowTutorial)
            {
                if (ResourceManager.Instance.StepTutorial == TutorialStep.CastTopLetterBooster_3 ||
                    ResourceManager.Instance.StepTutorial == TutorialStep.PrepareCastTopLetterBooster_3)
                {
                    ResourceManager.Instance.StepTutorial = TutorialStep.FinishTutorial;
                    ResourceManager.Instance.IsNeedShowTutorial = true;
                }
            }

            if (ResourceManager.Instance.BCastTopLetter.IsOpen() == false)
            {
                AnimNotAvailableText(new Vector2(64.0f, -17.0f));
            }
            else if (ResourceManager.Instance.BCastTopLetter.Count > 0 && ResourceManager.Instance.Process == GameProcess.Active)
			{
				if (gameField.IsUsedCastTopLetter == false)
				{
					// Spent before the redraw so the count shows the new value, then recorded in
					// Analytics with the "top_cast" keys.
					ResourceManager.Instance.BCastTopLetter.Count--;
					RedrawTopCastBooster();
					Analytics.RemoveBooster(1, "top_cast", "use_top_cast");

					gameField.CastTopLetter();
				}
			}
            else if (ResourceManager.Instance.Process != GameProcess.FinishLevel &&
                     ResourceManager.Instance.BCastTopLetter.IsOpen())
                ResourceManager.Instance.ChangeGameProcess(GameProcess.ShopBoosters);

		}
		#endregion

		#region Subscribe method
        /// <summary>
        /// Both the Active and the CardWord process redraw both boosters in full; any other process
        /// leaves the panel as it is.
        /// </summary>
        void ResourceManager_ChangeGameProcess(GameProcess gameProcess)
        {
			if (gameProcess == GameProcess.Active)
			{
                RedrawFreezeBooster();
                RedrawTopCastBooster();
			}
			else if (gameProcess == GameProcess.CardWord)
			{
                RedrawFreezeBooster();
                RedrawTopCastBooster();
			}
        }
		#endregion
    }
}
