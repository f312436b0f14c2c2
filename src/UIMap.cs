/*
 * Builds and keeps up the level map. It creates one UIMapElement per level word, places each under
 * a marker transform, and scrolls to the element in the Current state on every enable. Elements
 * are built once and then only refreshed. If the language has changed since the last build, they
 * are destroyed and rebuilt. Login and language-change events rerun the disable/enable path to
 * trigger that refresh or rebuild. The map also shows the rate-us message when it is flagged and
 * locks scrolling during the level-selection tutorial step. Three context-menu methods fill the
 * marker array, reorder markers and place placeholder elements in the editor.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using net.priririx.socialnetwork.FB;
using net.priririx.Extension;
using net.priririx.Lang;
using net.priririx.ads;

namespace net.priririx.words
{
    public class UIMap : MonoBehaviour
    {
        [Header("UI")]
        [SerializeField]
        private Canvas mapCanvas;
        [SerializeField]
        private UIController uiController;
        [SerializeField]
        private UIMapElement templateMapElement;
        [SerializeField]
        private RectTransform map;
        [SerializeField]
        private RectTransform[] mapElementMarkers;
        [SerializeField]
        private RectTransform[] parentMarkers;
        [SerializeField]
        private ScrollRect scrollRect;        
        [SerializeField]
        private RectTransform tutorialMapRectTr;

        /// <summary>
        /// Indexed by marker position; slots beyond the number of words stay null, which is why
        /// every loop checks for null.
        /// </summary>
        UIMapElement[] mapElements;

        /// <summary>
        /// Language that was current at the last Init; OnEnable compares against it to decide
        /// whether to rebuild.
        /// </summary>
        private LanguageManager.LanguageList langIdOnInitProcess;

        public ScrollRect Scroll { get { return scrollRect; } }

        void Start()
        {
            // Subscribed in Start and removed in OnDestroy, so the handlers stay attached while
            // the map is disabled and guard themselves with activeInHierarchy.
            SocialNetworkManager.Instance.FbController.OnLoginGame += Social_OnLogin;

            LanguageManager.Instance.OnChangeLang += LanguageManager_OnChangeLang;
        }

        void OnDestroy()
        {
            if (!SocialNetworkManager.IsNull)
                SocialNetworkManager.Instance.FbController.OnLoginGame -= Social_OnLogin;
            if (!LanguageManager.IsNull)
                LanguageManager.Instance.OnChangeLang -= LanguageManager_OnChangeLang;
        }

        void OnEnable()
        {
            // Rebuild when nothing is built yet or the language changed; otherwise just refresh
            // each element's state.
            if (mapElements == null || langIdOnInitProcess != LanguageManager.Instance.currentLang)
            {
                if (mapElements != null)
                {
                    for (int i = 0; i < mapElements.Length; i++)
                    {
                        if (mapElements[i] != null)
                        {
                            // Unity destroys objects at the end of the frame, so the old elements
                            // still exist briefly while Init creates new ones.
                            Destroy(mapElements[i].gameObject);
                        }
                    }
                }
                Init();
            }
            else
            {
                for (int i = 0; i < mapElements.Length; i++)
                {
                    if (mapElements[i] != null)
                    {
                        mapElements[i].UpdateState();
                    }
                }
            }
            UIMapElement mapCurrentElement = null;
            // Finds the first Current element. Its marker's Y plus the marker parent's Y gives its
            // height on the map. For example, 5000 + 2000 = 7000, minus 620 gives 6380, which
            // stays inside the 0 to 14335 clamp before it is converted to the scroll's 0 to 1
            // range.
            for (int i = 0; i < mapElements.Length; i++)
            {
                if (mapElements[i] != null && mapElements[i].State == UIMapElement.MapElementState.Current)
                {
                    mapCurrentElement = mapElements[i];
                    Transform parent = mapCurrentElement.RectTr.parent;
                    float yPos = parent.GetComponent<RectTransform>().anchoredPosition.y + parent.parent.GetComponent<RectTransform>().anchoredPosition.y;
                    yPos = Mathf.Clamp(yPos - 620f, 0f, 14335);
                    float yValue = Helpers.ToAnotherSystemValue(yPos, 0f, 14335, 0, 1f);
                    StartCoroutine(SetScrollNormalizedPos(yValue));
                    break;
                }
            }

            // The flag is cleared straight away, so one request shows the message only once.
            if (ResourceManager.Instance.IsNeedShowingRateUs)
            {
                RateUs.ShowMessage();
                ResourceManager.Instance.IsNeedShowingRateUs = false;
            }

            // During the SelectLevel tutorial step the map cannot scroll. OnDisable turns
            // scrolling back on.
            if (ResourceManager.Instance.IsNeedShowTutorial && ResourceManager.Instance.StepTutorial == TutorialStep.SelectLevel)
            {
                scrollRect.enabled = false;
            }
        }

        /// <summary>
        /// Assigns the position one frame after OnEnable instead of immediately; in Unity, 0 is the
        /// bottom of the scroll range and 1 the top.
        /// </summary>
        System.Collections.IEnumerator SetScrollNormalizedPos(float v)
        {
            yield return null;
            scrollRect.verticalNormalizedPosition = v;
        }
        
        void OnDisable()
        {
            // Undoes the tutorial scroll lock that OnEnable may have set.
            if (!scrollRect.enabled)
                scrollRect.enabled = true;
        }

        /// <summary>
        /// Reruns the disable/enable path so every element's state is refreshed after login; an
        /// inactive map refreshes when it is next enabled.
        /// </summary>
        private void Social_OnLogin()
        {
            if (!gameObject.activeInHierarchy) return;
            OnDisable();
            OnEnable();
        }

        /// <summary>
        /// The new language differs from langIdOnInitProcess, so the OnEnable rerun rebuilds every
        /// element; an inactive map rebuilds when it is next enabled.
        /// </summary>
        private void LanguageManager_OnChangeLang(LanguageManager.LanguageList lang)
        {
            if (!gameObject.activeInHierarchy) return;
            OnDisable();
            OnEnable();
        }

        void Init()
        {
            // Sized by marker count, not word count, so words beyond the last marker get no
            // element.
            mapElements = new UIMapElement[mapElementMarkers.Length];

            int markerIndex = 0;

            for (int index = 0; index < ResourceManager.Instance.LevelManager.Words.Length; index++)
            {
                // Once the markers run out, every remaining word is skipped by this continue.
                if (markerIndex >= mapElementMarkers.Length) continue;
                Word w = ResourceManager.Instance.LevelManager.Words[index];
                GameObject obj = Instantiate(templateMapElement.gameObject);
                UIMapElement uiMapElement = obj.GetComponent<UIMapElement>();
                uiMapElement.transform.SetParent(mapElementMarkers[markerIndex], false);
                uiMapElement.RectTr.anchoredPosition = new Vector2(0, 66);
                // markerIndex goes up once per built element, so level numbers run 1, 2, 3... in
                // word order.
                uiMapElement.Init(this, markerIndex + 1, w, btnOpenHandler: (Word rWord) =>
                {
                    // The open-state handler moves the tutorial on only when a tutorial is needed,
                    // while the current-state handler checks the step alone; both then open the
                    // word's card.
                    if (ResourceManager.Instance.IsNeedShowTutorial && ResourceManager.Instance.StepTutorial == TutorialStep.SelectLevel)
                        ResourceManager.Instance.StepTutorial = TutorialStep.CardLevel;
                    uiController.ClickOpenCardWord(rWord);
                },
                btnCurrHandler: (Word rWord) =>
                {
                    if (ResourceManager.Instance.StepTutorial == TutorialStep.SelectLevel)
                        ResourceManager.Instance.StepTutorial = TutorialStep.CardLevel;
                    uiController.ClickOpenCardWord(rWord);
                },
                btnClosedHandler:null
                );
                uiMapElement.UpdateState();
                mapElements[markerIndex] = uiMapElement;
                markerIndex++;
            }
            langIdOnInitProcess = LanguageManager.Instance.currentLang;
        }

        [ContextMenu("Init markers array")]
        public void InitMarkersArray()
        {
            int markerIndex = 0;
            // The child markers across all parentMarkers must number no more than 148, or the
            // assignment below goes out of range.
            mapElementMarkers = new RectTransform[148];
            for (int i = 0; i < parentMarkers.Length; i++)
            {
                RectTransform[] currentMarkers = parentMarkers[i].transform.GetComponentsInChildren<RectTransform>();
                // j starts at 1 because GetComponentsInChildren returns the parent's own
                // RectTransform first; deeper descendants are also included.
                for (int j = 1; j < currentMarkers.Length; j++)
                {
                    mapElementMarkers[markerIndex] = currentMarkers[j];
                    markerIndex++;
                }
            }
        }

        [ContextMenu("Sort markers array")]
        public void SortMarkersArray()
        {
            for (int i = 0; i < parentMarkers.Length; i++)
            {
                RectTransform[] currentMarkers = parentMarkers[i].transform.GetComponentsInChildren<RectTransform>();
                for (int j = 1; j < currentMarkers.Length; j++)
                {
                    // Reverses child order. With children A, B, C: A moves to index 2 (B, C, A), B
                    // to 1 (C, B, A), and C to 0, leaving C, B, A.
                    currentMarkers[j].transform.SetSiblingIndex(currentMarkers.Length - j - 1);
                }
            }
        }

        [ContextMenu("Init editor")]
        public void InitEditor()
        {
            // Needs mapElementMarkers filled with at least 148 entries first, for example by
            // InitMarkersArray; every placeholder shows the closed state.
            for (int index = 0; index < 148; index++)
            {
                GameObject obj = Instantiate(templateMapElement.gameObject);
                UIMapElement uiMapElement = obj.GetComponent<UIMapElement>();
                uiMapElement.transform.SetParent(mapElementMarkers[index], false);
                uiMapElement.RectTr.anchoredPosition = new Vector2(0, 66);
                uiMapElement.ShowClosedState();
            }
        }
    }
}
