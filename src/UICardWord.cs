/*
 * Popup for the LevelManager's current word. A word with a score above zero shows in colour with
 * its text, score, zero to three stars and the share panel. Otherwise the word shows in the gray
 * material with a "Level N" title and no score or share. The cost of a new game in energy appears
 * beside the play button. A play click animates the energy counter falling from its earlier amount
 * to the current one while a particle flies to the energy icon. Share hands two corner rects to
 * UIController's share coroutine.
 */
using System;
using DG.Tweening;
using net.priririx.Lang;
using UnityEngine;
using UnityEngine.UI;

namespace net.priririx.words
{
	public class UICardWord : UIPopup
	{
        [SerializeField] private UIController uiController;
        [SerializeField] private GameField gameField;
        [SerializeField] private RectTransform innerWindow;
        [SerializeField] private RectTransform screenshotBottomLeft;
        [SerializeField] private RectTransform screenshotTopRight;
        [SerializeField] private Image bgWordImage;
        [SerializeField] private Image wordImage;
        [SerializeField] private Text titleText;
        [SerializeField] private Material grayMaterial;
        [SerializeField] private Text costEnergyText;
        [SerializeField] private Image energyIconImage;
        [SerializeField] private CanvasGroup animEnergyPanel;
        [SerializeField] private Text animEnergyText;

        [Header("Score")]
        [SerializeField] private RectTransform scorePanel;
        [SerializeField] private Text scoreText;
        [SerializeField] private Image[] scoreImages;
        [SerializeField] private Sprite activeSprite;
        [SerializeField] private Sprite noActiveSprite;

        [Header("Share")]
        [SerializeField] private RectTransform sharePanel;

        /// <summary>
        /// Background colour for a word with no score yet, used in place of the word's own colour.
        /// </summary>
        private Color32 notAvailableColor = new Color32(204, 233, 252, 255);
        private Color32 particleEnergyColor = new Color32(238, 156, 255, 255);

		void OnEnable()
		{
            Word w = ResourceManager.Instance.LevelManager.CurrentWord;

            wordImage.sprite = w.SpriteActive;

			if (w.Score > 0)
			{
                wordImage.material = null;
                bgWordImage.color = w.Color;

                titleText.text = w.WordValue;

                scorePanel.gameObject.SetActive(true);
                scoreText.text = w.Score.ToString();
                // Star image i uses the active sprite when i + 1 is at most star; for example star
                // 2 lights the first two images and leaves the third inactive.
                int star = ResourceManager.Instance.LevelManager.CalculationStars(w, -1);
                for (int i = 0; i < 3; i++)
				{
					scoreImages[i].sprite = (i + 1) <= star ? activeSprite : noActiveSprite;
				}

				sharePanel.gameObject.SetActive(true);
			}
			else
			{
				wordImage.material = grayMaterial;
				bgWordImage.color = notAvailableColor;

                int index = ResourceManager.Instance.LevelManager.GetIndexWordById(w.WordId);
                // The index is zero-based, so index 4 gives the localized "Level" text followed by
                // 5.
                titleText.text = LanguageManager.Instance.GetText("Global", "Level") + " " + (index + 1).ToString();
                sharePanel.gameObject.SetActive(false);
				scorePanel.gameObject.SetActive(false);
            }

            // The cost is rounded to a whole number. At 0 the text and icon are hidden; a cost of
            // 3 shows "- 3".
            int numberEnergy = Convert.ToInt32(ResourceManager.Instance.Energy.CostNewGame);
            if (numberEnergy == 0)
			{
                costEnergyText.gameObject.SetActive(false);
                energyIconImage.gameObject.SetActive(false);
            }
            else
			{
                costEnergyText.gameObject.SetActive(true);
                energyIconImage.gameObject.SetActive(true);
                
                costEnergyText.text = "- " + numberEnergy.ToString();
            }
		}

		public void OnClickPlayGame()
		{
			// Nothing animates when the cost is 0. The counter starts at Value plus the cost, the
			// amount before the cost was taken. For example, Value 7 and cost 3 start at "10/"
			// followed by MaxEnergy and count down to 7.
			if (ResourceManager.Instance.Energy.CostNewGame > 0.0f)
			{
                animEnergyText.text = Mathf.RoundToInt(ResourceManager.Instance.Energy.Value + ResourceManager.Instance.Energy.CostNewGame).ToString() + "/" + Energy.MaxEnergy.ToString();

                animEnergyPanel.gameObject.SetActive(true);
				// After the 0.1 s fade-in, the particle and the 0.5 s number roll start together.
				// The roll's callback fades the panel out and hides it.
				animEnergyPanel.DOFade(1.0f, 0.1f).OnComplete(()=>
				{
                    gameField.Particles.ShowMovedParticle(0.5f, animEnergyText.transform.position, energyIconImage.transform.position, particleEnergyColor,
                       null);

                    StartCoroutine(Helpers.AnimRouletteNumberText(animEnergyText, ResourceManager.Instance.Energy.Value + ResourceManager.Instance.Energy.CostNewGame, 
                                                                  ResourceManager.Instance.Energy.Value, 0.5f, 0.0f, ()=>{
                            animEnergyPanel.DOFade(0.0f, 0.1f).OnComplete(()=>{
                                animEnergyPanel.gameObject.SetActive(false);
							});
						}, "{0}/" + Energy.MaxEnergy.ToString()));
				});
			}
		}

		public void ClickShare()
		{
            // The two corner rects are passed to UIController's share coroutine, which runs on
            // this component.
            StartCoroutine(uiController.ClickShareButton(screenshotBottomLeft, screenshotTopRight));
		}
	}
}
