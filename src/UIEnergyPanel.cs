using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace net.priririx.words
{
    /// <summary>
    /// Energy value, time to a full bar and an instant refill bought with coins.
    /// </summary>
    public class UIEnergyPanel : UIPopup
    {
        [SerializeField] private Text valueText;
        [SerializeField] private Text timeText;
        [SerializeField] private Text costText;

        private void OnEnable()
        {
            StartCoroutine(UpdatePanel());
        }

        /// <summary>
        /// Redraws once a second; the coroutine stops when the panel is hidden.
        /// </summary>
        private IEnumerator UpdatePanel()
        {
            while (true)
            {
                Redraw();
                yield return new WaitForSeconds(1f);
            }
        }

        private void Redraw()
        {
            Energy energy = ResourceManager.Instance.Energy;
            valueText.text = Mathf.FloorToInt(energy.Value).ToString() + "/" + Energy.MaxEnergy.ToString();
            timeText.text = energy.TimeRecoveryFormat;
            costText.text = energy.CostRecoveryEnergyMoney.ToString();
        }

        public void ClickRecoveryEnergy()
        {
            ResourceManager.Instance.Audio.PlaySoundEffect(SoundEffects.UIButtonClick);
            // The tutorial moves on at the click even without enough coins, so it cannot stall.
            if (ResourceManager.Instance.StepTutorial == TutorialStep.Energy_2)
            {
                ResourceManager.Instance.StepTutorial = TutorialStep.PrepareFreezeTimeBooster;
            }

            int cost = ResourceManager.Instance.Energy.CostRecoveryEnergyMoney;
            if (ResourceManager.Instance.TotalMoney >= cost)
            {
                ResourceManager.Instance.TotalMoney -= cost;
                ResourceManager.Instance.Energy.RecoveryEnergy();
                Analytics.RemoveTotalMoney(cost, "energy", "money");
                Redraw();
            }
            else
            {
                ResourceManager.Instance.ChangeGameProcess(GameProcess.ShopMoney);
            }
        }
    }
}
