/*
 * Fills the attached Text with the store's localized price for the configured product on each
 * enable, keeping the existing text when metadata is missing, empty or "$0.01".
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

namespace net.priririx.words
{
    public class UIIAPPriceValue : MonoBehaviour
    {
        [SerializeField]
        private string productId;

        void OnEnable()
        {
            ProductMetadata data = InAppManager.Instance.GetMetadataByProductId(productId);
            if (data != null && !data.localizedPriceString.Equals(string.Empty) && !data.localizedPriceString.Equals("$0.01"))
            {
                Text text = GetComponent<Text>();
                text.text = data.localizedPriceString;              
            }
        }
    }
}
