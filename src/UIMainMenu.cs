/*
 * Drives the main menu's "more games" button. Half a second after Start it activates the UI
 * particle object. While the menu is enabled, the button pulses in scale, and a coroutine polls
 * every two seconds until a rewarded video ad is loaded, then slides the button on screen.
 * Clicking the button slides it back out, then shows the rewarded ad if one is loaded or otherwise
 * opens an external store page. OnDisable puts the button back off screen, kills the pulse and
 * stops the polling, so each enable starts from the same state.
 */
using UnityEngine;
using DG.Tweening;
using net.priririx.ads;
using net.priririx.Lang;

namespace net.priririx.words
{
    public class UIMainMenu : MonoBehaviour
    {
        [SerializeField]
        private UIController uiController;
        [SerializeField]
        private RectTransform catRectTr;
        [SerializeField]
        private RectTransform moreGames;
        [SerializeField]
        private GameObject uiParticleSystem;
        [SerializeField]
        private Sprite russianFlag;
        [SerializeField]
        private Sprite englishFlag;

        private Tweener moreGameAnim;
        private bool isAvailableChangeLang = true;
        static System.Action<bool> vl;

        void Start()
        {
            DOVirtual.DelayedCall(0.5f, () =>
            {
                uiParticleSystem.gameObject.SetActive(true);
            });
        }

        private void OnEnable()
        {
            // OnDisable kills the pulse tween wherever it stopped, so the scale is reset before a
            // new pulse starts.
            moreGames.localScale = Vector2.one;
            // Loops of -1 repeat forever, and Yoyo grows to 1.06 over one second, then shrinks
            // back over the next.
            moreGameAnim = moreGames.DOScale(1.06f, 1f).SetLoops(-1, LoopType.Yoyo);
            StartCoroutine(CheckDisplayMoreGamesButton());
        }

        System.Collections.IEnumerator CheckDisplayMoreGamesButton()
        {
            bool isCompleted = false;
            // The first check runs at once; after that there is one check every 2 seconds, and the
            // loop ends after the wait that follows a successful check.
            while (!isCompleted)
            {
                if (AdsManager.Instance.IsLoadedRewardedVideoAd)
                {
                    isCompleted = true;
                    moreGames.DOAnchorPosX(65.75f, 1.8f).SetEase(Ease.OutBack);
                }
                yield return new WaitForSeconds(2.0f);
            }

        }

        private void OnDisable()
        {
            if (moreGames != null)
            {
                // -175 is the same X that ClickForMoreGames slides to, so the button starts hidden
                // on the next enable.
                moreGames.anchoredPosition = new Vector2(-175, moreGames.anchoredPosition.y);
            }
            if (moreGameAnim != null)
            {
                moreGameAnim.Kill();
            }
            StopAllCoroutines();
        }

        public void ClickForMoreGames()
        {
            moreGames.DOAnchorPosX(-175, 1f).SetEase(Ease.InOutBack);


            if (AdsManager.Instance.IsLoadedRewardedVideoAd)
            {

                // The callback ignores the result, so the ad shows no outcome-based reaction here.
                AdsManager.Instance.ShowRewardedVideoAd((bool result) =>
                {
                });
            }
            else
            {
                Application.OpenURL("https://play.google.com/store/apps/dev?id=0000000000000000000");
            }
        }
        
    }
}
