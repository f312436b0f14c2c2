/*
 * Keeps a text label in sync with ResourceManager's total money through a change event, and opens
 * the money shop on click.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace net.priririx.words
{
    public class UITotalMoney : MonoBehaviour
    {
        [SerializeField] Text totalMoneyText = default;

        void OnEnable()
        {
            // Paints the current value before subscribing so the label is correct immediately,
            // even if no change event ever fires.
            ResourceManager_OnChangeTotalMoney(ResourceManager.Instance.TotalMoney);
            ResourceManager.Instance.OnChangeTotalMoney += ResourceManager_OnChangeTotalMoney;
        }

        void OnDisable()
        {
            if (!ResourceManager.IsNull) ResourceManager.Instance.OnChangeTotalMoney -= ResourceManager_OnChangeTotalMoney;
        }

        void ResourceManager_OnChangeTotalMoney(int totalMoney)
        {
            if (ResourceManager.Instance.Process == GameProcess.ShopMoney)
            {
                // In the money shop the label update waits 0.5 s; the true argument makes that
                // delay ignore Time.timeScale.
                DOVirtual.DelayedCall(.5f, () => { totalMoneyText.text = totalMoney.ToString(); }, true);
            }
            else
            {
                totalMoneyText.text = totalMoney.ToString();
            }
        }

        public void ClickMoneyShop()
        {
            // The click sound is played before the switch to the shop process.
            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.UIButtonClick);
            ResourceManager.Instance.ChangeGameProcess(GameProcess.ShopMoney);
        }
    }
}
