/*
 * Fills one row of the booster shop from a BoosterShopElement. The row shows the localized title,
 * the cost, a preview instance of the element's small prefab, and info, buy and get buttons that
 * forward to UIController. During tutorial step FreezeTimeBooster_2 the row with id 0 shows Get
 * instead of Buy, and during CastTopLetterBooster_2 the row with id 1 does. SetValues must run
 * before UpdateData, which reads the stored element.
 */
using net.priririx.Lang;
using UnityEngine;
using UnityEngine.UI;

namespace net.priririx.words
{
	public class UIBoosterShopElement : MonoBehaviour
	{
        [SerializeField] private Text titleText;
        [SerializeField] private Text costText;
        [SerializeField] private Button infoBtn;
        [SerializeField] private Button buyBtn;
        [SerializeField] private Button getBtn;

		/// <summary>
		/// Element this row shows. The button handlers read this field when clicked, so they act on
		/// the latest element.
		/// </summary>
		private BoosterShopElement value;
        private UIController uiController;
        private GameObject smallPrefab;

		public void SetValues(BoosterShopElement v, UIController uiCont)
		{
			value = v;
			uiController = uiCont;

            titleText.text = LanguageManager.Instance.GetText("ShopBooster", v.title);
            costText.text = v.cost.ToString();

            // A new preview replaces the one of an earlier call; it is placed first so it draws
            // behind the row's other children.
            if (smallPrefab != null)
                Destroy(smallPrefab);
            smallPrefab = Instantiate(v.smallPrefab);
			smallPrefab.transform.localPosition = Vector3.zero;
            smallPrefab.transform.SetParent(transform, false);
			smallPrefab.transform.SetSiblingIndex(0);

			// Old listeners are removed so calling SetValues again does not stack a second handler
			// on each button.
			infoBtn.onClick.RemoveAllListeners();
			infoBtn.onClick.AddListener(()=> {
                // During step 2 of either booster tutorial the info popup stays closed, so only
                // the Get button moves the tutorial on.
                if (ResourceManager.Instance.IsNeedShowTutorial)
				{
                    if (ResourceManager.Instance.StepTutorial == TutorialStep.FreezeTimeBooster_2 ||
                        ResourceManager.Instance.StepTutorial == TutorialStep.CastTopLetterBooster_2)
					{
                        return;
					}
				}

				uiController.BoosterDetailPopup.SetValues(value);

                ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.UIButtonClick);
                uiController.AnimShowPopupFromTop(uiController.BoosterDetailPopup);
			});

            buyBtn.onClick.RemoveAllListeners();
			buyBtn.onClick.AddListener(()=> {
				uiController.ShopBoosters.ClickBuyButton(value);
			});

            getBtn.onClick.RemoveAllListeners();
			getBtn.onClick.AddListener(()=> {
                uiController.ShopBoosters.ClickGetButton(value);
			});

            if (ResourceManager.Instance.IsNeedShowTutorial)
			{
                // && binds tighter than ||: Get shows for id 0 at FreezeTimeBooster_2 or for id 1
                // at CastTopLetterBooster_2; every other row and step shows Buy.
                if (ResourceManager.Instance.StepTutorial == TutorialStep.FreezeTimeBooster_2 &&
                    value.id == 0 ||
                    ResourceManager.Instance.StepTutorial == TutorialStep.CastTopLetterBooster_2 &&
                    value.id == 1)
				{
                    buyBtn.gameObject.SetActive(false);
                    getBtn.gameObject.SetActive(true);
                }
                else
				{
                    buyBtn.gameObject.SetActive(true);
                    getBtn.gameObject.SetActive(false);
                }
			}
            else
			{
                buyBtn.gameObject.SetActive(true);
                getBtn.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Refreshes only the title and the Buy/Get choice, using the same rule as SetValues; cost,
        /// preview and listeners are left as set.
        /// </summary>
        public void UpdateData()
		{
            titleText.text = LanguageManager.Instance.GetText("ShopBooster", value.title);

            if (ResourceManager.Instance.IsNeedShowTutorial)
            {
                if (ResourceManager.Instance.StepTutorial == TutorialStep.FreezeTimeBooster_2 &&
                    value.id == 0 ||
                    ResourceManager.Instance.StepTutorial == TutorialStep.CastTopLetterBooster_2 &&
                    value.id == 1)
                {
                    buyBtn.gameObject.SetActive(false);
                    getBtn.gameObject.SetActive(true);
                }
                else
                {
                    buyBtn.gameObject.SetActive(true);
                    getBtn.gameObject.SetActive(false);
                }
            }
            else
            {
                buyBtn.gameObject.SetActive(true);
                getBtn.gameObject.SetActive(false);
            }
		}
	}
}
