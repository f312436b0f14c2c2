/*
 * Pause popup that shows the energy cost of a new game and animates the energy counter when play
 * is pressed. OnEnable hides the cost label and icon when the cost converts to zero, and otherwise
 * shows "- N". OnClickPlayGame runs only for a positive cost. It fades in a panel, sends a
 * particle from the counter toward the energy icon and rolls the number down to the current value,
 * then fades the panel out and deactivates it.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using net.priririx.ads;
using net.priririx.socialnetwork.FB;
using net.priririx.Extension;

namespace net.priririx.words
{
    public class UIPause : UIPopup
    {
        [SerializeField]
        private GameParticles gameParticles;
        [SerializeField]
        private UIController uiController;

        [SerializeField]
        private Text costEnergyText;
        [SerializeField]
        private Image energyIconImage;

        [SerializeField]
        private CanvasGroup animEnergyPanel;
        [SerializeField]
        private Text animEnergyText;

        private Color32 particleEnergyColor = new Color32(238, 156, 255, 255);

        private void OnEnable()
        {
            // Convert.ToInt32 rounds a fractional cost to the nearest integer, ties to even: 0.4
            // hides the label and 2.5 shows "- 2".
            int energyCost = System.Convert.ToInt32(ResourceManager.Instance.Energy.CostNewGame);
            if(energyCost == 0)
            {
                costEnergyText.gameObject.SetActive(false);
                energyIconImage.gameObject.SetActive(false);
            }
            else
            {
                costEnergyText.gameObject.SetActive(true);
                energyIconImage.gameObject.SetActive(true);
                costEnergyText.text = "- " + energyCost.ToString();
            }

        }

        public void OnClickPlayGame()
        {
            // A cost of zero or less skips the whole animation.
            if (ResourceManager.Instance.Energy.CostNewGame > 0f)
            {
                // The start value adds the cost back to Energy.Value. For example, Value 7, cost 3
                // and MaxEnergy 10 shows "10/10", then rolls to "7/10".
                animEnergyText.text = Mathf.RoundToInt(ResourceManager.Instance.Energy.Value + ResourceManager.Instance.Energy.CostNewGame).ToString() + "/" + Energy.MaxEnergy.ToString();
                animEnergyPanel.gameObject.SetActive(true);
                animEnergyPanel.DOFade(1f, 0.1f).OnComplete(delegate
                {                  
                    gameParticles.ShowMovedParticle(0.5f, animEnergyText.transform.position, energyIconImage.transform.position, particleEnergyColor);
                    // Rolls from Value + cost down to Value over 0.5 s, formatting each step as
                    // "{0}/MaxEnergy"; the completion delegate fades the panel out.
                    StartCoroutine(Helpers.AnimRouletteNumberText(animEnergyText, ResourceManager.Instance.Energy.Value + ResourceManager.Instance.Energy.CostNewGame, ResourceManager.Instance.Energy.Value, 0.5f, 0f, delegate
                   {
                       animEnergyPanel.DOFade(0f, 0.1f).OnComplete(delegate
                       {
                           animEnergyPanel.gameObject.SetActive(false);
                       });
                   }, "{0}/" + Energy.MaxEnergy.ToString()));
                });
            }
        }

    }
}
