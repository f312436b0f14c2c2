/*
 * Shows one booster shop entry: SetValues fills the title and descriptions from the "ShopBooster"
 * text group, shows the cost and places a copy of the entry's bigPrefab under the image. Buying
 * hands the entry to the booster shop and hides the popup upward; closing also removes the
 * preview.
 */
using UnityEngine;
using UnityEngine.UI;
using net.priririx.Lang;
namespace net.priririx.words
{
    public class UIBoosterDetailPopup : UIPopup
    {
        [SerializeField] private UIController uiController;

        [SerializeField] private Text titleText;
        [SerializeField] private Image img;
        [SerializeField] private Text costText;
        [SerializeField] private Button buyBtn;
        [SerializeField] private Text mainDesc;
        [SerializeField] private Text otherDesc;

        private BoosterShopElement value;

        private GameObject gmImg;

        public void SetValues(BoosterShopElement v)
        {
            value = v;

            titleText.text = LanguageManager.Instance.GetText("ShopBooster", v.title);
            // Removes the preview from an earlier call so only one stays under the image.
            if (gmImg != null) Destroy(gmImg);

            gmImg = Instantiate(v.bigPrefab);
            gmImg.transform.localPosition = Vector3.zero;
            // With false the local position set just above is kept, so the preview sits at the
            // image's origin.
            gmImg.transform.SetParent(img.transform, false);

            costText.text = v.cost.ToString();
            mainDesc.text = LanguageManager.Instance.GetText("ShopBooster", v.mainDesc);
            otherDesc.text = LanguageManager.Instance.GetText("ShopBooster", v.otherDesc);

            // Clears the handler from an earlier SetValues so one click buys only once.
            buyBtn.onClick.RemoveAllListeners();
            buyBtn.onClick.AddListener(()=> {
                uiController.ShopBoosters.ClickBuyButton(value);
                uiController.AnimHidePopupToTop(this);
            });
        }

        public void ClickCloseBtn()
        {
            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.UIButtonClick);
            if (gmImg != null) Destroy(gmImg);
            uiController.AnimHidePopupToTop(this);
        }
    }
}
