using UnityEngine;
using net.priririx.Lang;
namespace net.priririx.words
{
	/// <summary>
	/// Exposes public click methods for a hidden developer panel and reaches game state through the
	/// ResourceManager singleton.
	/// </summary>
	public class UIDeveloperCanvas : MonoBehaviour
	{
		[SerializeField]
		private RectTransform developerPanel;

		/// <summary>
		/// Counts taps toward opening the panel; it returns to zero when the panel opens or is
		/// hidden.
		/// </summary>
		private int countClickOpenDeveloperPanel;

		private ResourceManager _resourceManager =>ResourceManager.Instance;
		private LevelManager _levelManager =>ResourceManager.Instance.LevelManager;
		
		public void ClickForOpenDeveloperPanel()
		{
			countClickOpenDeveloperPanel++;

			// The tenth tap opens the panel and restarts the count.
			if(countClickOpenDeveloperPanel>=10)
			{
				countClickOpenDeveloperPanel=0;
				developerPanel.gameObject.SetActive(true);
			}
		}

		public void ClickHideDeveloperPanel()
		{
			countClickOpenDeveloperPanel=0;
			developerPanel.gameObject.SetActive(false);
		}

		public void ClickRemovePlayerPrefs()
		{
			PlayerPrefs.DeleteAll();
		}

		public void ClickOpenAllWords()
		{
			// Requires Words to hold at least 90 entries, or indexing throws.
			int wordsCount = 90;
			for (int i = 0; i < wordsCount; i++)
			{
				_levelManager.Words[i].IsAvailable = true;
				_levelManager.Words[i].Score = 500;
			}
			// Saves the unlocked words, then re-applies the current language.
			ResourceManager.Instance.SaveAllToPlayerPrefs();
			LanguageManager.Instance.ChangeLanguage(LanguageManager.Instance.currentLang);
		}

		public void FinishCurrentWord()
		{
			GameField gameField = FindObjectOfType<GameField>();
			for (int i = 0; i < gameField.CurrentWord.Letters.Length; i++)
			{
				gameField.CurrentWord.Letters[i].isOpen = true;
			}
			// Once every letter is marked open, the first two rendered letters go to
			// MatchWeightLetter.
			gameField.MatchWeightLetter(gameField.RenderLettersOnField[0], gameField.RenderLettersOnField[1]);
		}

		public void ClickAddTotalMoney()
		{
			// Each click adds 1000 through the TotalMoney setter.
			_resourceManager.TotalMoney += 1000;
		}
	}
}
