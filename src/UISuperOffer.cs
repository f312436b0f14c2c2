/*
 * Tracks how often the energy panel opens while the player lacks energy for a new game, and stores
 * that count in PlayerPrefs. It also exposes slide-and-fade animations that show or hide an offer
 * panel from above. The count is updated by reacting to ResourceManager process changes between
 * OnEnable and OnDisable. Show and hide share a single DOTween sequence, and any still-playing
 * sequence is killed before a new one starts.
 */
using DG.Tweening;
using UnityEngine;

namespace net.priririx.words
{
    public class UISuperOffer : MonoBehaviour
    {
        /// <summary>
        /// PlayerPrefs key under which the empty-energy open count is saved.
        /// </summary>
        public static string COUNT_OPEN_EMPTY_ENERGY_UI = "COUNT_OPEN_EMPTY_ENERGY_UI";


        [SerializeField] GameObject superOfferPanel = default;
        [SerializeField] RectTransform offerArea = default;
        [SerializeField] CanvasGroup fadeAreaPopup = default;

        private int countOpenEmptyEnergyUI = 0;

        private Sequence activePopupSeq;

        private Coroutine showPopupFromTopCoroutine;

        private void Start()
        {
            countOpenEmptyEnergyUI = PlayerPrefs.GetInt(COUNT_OPEN_EMPTY_ENERGY_UI, 0);
            // Overwrites the value just loaded, so counting restarts at 0 each time Start runs,
            // and the next save replaces the stored number.
            countOpenEmptyEnergyUI = 0;
        }

        private void OnEnable()
        {
            ResourceManager.Instance.OnChangeGameProcess += ResourceManager_ChangeGameProcess;
            
        }

        private void OnDisable()
        {
            if (!ResourceManager.IsNull) ResourceManager.Instance.OnChangeGameProcess -= ResourceManager_ChangeGameProcess;
            
        }

        private void ResourceManager_ChangeGameProcess(GameProcess process)
        {
            if (process== GameProcess.EnergyPanel)
            {
                // Only openings where energy is insufficient are counted; the other openings leave
                // the counter unchanged.
                if (!ResourceManager.Instance.Energy.IsEnoughEnergyForNewGame)
                {
                    countOpenEmptyEnergyUI = countOpenEmptyEnergyUI + 1;
                    PlayerPrefs.SetInt(COUNT_OPEN_EMPTY_ENERGY_UI, countOpenEmptyEnergyUI);

                    if (countOpenEmptyEnergyUI == 3)
                    {
                    }
                }
            }
            else
            {
                // Any other process stops the coroutine if one was stored in the field.
                if (showPopupFromTopCoroutine != null) StopCoroutine(showPopupFromTopCoroutine);
            }
        }
        #region Public for Flash animation
        public void AnimShowPopupFromTop()
        {
            // (0, 1000) is an anchored offset above the resting position at zero, so the panel
            // drops in from the top.
            AnimShowPopup(new Vector2(0, 1000));
        }

        public void AnimHidePopupToTop()
        {
            AnimHidePopup(new Vector2(0, 1000));
        }
        
        #endregion

        private void AnimShowPopup(Vector2 anchorPosFrom)
        {
            // Kill(true) completes the old sequence first, which can run a pending hide's
            // OnComplete and deactivate the panel. That is why SetActive(true) must come after
            // this line.
            if (activePopupSeq != null && activePopupSeq.IsPlaying()) activePopupSeq.Kill(true);
            superOfferPanel.SetActive(true);
            offerArea.anchoredPosition = anchorPosFrom;
            activePopupSeq = DOTween.Sequence();
            activePopupSeq.Append(offerArea.DOAnchorPos(Vector2.zero, 0.5f));
            // Insert returns the sequence, so OutQuad applies to the whole sequence rather than to
            // the fade alone. The fade starts from the CanvasGroup's current alpha, which is not
            // reset here.
            activePopupSeq.Insert(0, fadeAreaPopup.DOFade(1, 0.5f)).SetEase(Ease.OutQuad);
        }

        private void AnimHidePopup(Vector2 anchorPosTo)
        {
            if (activePopupSeq != null && activePopupSeq.IsPlaying()) activePopupSeq.Kill(true);
            activePopupSeq = DOTween.Sequence();
            // Here too the ease is applied to the whole sequence, because Append returns the
            // sequence.
            activePopupSeq.Append(offerArea.DOAnchorPos(anchorPosTo, 0.5f)).SetEase(Ease.OutQuad);
            activePopupSeq.Insert(0, fadeAreaPopup.DOFade(0, 0.5f));
            // The panel is deactivated only when the hide actually finishes, or when a later
            // Kill(true) completes this sequence.
            activePopupSeq.OnComplete(() => { superOfferPanel.SetActive(false); });
        }
    }
}
