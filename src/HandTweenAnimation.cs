/*
 * Plays a looping hint animation on a UI hand image, with the motion chosen by the serialized
 * animType. Each time the object is enabled, OnEnable puts the RectTransform at a fixed start
 * point and builds a new DOTween sequence for that type. NeedClick slides back and forth
 * horizontally; every other type fades in quickly, makes one arcing jump to a fixed target, fades
 * out, and restarts forever. OnDisable kills the sequence when the object is hidden. The positions
 * are anchored offsets, so they depend on how the hand's anchors are set up in the scene.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace net.priririx.words
{
    public class HandTweenAnimation : MonoBehaviour
    {
        /// <summary>
        /// Unity stores the selected value as its integer, so inserting or reordering members
        /// changes what existing scenes and prefabs have selected; new members belong at the end.
        /// </summary>
        public enum AnimType { NeedClick = 0, Match, DestroyRockBunch
            , ActiveGameTutorial_1, ActiveGameTutorial_2, ActiveGameTutorial_3, ActiveGameTutorial_4
            , Step1
        }
        [SerializeField]
        private AnimType animType;

        private RectTransform rectTr;
        private Image img;

        /// <summary>
        /// Rebuilt on every OnEnable, and only the latest one is referenced, which is the one
        /// OnDisable kills.
        /// </summary>
        private Sequence sequence;

        // Use this for initialization
        void OnEnable()
        {
            // Components are looked up once and kept, so re-enabling the object does not fetch
            // them again.
            if (rectTr == null)
            {
                rectTr = GetComponent<RectTransform>();
            }
            if (img == null)
            {
                img = GetComponent<Image>();
            }

            if (animType == AnimType.NeedClick)
            {
                // Keeps the current y and starts x at -18; the tween moves x to 40 in 0.4 s, and
                // the Yoyo loop with -1 repeats forever, sliding between -18 and 40.
                rectTr.anchoredPosition = new Vector2(-18, rectTr.anchoredPosition.y);
                sequence = DOTween.Sequence();
                sequence.Append(rectTr.DOAnchorPosX(40, 0.4f)).SetEase(Ease.InOutQuad).SetLoops(-1, LoopType.Yoyo);
            }
            else if (animType == AnimType.Match)
            {
                rectTr.anchoredPosition = new Vector2(14, 52);
                sequence = DOTween.Sequence();
                // Near-instant fade to full opacity, because the previous loop ended with the
                // image faded out.
                sequence.Append(img.DOFade(1, 0.01f));
                // One arc (jump count 1) of height 150 from (14, 52) to (242, -100) over 1.4 s.
                sequence.Append(rectTr.DOJumpAnchorPos(new Vector2(242, -100), 150, 1, 1.4f));
                // Fades out over 0.1 s with a 0.5 s delay, leaving the hand at the target briefly
                // before the Restart loop snaps it back to the start position.
                sequence.Append(img.DOFade(0, 0.1f).SetDelay(0.5f));
                // The Linear ease applies to the whole sequence; the arc shape comes from
                // DOJumpAnchorPos itself.
                sequence.SetEase(Ease.Linear).SetLoops(-1, LoopType.Restart);
            }
            else if (animType == AnimType.DestroyRockBunch)
            {
                rectTr.anchoredPosition = new Vector2(20, -60);
                sequence = DOTween.Sequence();
                sequence.Append(img.DOFade(1, 0.01f));
                sequence.Append(rectTr.DOJumpAnchorPos(new Vector2(250, -60), 110, 1, 1.4f));
                sequence.Append(img.DOFade(0, 0.1f).SetDelay(0.5f));
                sequence.SetEase(Ease.Linear).SetLoops(-1, LoopType.Restart);
            }
            else if(animType == AnimType.ActiveGameTutorial_1)
            {
                // Same start, arc height and target as Match.
                rectTr.anchoredPosition = new Vector2(14, 52);
                sequence = DOTween.Sequence();
                sequence.Append(img.DOFade(1, 0.01f));
                sequence.Append(rectTr.DOJumpAnchorPos(new Vector2(242, -100), 150, 1, 1.4f));
                sequence.Append(img.DOFade(0, 0.1f).SetDelay(0.5f));
                sequence.SetEase(Ease.Linear).SetLoops(-1, LoopType.Restart);
            }
            else if(animType == AnimType.ActiveGameTutorial_2)
            {
                rectTr.anchoredPosition = new Vector2(162, -102);
                sequence = DOTween.Sequence();
                sequence.Append(img.DOFade(1, 0.01f));
                // A lower jump power of 50 suits this shorter hop from (162, -102) to (87, -23).
                sequence.Append(rectTr.DOJumpAnchorPos(new Vector2(87, -23), 50, 1, 1.4f));
                sequence.Append(img.DOFade(0, 0.1f).SetDelay(0.5f));
                sequence.SetEase(Ease.Linear).SetLoops(-1, LoopType.Restart);
            }
            else if(animType == AnimType.ActiveGameTutorial_3)
            {
                rectTr.anchoredPosition = new Vector2(-65, -25);
                sequence = DOTween.Sequence();
                sequence.Append(img.DOFade(1, 0.01f));
                sequence.Append(rectTr.DOJumpAnchorPos(new Vector2(174, -101), 150, 1, 1.4f));
                sequence.Append(img.DOFade(0, 0.1f).SetDelay(0.5f));
                sequence.SetEase(Ease.Linear).SetLoops(-1, LoopType.Restart);
            }
            else if(animType == AnimType.ActiveGameTutorial_4)
            {
                rectTr.anchoredPosition = new Vector2(92, -23);
                sequence = DOTween.Sequence();
                sequence.Append(img.DOFade(1, 0.01f));
                // This one moves leftwards, from x 92 to x -137.
                sequence.Append(rectTr.DOJumpAnchorPos(new Vector2(-137, -22), 150, 1, 1.4f));
                sequence.Append(img.DOFade(0, 0.1f).SetDelay(0.5f));
                sequence.SetEase(Ease.Linear).SetLoops(-1, LoopType.Restart);
            }
            else if(animType == AnimType.Step1)
            {
                rectTr.anchoredPosition = new Vector2(-154, -348);
                sequence = DOTween.Sequence();
                sequence.Append(img.DOFade(1, 0.05f));
                // Start and target share y -348, so the hand hops straight right by 158 units.
                sequence.Append(rectTr.DOJumpAnchorPos(new Vector2(4, -348), 150, 1, 1.4f));
                sequence.Append(img.DOFade(0, 0.2f).SetDelay(0.2f));
                // The image is already transparent here, so this second fade to 0 only keeps it
                // hidden for 0.5 s before the loop restarts.
                sequence.Append(img.DOFade(0, 0.5f));
                sequence.SetEase(Ease.Linear).SetLoops(-1, LoopType.Restart);
            }
        }

        void OnDisable()
        {
            // Kill(true) completes the sequence and then kills it. The kill matters because
            // OnEnable makes a new sequence each time, and a leftover one would keep driving the
            // same RectTransform.
            if (sequence != null && sequence.IsPlaying())
            {
                sequence.Kill(true);
            }
        }
    }
}
