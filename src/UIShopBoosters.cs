using UnityEngine;

namespace net.priririx.words
{
    /// <summary>
    /// Booster shop: one row per element (id 0 freeze, 1 top letter); the tutorial gives one
    /// booster free through the row's get button.
    /// </summary>
    public class UIShopBoosters : UIPopup
    {
        [SerializeField] private UIController uiController;
        [SerializeField] private BoosterShopElement[] boosterShopElements;
        [SerializeField] private UIBoosterShopElement templateElement;
        [SerializeField] private RectTransform content;

        private UIBoosterShopElement[] rows;

        private void OnEnable()
        {
            // Rows are built once; later openings only refresh their title and buy/get choice.
            if (rows == null)
            {
                rows = new UIBoosterShopElement[boosterShopElements.Length];
                for (int i = 0; i < boosterShopElements.Length; i++)
                {
                    GameObject obj = Instantiate(templateElement.gameObject);
                    obj.transform.SetParent(content, false);
                    rows[i] = obj.GetComponent<UIBoosterShopElement>();
                    rows[i].SetValues(boosterShopElements[i], uiController);
                }
            }
            else
            {
                for (int i = 0; i < rows.Length; i++)
                {
                    rows[i].UpdateData();
                }
            }
        }

        private Booster GetBooster(BoosterShopElement element)
        {
            return element.id == 0 ? ResourceManager.Instance.BFreezeTime : ResourceManager.Instance.BCastTopLetter;
        }

        public void ClickBuyButton(BoosterShopElement element)
        {
            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.UIButtonClick);
            if (ResourceManager.Instance.TotalMoney >= element.cost)
            {
                ResourceManager.Instance.TotalMoney -= element.cost;
                GetBooster(element).Count++;
                Analytics.RemoveTotalMoney(element.cost, "booster_shop", "money");
                Analytics.AddBooster(1, "booster_shop", element.title);
            }
            else
            {
                ResourceManager.Instance.ChangeGameProcess(GameProcess.ShopMoney);
            }
        }

        /// <summary>
        /// The tutorial's free booster. Its step opens the shop from the game's booster panel, so the
        /// click goes back to the game.
        /// </summary>
        public void ClickGetButton(BoosterShopElement element)
        {
            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.UIButtonClick);
            GetBooster(element).Count++;
            if (ResourceManager.Instance.StepTutorial == TutorialStep.FreezeTimeBooster_2)
            {
                ResourceManager.Instance.StepTutorial = TutorialStep.PrepareFreezeTimeBooster_3;
            }
            else if (ResourceManager.Instance.StepTutorial == TutorialStep.CastTopLetterBooster_2)
            {
                ResourceManager.Instance.StepTutorial = TutorialStep.PrepareCastTopLetterBooster_3;
            }
            ResourceManager.Instance.ChangeGameProcess(GameProcess.Active);
        }
    }
}
