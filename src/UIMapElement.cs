/*
 * Shows one level node on the map. Init stores the owning map, the word and three click callbacks,
 * and writes the level number and word sprite into the visuals. UpdateState then works out the
 * state from the word's availability and score, shows the matching child object, and fills in
 * stars for completed levels. A tap counts in OnPointerUp only if the pointer moved less than 0.2
 * world units vertically since OnPointerDown; it then calls the callback for the current state.
 * Drag events are passed on to the map's ScrollRect, so dragging over an element still scrolls the
 * map.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using net.priririx.ads;
using net.priririx.socialnetwork.FB;

namespace net.priririx.words
{
    public class UIMapElement : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Empty is the enum's zero value, so state holds it until UpdateState runs; taps in that
        /// state do nothing.
        /// </summary>
        public enum MapElementState
        {
            Empty,                       
            Open,
            Current,
            Closed            
        }
        
        [SerializeField]
        private GameObject openState;
        [SerializeField]
        private GameObject currentState;
        [SerializeField]
        private GameObject closedState;

        [SerializeField]
        private CanvasGroup closedCanvasGroup;
        [SerializeField]
        private Image openWordImage;
        [SerializeField]
        private Image currentWordImage;
        [SerializeField]
        private Image closeWordImage;
        [SerializeField]
        private Image[] starImages;
        [SerializeField]
        private Sprite activeStarSprite;
        [SerializeField]
        private Sprite noActiveStarSprite;

        [SerializeField]
        private Text closedNumLevelText;
        [SerializeField]
        private Text currNumLevelText;

        private MapElementState state;
        private RectTransform rectTr;        

        System.Action<Word> btnClickOpenAction;
        System.Action<Word> btnClickCurrAction;
        System.Action<Word> btnClickClosedAction;

        Word word;
        UIMap uiMap;

        /// <summary>
        /// Fetched lazily because UIMap reads RectTr right after Instantiate, before this component
        /// has run any lifecycle method.
        /// </summary>
        public RectTransform RectTr
        {
            get
            {
                if (rectTr == null)
                    rectTr = gameObject.GetComponent<RectTransform>();
                return rectTr;
            }
        }
        public MapElementState State { get { return state; } }
        public Word Word { get { return word; } }

        /// <summary>
        /// Must run before UpdateState and before any tap, since both read word.
        /// </summary>
        public void Init(UIMap map, int levelNum, Word w, System.Action<Word> btnOpenHandler = null, System.Action<Word> btnCurrHandler = null, System.Action<Word> btnClosedHandler=null)
        {
            uiMap = map;
            word = w;

            currNumLevelText.text = levelNum.ToString();
            closedNumLevelText.text = levelNum.ToString();
            openWordImage.sprite = w.SpriteActive;
            // All three state images use the word's active sprite; only the visible state object
            // differs.
            closeWordImage.sprite = w.SpriteActive;
            currentWordImage.sprite = w.SpriteActive;

            btnClickOpenAction = btnOpenHandler;
            btnClickCurrAction = btnCurrHandler;
            btnClickClosedAction = btnClosedHandler;
        }

        public void UpdateState()
        {

            // An available word with Score > 0 becomes Open; one with Score 0 or less becomes
            // Current; an unavailable word becomes Closed.
            if (word.IsAvailable)
            {
                if (word.Score > 0)
                {
                    state = MapElementState.Open;
                    UpdateOpenState();
                }
                else
                {
                    state = MapElementState.Current;
                    UpdateCurrentState();
                }
            }
            else
            {
                state = MapElementState.Closed;
                UpdateClosedState();
            }
        }

        void UpdateOpenState()
        {            
            openState.gameObject.SetActive(true);
            currentState.gameObject.SetActive(false);
            closedState.gameObject.SetActive(false);

            // Only the word matching CurrentWordId gets the animated reveal; every other open
            // element sets its stars immediately.
            if (ResourceManager.Instance.LevelManager.CurrentWordId == word.WordId)
            {
                StartCoroutine(AnimStars(word));
            }
            else
            {                
                int stars = ResourceManager.Instance.LevelManager.CalculationStars(word);

                // Needs at least three star images. With stars = 2, images 0 and 1 get the active
                // sprite and image 2 the inactive one.
                for (int i = 0; i < 3; i++)
                {
                    starImages[i].gameObject.SetActive(true);

                    if (i + 1 <= stars)
                    {
                        starImages[i].sprite = activeStarSprite;
                    }
                    else
                    {
                        starImages[i].sprite = noActiveStarSprite;
                    }
                }
            }
        }

        public void ShowClosedState()
        {
            UpdateClosedState();
        }

        void UpdateCurrentState()
        {
            openState.gameObject.SetActive(false);
            currentState.gameObject.SetActive(true);
            closedState.gameObject.SetActive(false);
        }

        void UpdateClosedState()
        {
            openState.gameObject.SetActive(false);
            currentState.gameObject.SetActive(false);
            closedState.gameObject.SetActive(true);
        }

        /// <summary>
        /// Hides every star, then reveals one every 0.6 s; with three images the last appears after
        /// 1.8 s. Deactivating the object stops the coroutine midway.
        /// </summary>
        IEnumerator AnimStars(Word word)
        {
            for(int index = 0; index < starImages.Length; index++)
            {
                starImages[index].gameObject.SetActive(false);
            }

            int stars = ResourceManager.Instance.LevelManager.CalculationStars(word);
            
            for(int i = 0; i < starImages.Length; i++)
            {
                yield return new WaitForSeconds(0.6f);
                starImages[i].gameObject.SetActive(true);
                if(i + 1 <= stars)
                {
                    starImages[i].sprite =  activeStarSprite;
                }                
                else
                {
                    starImages[i].sprite = noActiveStarSprite;
                }                
            }            
        }

        Vector2 pointerDownPos;

        public void OnPointerDown(PointerEventData eventData)
        {
            // Converted to world space with Camera.main; assigning the result to a Vector2 drops
            // the z value.
            pointerDownPos = Camera.main.ScreenToWorldPoint(eventData.position);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            Vector2 pointerUpPosition = Camera.main.ScreenToWorldPoint(eventData.position);
            float distance = Mathf.Abs(pointerUpPosition.y - pointerDownPos.y);
            // Only vertical movement counts. For example, down at y 1.00 and up at y 1.15 gives
            // 0.15, which is a tap; any horizontal movement is ignored.
            if (distance < 0.2f)
            {
                switch (state)
                {
                    case MapElementState.Empty:
                        break;
                    case MapElementState.Open:
                        if (btnClickOpenAction != null) btnClickOpenAction(word);
                        break;
                    case MapElementState.Current:
                        if (btnClickCurrAction != null) btnClickCurrAction(word);
                        break;
                    case MapElementState.Closed:
                        if (btnClickClosedAction != null) btnClickClosedAction(word);
                        break;
                }
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            uiMap.Scroll.OnBeginDrag(eventData);
            uiMap.Scroll.OnBeginDrag(eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            uiMap.Scroll.OnDrag(eventData);
            uiMap.Scroll.OnDrag(eventData);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            uiMap.Scroll.OnEndDrag(eventData);
            uiMap.Scroll.OnEndDrag(eventData);
        }
    }
}
